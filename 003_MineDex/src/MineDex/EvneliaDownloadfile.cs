using System;
using System.Net;
using System.ComponentModel;
using System.Windows;


namespace MineDex
{
    /// <summary>
    /// Downloads one file while a progress dialog is shown, then shuts down the application.
    /// </summary>
    public class EvneliaDownloadfile
    {
        private ELTAVELProgressBarDialog progress;
        public void Download(Uri uri, string filename)
        {
            // The parameterless dialog keeps its maximum at 100, which matches ProgressPercentage.
            progress = new ELTAVELProgressBarDialog();
            progress.Show();
            WebClient Client = new WebClient();
            Client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
            Client.DownloadFileCompleted += new AsyncCompletedEventHandler(Client_DownloadFileCompleted);
            progress.UpdateStatus("Stahuje se soubor " + Environment.NewLine + uri.ToString());
            progress.Start();
            // Asynchronous. WebClient raises its events on the context that started it, so the
            // handlers can set dialog properties directly.
            Client.DownloadFileAsync(uri, filename);
        }

        void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            progress.ProgressValue = 100;
            progress.UpdateStatus("Stažen soubor ");
            progress.Close();
            // Shutdown runs on completion whether the download succeeded, failed or was cancelled,
            // and e.Error is not checked.
            Application.Current.Shutdown();
        }

        void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {

            progress.ProgressValue = e.ProgressPercentage;
        }
    }
}
