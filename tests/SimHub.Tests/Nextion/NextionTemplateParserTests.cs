using System;
using System.IO;
using System.Linq;
using System.Text;
using GameReaderCommon;
using SimHub.Plugins;
using NextionCommon.Mapping;
using SimHub.Plugins.OutputPlugins.Nextion;
using SimHub.Plugins.OutputPlugins.Nextion.Roles;
using Xunit;

namespace SimHub.Tests.Nextion
{
    /// <summary>
    /// A template (pages of the .hmistruct, bindings of the .hmijmap) run by the V2 page parser onto a
    /// screen whose serial stream is a memory stream, as NextionPluginCore joins them.
    /// </summary>
    public class NextionTemplateParserTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own template folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "NextionTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly MemoryStream screen = new MemoryStream();
        private readonly NextionTemplateParserV2 parser;

        public NextionTemplateParserTests()
        {
            Directory.CreateDirectory(root);
            // Page 0 "main" has t0 and n0. t0 takes the formula 40+2, shown as "42". n0 takes the
            // Gear property, which starts at 3.
            File.WriteAllText(Path.Combine(root, "t.hmistruct"), @"{""Pages"":[{""Id"":0,""Name"":""main"",""Components"":[{""Id"":1,""Name"":""t0""},{""Id"":2,""Name"":""n0""}]}]}");
            File.WriteAllText(Path.Combine(root, "t.hmijmap"), @"{""PagesMappings"":[{""PageName"":""main"",""InGame"":true,""Idle"":true,""ComponentsMappings"":[
                {""ComponentName"":""t0"",""PropertyBindings"":[{""PropertyName"":""txt"",""Binding"":{""Mode"":""Formula"",""Formula"":{""Expression"":""40+2""}}}]},
                {""ComponentName"":""n0"",""PropertyBindings"":[{""PropertyName"":""val"",""Binding"":{""Mode"":""Formula"",""Formula"":{""Expression"":""[NextionTemplateParserTests.Gear]""}}}]}]}]}");
            manager = new PluginManager(Path.Combine(root, "data"));
            manager.AddProperty("Gear", typeof(NextionTemplateParserTests), 3);
            manager.OnDataUpdated(new GameData());
            parser = new NextionTemplateParserV2(manager, Path.Combine(root, "t.hmistruct"), Path.Combine(root, "t.hmijmap"), false, 1, 200, null);
            parser.SetDisplay(new NextionDisplayEx(screen));
        }

        public void Dispose()
        {
            parser.Dispose();
            Directory.Delete(root, true);
        }

        private string[] Sent()
        {
            // ISO-8859-1 maps every byte to one character, so each 0xFF terminator reads back as a
            // single \xFF.
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(screen.ToArray());
            // Every instruction, the last included, ends with three 0xFF. Dropping the final three
            // and splitting on the rest gives the instructions.
            Assert.EndsWith("\xFF\xFF\xFF", text);
            // Emptying the stream means the next call sees only what was sent after this one.
            screen.SetLength(0);
            return text.Substring(0, text.Length - 3).Split(new[] { "\xFF\xFF\xFF" }, StringSplitOptions.None);
        }

        [Fact]
        public void PageValuesBecomeTheScreenInstructions()
        {
            parser.Execute();

            // The first run selects the page and sends every value, wrapped in ref_stop and
            // ref_star.
            Assert.Equal(new[] { "ref_stop", "page 0", "sendxy=0", "t0.txt=\"42\"", "n0.val=3", "ref_star" }, Sent());
        }

        [Fact]
        public void OnlyChangedValuesAreSentAgain()
        {
            parser.Execute();
            Sent();

            manager.SetPropertyValue("Gear", typeof(NextionTemplateParserTests), 4);
            parser.Execute();

            // Only n0 changed, so only n0 is sent and the page is not selected again.
            Assert.Equal(new[] { "ref_stop", "n0.val=4", "ref_star" }, Sent());
        }

        [Fact]
        public void ARoleFeedsItsComponentUnlessThePageBindsTheSameProperty()
        {
            File.WriteAllText(Path.Combine(root, "r.hmistruct"), @"{""Pages"":[{""Id"":3,""Name"":""tyres"",""Components"":[{""Id"":1,""Name"":""t0""},{""Id"":2,""Name"":""t1""}]}]}");
            File.WriteAllText(Path.Combine(root, "r.hmijmap"), @"{""PagesMappings"":[{""PageName"":""tyres"",""InGame"":true,""Idle"":true,""ComponentsMappings"":[
                {""ComponentName"":""t0"",""ComponentRole"":""TyresWearRole;{\""Precision\"":1}""},
                {""ComponentName"":""t1"",""ComponentRole"":""TyresWearRole;{}"",""PropertyBindings"":[{""PropertyName"":""txt"",""Binding"":{""Mode"":""Formula"",""Formula"":{""Expression"":""'own'""}}}]}]}]}");
            // The roles are found among the program's DLLs; under test the role is declared here.
            if (!NextionMapping.RoleDefinitions.Any(i => i.RoleType == typeof(TyresWearRole)))
                NextionMapping.RoleDefinitions.Add(new RoleDefinition { RoleType = typeof(TyresWearRole), Title = "Tyre wear" });
            var roles = new NextionTemplateParserV2(manager, Path.Combine(root, "r.hmistruct"), Path.Combine(root, "r.hmijmap"), false, 2, 200, null);
            roles.SetDisplay(new NextionDisplayEx(screen));

            roles.Execute();
            roles.Dispose();

            // t0 shows its role's output. t1 binds txt itself, so its own 'own' wins over the
            // role.
            Assert.Equal(new[] { "ref_stop", "page 3", "sendxy=0", "t0.txt=\"0%\"", "t1.txt=\"own\"", "ref_star" }, Sent());
        }
    }
}
