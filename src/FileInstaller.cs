/*
 * Copies the bundled Examples folder and VisualEther.fdl from the executable's folder into
 * "VisualEther Documents" in the user's Documents folder. Examples goes in whole, and
 * VisualEther.fdl goes into an Include subfolder. DirectoryCopy also serves FdlGenerator for the
 * HTML support files, and both paths skip any file for which Startup.IsFileAlreadyPresent returns
 * true.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace VisualEther
{
    class FileInstaller
    {
        public static void CheckAndInstall()
        {
            string fullMyDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            
            string executableLocationPath = Path.GetDirectoryName(Application.ExecutablePath);

            string sourcePath = Path.Combine(executableLocationPath,@"Examples");

            string installationPath = Path.Combine(fullMyDocumentsPath, @"VisualEther Documents"); 
            
            // Directory.CreateDirectory does nothing when the folder already exists, so this is
            // safe to repeat on every start.
            Directory.CreateDirectory(installationPath);          

            string destinationPath = Path.Combine(installationPath, "Examples");

            // The copy is recursive, so nested example folders are reproduced.
            DirectoryCopy(sourcePath, destinationPath, true);
         
            // Copy VisualEther.fdl as well

            string fdlSourceFile = Path.Combine(executableLocationPath, @"VisualEther.fdl");

            string fdlDestinationPath = Path.Combine(installationPath, "Include");

            string fdlDestinationFile = Path.Combine(fdlDestinationPath, @"VisualEther.fdl");

            Directory.CreateDirectory(fdlDestinationPath);
            
            if (!Startup.IsFileAlreadyPresent(fdlSourceFile, fdlDestinationFile))
            {
                File.Copy(fdlSourceFile, fdlDestinationFile, true);
            }
        }
        
        /// <summary>
        /// Copies the files of one folder into another and, when asked, every subfolder below it,
        /// creating destination folders as needed. A missing source raises
        /// DirectoryNotFoundException.
        /// </summary>
        internal static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {

            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }            

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }           

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                string targetFilePath = Path.Combine(destDirName, file.Name);
                
                // A file is copied, overwriting any earlier copy, unless IsFileAlreadyPresent
                // returns true for the pair.
                if (!Startup.IsFileAlreadyPresent(file.FullName, targetFilePath))
                {
                    file.CopyTo(targetFilePath, true);
                }
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // The flag is passed down, so the whole tree below is copied.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
