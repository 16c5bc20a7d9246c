/*
 * Extracts a zip archive into a folder or builds one from a file or folder, using Ionic.Zip's
 * ZipFile. Main needs at least four arguments and matches the first two switches
 * case-insensitively, with a dash or slash prefix. It then hands the archive path and the other
 * path to ExtractFile or CreateFile, and returns 0, -1 for too few arguments or -2 for unknown
 * switches.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.IO;
using Ionic.Zip;
namespace ElriRio
{
	static class Program
	{
		[STAThread]
        static int Main(string[] args)
        {
            // Arguments past the fourth are ignored.
            if (args.Length < 4) 
            {
                Console.WriteLine("Použití:");
                Console.WriteLine("EvneliaZip -e -p filezip pathout");
                Console.WriteLine("EvneliaZip -a -p filezip pathin");
                return -1;
            }
            if ( (args[0].ToLower() == "-e" || args[0].ToLower() == "/e") &&(args[1].ToLower()=="-p" || args[1].ToLower() == "/p"))
            {
               
                ExtractFile(args[2], args[3]);

            }
            else if ((args[0].ToLower() == "-a" || args[0].ToLower() == "/a") && (args[1].ToLower() == "-p" || args[1].ToLower() == "/p"))
            {
                CreateFile(args[2], args[3]);
            }
            else
            {
                Console.WriteLine("Použití:");
                Console.WriteLine("EvneliaZip -e -p filezip pathout");
                Console.WriteLine("EvneliaZip -a -p filezip pathin");
                return -2;
            }

            // Reached only if the chosen operation did not throw.
            return 0;
        }
        public static void ExtractFile(string zipfile, string pathoutput)
	    {
	        using (ZipFile zip = new ZipFile(zipfile))
	        {
	            zip.ExtractAll(pathoutput);
	        }
	    }
        public static void CreateFile(string zipfile, string pathin)
        {
            using (ZipFile zip = new ZipFile())
            {
                if (File.Exists(pathin))
                {
                    // The empty folder name places the entry at the archive root.
                    zip.AddItem(pathin,"");
                }
                else
                {
                    // Only top-level files are added, so subfolders are skipped and an empty
                    // folder gives an archive with no entries.
                    string[] files = Directory.GetFiles(pathin, "*.*", SearchOption.TopDirectoryOnly);
                    foreach (string file in files)
                    {
                        zip.AddItem(file, "");
                    }
                }
                zip.Save(zipfile);
            }
        }
	}
}
