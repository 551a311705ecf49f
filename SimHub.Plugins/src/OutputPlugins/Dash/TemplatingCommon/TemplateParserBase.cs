/*
 * Base class for NCalc-based template parsers over item type T, optionally given the plugin
 * manager. It also reads INI template files in which section names may repeat. The file is copied
 * to a temporary file with each section name made unique, parsed from there with the supplied
 * reader, and the temporary copy is then deleted.
 */
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using System;
using System.Collections.Generic;
using System.Text;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
    public abstract class TemplateParserBase<T> : NCalcEngineBase where T : ITemplateItem
    {
        protected long nfd;
        protected List<T> nfe;
        public TemplateParserBase(PluginManager manager) { PluginManager = manager; }

        public TemplateParserBase() { }

        /// <summary>
        /// Compares exact runtime types, so an instance of a subclass of t does not match.
        /// </summary>
        protected bool IsSameType(object o, Type t)
        {
            return o.GetType() == t;
        }

        #region SafeDuplicateSectionReadFile
        /// <summary>
        /// This function add a GUID to the section name to avoid a crash on duplicate section names
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="filePath"></param>
        /// <param name="duplicateSeparator"></param>
        /// <returns></returns>
        public IniParser.Model.IniData SafeDuplicateSectionReadFile(ACToolsUtilities.Serialisation.IniFileReader reader, string filePath, string duplicateSeparator = "_")
        {

            // The path is relative to the current working directory and named with a fresh GUID,
            // so concurrent reads do not share a file.
            string tempFile = new System.IO.FileInfo("Temp\\" + Guid.NewGuid().ToString()).FullName;

            if (!System.IO.Directory.Exists("temp"))
                System.IO.Directory.CreateDirectory("Temp");

            // Open the source file for reading
            using (var sourceFileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                IniParser.Model.IniData data = null;
                // Open the temp file for writing
                using (var tempFileStream = new System.IO.FileStream(tempFile, System.IO.FileMode.Create))
                {
                    // Copy the source lines, making each section name unique
                    using (var sourceFileReader = new System.IO.StreamReader(sourceFileStream, Encoding.UTF8))
                    using (var tempFileWriter = new System.IO.StreamWriter(tempFileStream, Encoding.UTF8))
                    {
                        while (!sourceFileReader.EndOfStream)
                        {
                            string line = sourceFileReader.ReadLine();
                            // A header is any line that, once trimmed, starts with [ and ends with
                            // ]; every bracket inside the name is stripped as well.
                            if (line.Trim().StartsWith("[") && line.Trim().EndsWith("]"))
                            {
                                // For example, [Gauge] becomes [Gauge_ followed by the new GUID
                                // with its dashes removed, 32 hex digits], so two sections named
                                // Gauge no longer collide.
                                tempFileWriter.WriteLine($"[{line.Trim().Replace("[", "").Replace("]", "")}{duplicateSeparator}{Guid.NewGuid().ToString().Replace("{", "").Replace("}", "").Replace("-", "")}]");
                            }
                            else
                            {
                                tempFileWriter.WriteLine(line);
                            }

                        }
                    }
                }

                data = reader.ReadFile(tempFile);

                // Remove the temp file
                try
                {
                    // A failed delete is ignored, so the parsed data is still returned.
                    System.IO.File.Delete(tempFile);
                }
                catch { }

                return data;
            }

        }
        #endregion

    }
}
