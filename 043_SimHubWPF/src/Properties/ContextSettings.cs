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
    }
}
