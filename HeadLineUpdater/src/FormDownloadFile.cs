/*
 * Downloads one URL to a local file in a small modal window that shows progress and offers a retry
 * after failure. DownloadFile fills the target fields, then ShowDialog raises Load, which starts
 * the asynchronous WebClient transfer. Progress events update the label, and a successful
 * completion sets DialogResult to OK, which closes the dialog. Closing it any other way cancels
 * the transfer, so the method returns false.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace HeadLine.Updater
{
	public partial class FormDownloadFile : Form
	{
		private WebClient downloader;

		private string file;

		private string url;

		public FormDownloadFile()
		{
			this.InitializeComponent();
			downloader = new WebClient();
			this.downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(this.downloader_DownloadFileCompleted);
			this.downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.downloader_DownloadProgressChanged);
		}

		private void downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// Divides by 1048576 bytes per megabyte, so 5242880 received bytes display as 5.
			lbProgressValue.Text = string.Format("{0}% ({1} мб)", e.ProgressPercentage, ((float)e.BytesReceived / 1048576f));
		}

		private void downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (!e.Cancelled && e.Error == null)
			{
				// Setting DialogResult on a modal form closes it, so ShowDialog returns OK.
				this.DialogResult = DialogResult.OK;
				return;
			}
			this.lbProgressValue.Text = ((e.Error != null) ? e.Error.Message : "Ошибка загрузки!");
			this.lbProgressValue.ForeColor = Color.Red;
			this.btRefresh.Enabled = true;
		}

		private void FormDownloadFile_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (this.DialogResult != DialogResult.OK)
			{
				// Stops any running transfer and forces a Cancel result, so DownloadFile returns
				// false.
				this.downloader.CancelAsync();
				this.DialogResult = DialogResult.Cancel;
			}
		}

		public static bool DownloadFile(string file, string url)
		{
			using (FormDownloadFile dlg = new FormDownloadFile())
			{
				// These must be set before ShowDialog, because Load reads them to start the
				// download.
				dlg.file = file;
				dlg.url = url;
				return dlg.ShowDialog() == DialogResult.OK;
			}
		}

		private void FormDownloadFile_Load(object sender, EventArgs e)
		{
			this.StartDownload();
		}

		private void StartDownload()
		{
			// Stays disabled until the completion handler reports a failure, so Retry cannot start
			// a second transfer while one is running.
			this.btRefresh.Enabled = false;
			this.downloader.DownloadFileAsync(new Uri(this.url), this.file);
		}

		private void btRefresh_Click(object sender, EventArgs e)
		{
			this.StartDownload();
		}
	}
}
