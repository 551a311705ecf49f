using System.Globalization;
using System.Linq;

namespace WelraLix {
    public class LocStringsHelper {
        /// <summary>
        /// Example: baseName "Main", text "Save 50%.", prefix "Btn" gives "Main_Btn_SavePercent".
        /// Digits and punctuation are dropped, and each word is title-cased.
        /// </summary>
        public static string GetKeyFromString(string baseName, string contentString, string prefix, string projectNameSpace = null) {
            contentString = contentString.Replace(".", "  ").Trim(); //Temporarily replace . with two spaces to support split it up in camelCase instead of PascalCase
            contentString = contentString.Replace("%", "Percent").Trim();
            contentString = string.Join("", contentString.Select(i => char.IsLetter(i) ? i : ' ')).Trim(); //Remove all unallowed chars and replace them with a space
            string result;
            // A fixed culture keeps the title-casing the same on every machine.
            TextInfo myTI = new CultureInfo("en-US", false).TextInfo;
            result = baseName + "_" + (!string.IsNullOrEmpty(prefix) ? prefix + "_" : string.Empty) + myTI.ToTitleCase(contentString).Replace(" ", "");
            if(!string.IsNullOrEmpty(projectNameSpace))
                result = projectNameSpace + '_' + result;

            return result;
        }


    }
}
