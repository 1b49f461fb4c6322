/*
 * Finds out whether a newer update exists on a remote server, downloads a zip archive into a fresh
 * temp folder, unpacks it, and copies its contents over the base directory. The caller must call
 * NeedUpdate, DownloadUpdate, ExtractUpdate and WriteNewVersion in that order. NeedUpdate fills
 * localVersionInfo, which WriteNewVersion saves. DownloadUpdate returns the folder that
 * ExtractUpdate reads. An hours setting limits how often the server is asked.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Reflection;
using ICSharpCode.SharpZipLib.Zip;
using System.Configuration;

namespace HeadLine.Updater
{
    public class HeadlineUpdater
    {
        /// <summary>
        /// The local file and the remote file share this name, but the remote copy is read with
        /// int.Parse, so on the server it must hold a bare integer.
        /// </summary>
        public const string VersionFile = "version.xml";
        public const string updateFileName = "update.zip";
        public const string ExtractFolder = "extracted";

        /// <summary>
        /// NeedUpdate sets this and WriteNewVersion later writes it out; it stays null until
        /// NeedUpdate runs.
        /// </summary>
        private UpdateInfo localVersionInfo;

        private string baseDirectory;
        private string BaseDirectory
        {
            get { return baseDirectory; }
            set { baseDirectory = value; }
        }

        public string VersionFilePath
        {
            get { return Path.Combine(BaseDirectory, VersionFile); }
        }

        private string baseUpdateUrl;
        public string BaseUpdateUrl
        {
            get { return baseUpdateUrl; }
            set { baseUpdateUrl = value; }
        }

        public string VersionUrl
        {
            get { return BaseUpdateUrl + "/" + VersionFile; }
        }

        public string UpdateUrl
        {
            get { return BaseUpdateUrl + "/" + updateFileName; }
        }

        private int lastUpdateHours;
        private int LastUpdateHours
        {
            get { return lastUpdateHours; }
            set { lastUpdateHours = value; }
        }

        /// <summary>
        /// A null or empty baseDir falls back to the folder of this assembly; int.Parse throws when
        /// lastUpdateHours is missing or not a number.
        /// </summary>
        public HeadlineUpdater(string baseDir=null)
        {
            if (string.IsNullOrEmpty(baseDir))
            {
                string PathToExecutable = Assembly.GetAssembly(typeof(HeadlineUpdater)).Location;
                BaseDirectory = Path.GetDirectoryName(PathToExecutable);
            }else{
                BaseDirectory = baseDir;
            }
            BaseUpdateUrl = ConfigurationManager.AppSettings["updateUrl"];
            LastUpdateHours = int.Parse(ConfigurationManager.AppSettings["lastUpdateHours"]);
        }

        /// <summary>
        /// Returns true only when the server revision is greater than the local one, and any
        /// exception gives false. With no local file, revision 0 is assumed and the time limit is
        /// skipped.
        /// </summary>
        public bool NeedUpdate()
        {
            try
            {
                localVersionInfo = new UpdateInfo();
                
                if (File.Exists(VersionFilePath))
                {
                    localVersionInfo = SerializeUtils.FromFile<UpdateInfo>(VersionFilePath);
                    if (localVersionInfo == null)
                        localVersionInfo = new UpdateInfo();

                    // With lastUpdateHours 24 and a last check 10 hours ago, 10 < 24, so the
                    // server is not asked. The new time is saved before the request, so a failed
                    // check still waits a full period.
                    if ((DateTime.Now - localVersionInfo.LastUpdate).TotalHours < LastUpdateHours)
                        return false;

                    localVersionInfo.LastUpdate = DateTime.Now;

                    SerializeUtils.ToFile(VersionFilePath, localVersionInfo);
                }

                using (WebClient client = new WebClient())
                {
                    string remoteVersion = client.DownloadString(VersionUrl);
                    int remoteRevision = int.Parse(remoteVersion);

                    if (localVersionInfo.CurrentRevision < remoteRevision)
                    {
                        // This is kept only in memory here; WriteNewVersion saves it after the
                        // files are copied.
                        localVersionInfo.CurrentRevision = remoteRevision;
                        localVersionInfo.LastUpdate = DateTime.Now;
                        return true;
                    }
                }
            }
            catch (Exception) { return false; }

            return false;
        }

        /// <summary>
        /// Returns the new random temp folder holding update.zip, which ExtractUpdate and the
        /// caller's cleanup expect; throws when FormDownloadFile.DownloadFile returns false.
        /// </summary>
        public string DownloadUpdate()
        {
            using (WebClient client = new WebClient())
            {
                string tempPath = Path.Combine(Path.GetTempPath(),
                    Path.GetRandomFileName());

                string tempFile = Path.Combine(tempPath, updateFileName);
                Directory.CreateDirectory(tempPath);

                if (FormDownloadFile.DownloadFile(tempFile, UpdateUrl))
                {
                    return tempPath;
                }
            }

            throw new Exception("Ошибка загрузки файла");
        }

        public void ExtractUpdate(string pathToUpdate)
        {
            var fastZip = new FastZip();

            var zipPath = Path.Combine(pathToUpdate, updateFileName);
            // Extracting into a subfolder keeps update.zip itself out of the copied tree.
            var extractPath = Path.Combine(pathToUpdate, ExtractFolder);
            if (!Directory.Exists(extractPath))
            {
                Directory.CreateDirectory(extractPath);
            }
            fastZip.ExtractZip(zipPath, extractPath, string.Empty);

            // A copy failure asks the user to retry, and answering No rethrows, which ends the
            // update.
            while(true)
            {
                try
                {
                    CopyDirectoryTree(new DirectoryInfo(extractPath), new DirectoryInfo(BaseDirectory));
                    break;
                }
                catch (Exception ex)
                {
                    if (MessageBox.Show(String.Format("Ошибка: {0} \r\nПопробывать еще раз?",ex.Message),
                        "Ошибка при копировании", MessageBoxButtons.YesNo, MessageBoxIcon.Error) != DialogResult.Yes)
                        throw ex;
                }
            }
        }

        /// <summary>
        /// Replaces version.xml with the revision found by NeedUpdate, then tells the user that
        /// revision.
        /// </summary>
        public void WriteNewVersion()
        {
            if (File.Exists(VersionFilePath))
                File.Delete(VersionFilePath);

            SerializeUtils.ToFile(VersionFilePath, localVersionInfo);

            MessageBox.Show("Программа успешно обновлена до версии " + localVersionInfo.CurrentRevision,
                "Успех", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Copies source into dest recursively, creating folders as needed, so extracted/bin/a.dll
        /// lands at BaseDirectory/bin/a.dll; subfolders are always copied with overwrite true.
        /// </summary>
        private static void CopyDirectoryTree(DirectoryInfo source, DirectoryInfo dest, bool overwrite = true)
        {
            if (!Directory.Exists(dest.FullName)) Directory.CreateDirectory(dest.FullName);
            
            // Copy each file into it's new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(dest.FullName, fi.Name), overwrite);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = dest.CreateSubdirectory(diSourceSubDir.Name);
                CopyDirectoryTree(diSourceSubDir, nextTargetSubDir, true);
            }
        }

    }
}
