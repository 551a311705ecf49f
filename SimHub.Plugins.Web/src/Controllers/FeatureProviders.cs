/*
 * Serves the host's latest game telemetry and dash data over HTTP routes, and provides a helper
 * that XOR-masks icon names for use in query strings. Every telemetry route reads the shared
 * `WebPlugin.Instance.PluginManager.LastData` snapshot on each request and substitutes empty
 * objects or nulls when there is no data yet. Leaderboard-style routes first choose an opponent
 * sequence and then pass it through `WrapOpponentsData`, which adds session split and class
 * information. Most results are serialized with Newtonsoft through `JsonNetResult`. The LED route
 * returns raw bytes, and the action and input routes return plain text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Controllers;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using SimHub.Plugins.OutputPlugins.Dash;
using GameReaderCommon;
using Microsoft.AspNetCore.Http;
using System.Text;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
// using SimHub.Plugins.Web.FileProvider; -- no file declares this namespace, and nothing of it is used here
using System.Security.Cryptography;
using System.IO.Compression;
using Newtonsoft.Json;

namespace SimHub.Plugins.Web.Controllers
{
    public static class SimpleIconEncryptor
    {
        /// <summary>
        /// `Key` is applied cyclically: data byte i is XORed with `Key[i % Key.Length]`. With a
        /// 3-byte key, data byte 3 reuses key byte 0.
        /// </summary>
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("ICON_KEY_PLACEHOLDER");

        /// <summary>
        /// The masked value is Base64, which can contain '+', '/' and '='. Escaping it stops the
        /// query string from altering those characters before the icon route decodes them.
        /// </summary>
        public static string GetPreviewIconUrl(string previewIcon)
        {
            string encryptedUrl = Encrypt(previewIcon);
            return "/api/Motion/Icon?icon=" + Uri.EscapeDataString(encryptedUrl);

        }

        /// <summary>
        /// `Encrypt` and `Decrypt` use the same XOR loop, and XOR is its own inverse.
        /// `Decrypt(Encrypt(s))` therefore returns `s` as long as the key is unchanged.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= Key[i % Key.Length]; // XOR 简单加密
            }
            return Convert.ToBase64String(data); // 转为 Base64
        }

        public static string Decrypt(string cipherText)
        {
            // `Convert.FromBase64String` throws `FormatException` when the input is not valid
            // Base64.
            byte[] data = Convert.FromBase64String(cipherText);
            for (int i = 0; i < data.Length; i++)
            {
                data[i] ^= Key[i % Key.Length]; // XOR 解密
            }
            return Encoding.UTF8.GetString(data);
        }
    }

    /// <summary>
    /// These defaults, gear "N" and zeros, are what `GameDataSimple` returns while no game is
    /// running.
    /// </summary>
    public class SimpleGameData
    {
        public string Gear { get; set; } = "N";
        public int Speed { get; set; }
        public int Rpms { get; set; }
        public int MaxRpm { get; set; }
    }

    public class JsonNetResult : ActionResult
    {
        /// <summary>
        /// When `Settings` is null, `JsonSerializer.Create` falls back to Newtonsoft's default
        /// settings.
        /// </summary>
        public JsonNetResult(object data, JsonSerializerSettings Settings = null)
        {
            this.Settings = Settings;
            Data = data;

        }
        public JsonSerializerSettings Settings { get; private set; }
        public object Data { get; }
        /// <summary>
        /// Produces the same JSON that `ExecuteResult` writes, but returns it as a string and
        /// leaves the response untouched.
        /// </summary>
        public string ToJsonString()
        {
            JsonSerializer serializer = JsonSerializer.Create(Settings);
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, Data);
                return writer.ToString();
            }
        }

        public override void ExecuteResult(ActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            HttpResponse response = context.HttpContext.Response;
            // The content type is set before the null check, so a null `Data` still answers as
            // JSON, with an empty body.
            response.ContentType = "application/json";
            if (Data == null)
            {
                return;

            }

            JsonSerializer serializer = JsonSerializer.Create(Settings);
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, Data);

                string s = writer.ToString();

                var buffer = Encoding.UTF8.GetBytes(s);
                response.Body.Write(buffer, 0, buffer.Length);
            }
        }
    }

    [ApiController]
    public class SimHubEngineController : ControllerBase
    {
        /// <summary>
        /// One static engine instance is shared by every request to this controller.
        /// </summary>
        private static IFormulaEngine NcalcEngineBase = new NCalcEngineBase();

        [HttpGet]
        [Route("/api/GetGamedata")]
        public JsonNetResult GameData()
        {
            // Falls back to a fresh `GameData`, so clients always receive an object rather than an
            // empty body.
            return new JsonNetResult(WebPlugin.Instance.PluginManager.LastData ?? new GameData());
        }
        [HttpGet]
        [Route("/api/GetSessionLapsHistory")]
        public JsonNetResult GetSessionLapsHistory()
        {
            return new JsonNetResult(WebPlugin.Instance.PluginManager.LastData?.NewData?.SessionLapHistory ?? new List<LapHistoryEntry>());
        }

        [HttpGet]
        [Route("/api/GetPlayerLeaderboarddata")]
        public JsonNetResult PlayerLeaderboarddata()
        {
            // This is null when no snapshot exists, and the wrapper then serializes `m` as null.
            var op = WebPlugin.Instance.PluginManager.LastData?.NewData?.Opponents?.Where(i => i.IsPlayer);
            return WrapOpponentsData(op);
        }
        /// <summary>
        /// The anonymous type's property names (`splits`, `m`, `cl`, `bs`, `bss`) become the JSON
        /// keys, so renaming any of them changes what clients receive. Each value is null when
        /// there is no snapshot.
        /// </summary>
        private static JsonNetResult WrapOpponentsData(IEnumerable<Opponent> o)
        {
            var splits = WebPlugin.Instance.PluginManager.LastData?.NewData?.SectorsCount;
            var m = o;
            var cl = WebPlugin.Instance.PluginManager.LastData?.NewData?.OpponentsClassses?.ToArray();
            var bs = WebPlugin.Instance.PluginManager.LastData?.NewData?.BestSessionSplits?.ToArray();
            var bss = WebPlugin.Instance.PluginManager.LastData?.NewData?.BestSessionSplitsPlayerClass?.ToArray();
            var res = new { splits, m, cl, bs, bss };

            return new JsonNetResult(res);
        }

        [HttpGet]
        [Route("/api/GetLeaderboarddata")]
        public JsonNetResult GetLeaderboarddata()
        {
            var opponents = WebPlugin.Instance.PluginManager.LastData?.NewData?.Opponents?.ToArray();
            return WrapOpponentsData(opponents);
        }

        [HttpGet]
        [Route("/api/Getaheadbehinddata")]
        public JsonNetResult Getaheadbehinddata()
        {
            List<Opponent> opponents = new List<Opponent>();
            var lastData = WebPlugin.Instance.PluginManager.LastData;
            // Only `Opponents` is checked here. When it is null, the result is an empty array
            // rather than null.
            if (lastData?.NewData?.Opponents != null)
            {
                var aheadOnTrack = lastData.NewData.OpponentsAheadOnTrack.ToList();
                var behindOnTrack = lastData.NewData.OpponentsBehindOnTrack.ToList();
                // Reversing the ahead list before appending flips its order. For example, ahead
                // [A,B], player P and behind [C,D] produce [B,A,P,C,D].
                aheadOnTrack.Reverse();
                opponents.AddRange(aheadOnTrack);
                opponents.AddRange(lastData.NewData.Opponents.Where(i => i.IsPlayer));
                opponents.AddRange(behindOnTrack);
            }


            return WrapOpponentsData(opponents.ToArray());
        }

        [HttpGet]
        [Route("/api/GetGameDataSimple")]
        public ActionResult<SimpleGameData> GameDataSimple()
        {
            var gameData = WebPlugin.Instance.PluginManager.LastData ?? new GameData();
            // Outside a running game the defaults are returned. The casts below truncate toward
            // zero, so a speed of 123.9 becomes 123.
            if (gameData.GameRunning)
            {
                var newData = gameData.NewData;
                var data = new SimpleGameData()
                {
                    Gear = newData.Gear,
                    Speed = (int)newData.SpeedLocal,
                    Rpms = (int)newData.Rpms,
                    MaxRpm = (int)newData.CarSettings_MaxRPM
                };
                return data;
            }

            return new SimpleGameData();



        }

        [HttpGet]
        [Route("/api/GetLedsData")]
        public ActionResult LedsData()
        {
            // Each colour is flattened into three consecutive bytes in R, G, B order, so two LEDs
            // yield 6 bytes. If the plugin, settings or driver is missing, the body is empty.
            var leds = SerialDashPlugin.Instance?.Settings?.RGBLedsDriver?.GetResult(null)?.SelectMany(i => new[] { i.R, i.G, i.B })?.ToArray();
            MemoryStream stream = new MemoryStream(leds ?? new byte[0]);
            return File(stream, "application/octet-stream");
        }


        [HttpGet]
        [Route("/api/TriggerAction/{actionName}")]
        public ActionResult<string> TriggerAction(string actionName)
        {
            // "Ok" is returned once the call returns; the response does not reflect whether an
            // action with that name exists.
            WebPlugin.Instance.PluginManager.TriggerAction(actionName);
            return "Ok";
        }

        [HttpGet]
        [Route("/api/TriggerInput/{inputName}")]
        public ActionResult<string> TriggerInput(string inputname)
        {
            // The route segment `{inputName}` binds to `inputname` because ASP.NET Core route
            // binding ignores case. Only a Down press is sent, with `WebPlugin` given as the
            // source.
            WebPlugin.Instance.PluginManager.TriggerInput(inputname, typeof(WebPlugin), PressType.Down);
            return "Ok";
        }

        [HttpGet]
        [Route("/api/GetProperty/{propertyName}")]
        public ActionResult<object> GetProperty(string propertyName)
        {
            return WebPlugin.Instance.PluginManager.GetPropertyValue(propertyName);
        }

        [HttpGet]
        [HttpPost]
        [Route("/api/EvaluateStringFormula")]
        public ActionResult<string> EvaluateStringFormula(string formula, Interpreter interpreter)
        {
            // `formula` and `interpreter` are model-bound from the request. The empty string
            // passed below is the default given to `ParseValueOrDefault`.
            var val = new ExpressionValue(formula, interpreter);
            return NcalcEngineBase.ParseValueOrDefault(val, "");
        }
    }
}
