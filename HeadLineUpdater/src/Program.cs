/*
 * Runs the update sequence for the directory given as the first argument, or for the updater's own
 * folder when no argument is given, and then starts the program named by the RunProgram setting.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using HeadLine.Updater.Properties;

namespace HeadLine.Updater
{
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Update errors are shown to the user but do not stop the configured program from
                // starting.
                try
                {
                    string dir = string.Empty;

                    if (args.Length > 0)
                        dir = args[0];

                    HeadlineUpdater updater = new HeadlineUpdater(dir);
                    if (updater.NeedUpdate())
                    {
                        string path = updater.DownloadUpdate();
                        updater.ExtractUpdate(path);
                        updater.WriteNewVersion();
                        // Removes the temp folder that holds the archive and its extracted copy.
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                string program = ConfigurationManager.AppSettings["RunProgram"];
                if (!string.IsNullOrEmpty(program))
                    Process.Start(program);
            }
            catch (Exception ex)
            {
                // Reached when reading RunProgram or starting the process fails, and shows the
                // full exception text.
                MessageBox.Show(ex.ToString(), "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
