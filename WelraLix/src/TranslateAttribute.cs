using System;

namespace WelraLix.Localization {
    /// <summary>
    /// Marks a class whose texts are to be translated (written as [Loc.Translate] with
    /// "using Loc = WelraLix.Localization;").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class TranslateAttribute : Attribute {
    }
}
