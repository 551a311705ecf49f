/*
 * Keeps a shared instance of screen capture settings, loaded from a JSON file or defaulted, and
 * rewrites that file whenever the settings or their target area raise PropertyChanged. It also
 * issues short-lived random authorization tokens held in a list guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SimHub.ScreenCapture;
using TaltaZa;

namespace SimHub.Plugins.ScreenCapture
{
    public class ScreenCaptureSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The field initializer runs before the static constructor, which relies on it; when the
        /// load returns null, defaults are used.
        /// </summary>
        static ScreenCaptureSettings Instance = JsonExtensions.FromJsonFile<ScreenCaptureSettings>(@"PluginsData\Common\ScreenCapture.json") ?? new ScreenCaptureSettings();

        static ScreenCaptureSettings()
        {
            Instance.TargetArea.PropertyChanged += BitmapCaptureTargetArea_PropertyChanged;
            Instance.PropertyChanged += BitmapCaptureTargetArea_PropertyChanged;
        }

        public static ScreenCaptureSettings GetInstance()
        {
            return Instance;
        }

        private static void BitmapCaptureTargetArea_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Instance.ToJsonFile(@"PluginsData\Common\ScreenCapture.json", false);
        }

        public BitmapCaptureTargetArea TargetArea { get; } = new BitmapCaptureTargetArea() { Height = 800, Width = 800 };

        /// <summary>
        /// Pairs of creation time and token; every access locks on this list.
        /// </summary>
        List<KeyValuePair<DateTime, Guid>> Authorizations = new List<KeyValuePair<DateTime, Guid>>();

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Guid CreateAuthorization()
        {
            lock (Authorizations)
            {
                ClearExpired();
                var item = new KeyValuePair<DateTime, Guid>(DateTime.UtcNow, Guid.NewGuid());
                Authorizations.Add(item);
                return item.Value;
            }
        }


        public bool IsValid(Guid auth)
        {
            lock (Authorizations)
            {
                ClearExpired();
                return Authorizations.Any(i => i.Value == auth);
            }
        }

        /// <summary>
        /// Called only under the lock; drops tokens older than 10 seconds, so a token passes
        /// IsValid for about 10 seconds after creation.
        /// </summary>
        private void ClearExpired()
        {
            Authorizations.RemoveAll(i => (DateTime.UtcNow - i.Key).TotalSeconds > 10);
        }
    }
}
