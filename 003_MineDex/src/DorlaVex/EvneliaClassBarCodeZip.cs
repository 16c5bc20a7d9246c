/*
 * Packs existing files into a new zip archive and extracts an archive into a folder. CreateZipFile
 * deletes any existing target first. It then splits each array item on CR, LF, ';' and ',', so one
 * item can list several paths, and skips empty pieces and missing files.
 */
using System;

using System.IO;
using System.IO.Compression;



namespace DorlaVex
{
    public class EvneliaClassBarCodeZip
    {
        public void CreateZipFile(string zipfilename, string [] filenames)
        {
           
            if (File.Exists(zipfilename))
            {
                File.Delete(zipfilename);
            }  
            using (ZipArchive archive = ZipFile.Open(zipfilename, ZipArchiveMode.Create))
            {
                foreach( string fileco in filenames)
                {
                    
                    foreach (string file in fileco.Split(new char[] { '\r', '\n', ';',',' }))
                    {
                        if (!string.IsNullOrEmpty(file))
                        {
                            if (File.Exists(file))
                            {
                                FileInfo fi = new FileInfo(file);
                                // The entry takes only the file name, so the folder part of each
                                // path is dropped inside the archive.
                                archive.CreateEntryFromFile(file, fi.Name);
                            }
                        }
                    }
                }
                

            }

        }
        public bool UnzipFile(string zipfilename, string folder)
        {
            if (!File.Exists(zipfilename))
            {
                return false;
            }
            using (ZipArchive archive = ZipFile.Open(zipfilename,ZipArchiveMode.Read))
            {
                try{
                    // Any failure during extraction, such as a file already present in folder,
                    // returns false; entries extracted before the failure stay on disk.
                    archive.ExtractToDirectory(folder);
                    }
                    catch(Exception )
                    {
                        return false;
                    }
            }
            return true;
        }
    }

}
