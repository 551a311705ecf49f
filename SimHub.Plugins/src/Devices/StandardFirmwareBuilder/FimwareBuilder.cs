/*
 * Prepares a sketch folder for compiling. Generate copies the bundled ProMicroSimhubStandardDriver
 * sketch into a build directory, then writes an externaldefines.h built from the settings into
 * that copy. Callers construct the builder with settings, call Generate, and then pass SketchFile
 * and TargetPath to the compiler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    public class FimwareBuilder
    {
        public string TargetPath { get; }
        public string SketchFile => TargetPath+"\\ProMicroSimhubStandardDriver\\ProMicroSimhubStandardDriver.ino";

        public StandardFirmwareSettings Settings { get; }

        public FimwareBuilder(string targetPath, StandardFirmwareSettings settings)
        {
            TargetPath = targetPath;
            Settings = settings;
        }

        public FimwareBuilder(StandardFirmwareSettings settings)
        {
            // Without an explicit path, each builder gets its own folder under Temp, named with a
            // new GUID and relative to the current working directory, so successive builds don't
            // overwrite each other.
            TargetPath = string.Format("Temp\\Build{0}\\", Guid.NewGuid());
            Settings = settings;
        }

        public void Generate()
        {
            Copy(@"_Addons\Arduino\ProMicroSimhubStandardDriver", Path.Combine(TargetPath, "ProMicroSimhubStandardDriver"));
            
            // This must run after the copy: CopyAll overwrites existing files, so writing the
            // header first would let a copied externaldefines.h replace it.
            Settings.WriteIncludeFile(Path.Combine(TargetPath, "ProMicroSimhubStandardDriver", "externaldefines.h"));
        }

        
        public static void Copy(string sourceDirectory, string targetDirectory)
        {
            var diSource = new DirectoryInfo(sourceDirectory);
            var diTarget = new DirectoryInfo(targetDirectory);

            CopyAll(diSource, diTarget);
        }

public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            // CreateDirectory does nothing if the folder already exists, so copying into an
            // existing target merges into it.
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                // The test is a case-insensitive substring match, so names such as
                // .vcxproj.filters are skipped as well.
                if (fi.Name.ToLower().Contains(".vcxproj") || fi.Name.ToLower().Contains(".sln"))
                {
                    continue;
                }

                Console.WriteLine(@"Copying {0}\{1}", target.FullName, fi.Name);
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // Any subdirectory named .vs is left out with all its contents, at every depth of
                // the recursion.
                if (diSourceSubDir.Name.ToLower().Equals(".vs"))
                {
                    continue;
                }


                DirectoryInfo nextTargetSubDir =
                    target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
    }
}
