/*
 * Downloads a file from a URI to a local path while showing the progress dialog, then shuts the
 * application down when the transfer ends. Download opens the dialog, sets its status and start
 * time, and starts an asynchronous WebClient transfer. The progress event writes the percentage to
 * ProgressValue. The completion handler closes the dialog, shows any error in a message box and
 * exits with code 0 on success or 1 on failure.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Windows;


namespace MineDex
{
    public class EvneliaDownloadfile
    {
        private ELTAVELProgressBarDialog progress;
        public void Download(Uri uri, string filename)
        {
            progress = new ELTAVELProgressBarDialog();
            progress.Show();
            WebClient Client = new WebClient();
            Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
            Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
            progress.UpdateStatus("Stahuje se soubor " + Environment.NewLine + uri.ToString());
            progress.Start();
            Client.DownloadFileAsync(uri, filename);
        }

        void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            progress.ProgressValue = 100;
            progress.UpdateStatus(e.Error == null ? "Stažen soubor " : "Soubor se nepodařilo stáhnout");
            progress.Close();
            // Shutdown runs on completion; a failed download is told and ends with exit code 1.
            if (e.Error != null)
            {
                MessageBox.Show("Soubor se nepodařilo stáhnout: " + e.Error.Message);
            }
            Application.Current.Shutdown(e.Error == null ? 0 : 1);
        }

        void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {

            progress.ProgressValue = e.ProgressPercentage;
        }
    }
}
