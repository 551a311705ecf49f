namespace SimHubWPF.Properties
{
    /// <summary>
    /// アプリケーションの実行コンテキストで設定する挙動を管理するクラス
    /// </summary>
    public class ContextSettings
    {
        /// <summary>
        /// コンテキスト設定で扱うゲーム
        /// </summary>
        public string LastGame { get; set; } = "";

        /// <summary>
        /// A public field rather than a property, unlike LastGame.
        /// </summary>
        public string LastTabShown = "";

        /// <summary>The user's choice to run plugins that are not certified.</summary>
        public bool AllowNonCertifiedPlugins { get; set; }

        /// <summary>The password that unlocks the kiosk lock; none, the lock is left without one.</summary>
        public string KioskPassword { get; set; }

        /// <summary>The home page's widgets.</summary>
        public SimHubWPF.Models.Homepage.HomepageSettings HomepageSettings { get; set; } = new SimHubWPF.Models.Homepage.HomepageSettings();
    }
}
