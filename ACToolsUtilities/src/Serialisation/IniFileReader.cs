using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

namespace ACToolsUtilities.Serialisation
{
    /// <summary>
    /// Reads and writes INI files: from text, from a file, or from a file that the game still holds open.
    /// </summary>
    public class IniFileReader : FileIniDataParser
    {
        public IniData ReadData(string iniContent)
        {
            return Parser.Parse(iniContent);
        }

        public IniData SafeReadFile(string filePath)
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8, true))
            {
                return ReadData(reader.ReadToEnd());
            }
        }
    }
}
