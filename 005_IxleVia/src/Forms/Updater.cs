/*
 * Starts the download when the dialog is first shown. Download posts "action=installer"
 * asynchronously to the configured URL and moves the bar from progress events. On success it
 * writes the reply to a fixed temporary file and sets DialogResult, which closes the dialog.
 * Closing the dialog earlier cancels the transfer, and a failure leaves it open with the error.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace IxleVia {
    /// <summary>
    /// Downloads the latest installer from the Velnoto server (velnoto + api, action=installer) with a progress bar.
    /// ShowDialog returns OK when the installer is saved at LocalInstallerPath.
    /// </summary>
    public class Updater : Form {
        private ProgressBar progress;
        private Label status;
        private WebClient client;

        public string LocalInstallerPath { get; private set; }

        public Updater() {
            Text = "Velnoto update";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 90);
            status = new Label { Location = new Point(15, 15), Size = new Size(390, 20), Text = "Downloading the new version of Velnoto..." };
            progress = new ProgressBar { Location = new Point(15, 45), Size = new Size(390, 20) };
            Controls.Add(status);
            Controls.Add(progress);
            // The same path is used on each run, so a later download replaces the earlier
            // installer.
            LocalInstallerPath = Path.Combine(Path.GetTempPath(), "VelnotoSetup.msi");
            Shown += (s, e) => Download();
            FormClosing += (s, e) => { if (client != null) client.CancelAsync(); };
        }

        private void Download() {
            string url = Convert.ToString(ConfigurationManager.AppSettings["velnoto"]) + Convert.ToString(ConfigurationManager.AppSettings["api"]);
            client = new WebClient();
            client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            client.UploadProgressChanged += (s, e) => {
                // Percent of the reply received, capped at 100: 250 of 1000 bytes gives 25. While
                // the total size is unknown, the bar does not move.
                if (e.TotalBytesToReceive > 0) progress.Value = (int)Math.Min(100, e.BytesReceived * 100 / e.TotalBytesToReceive);
            };
            client.UploadDataCompleted += (s, e) => {
                // Cleared first, so the close that setting DialogResult causes finds no client to
                // cancel.
                client = null;
                if (e.Cancelled) return;
                if (e.Error != null) {
                    status.Text = "Download failed: " + e.Error.Message;
                    return;
                }
                File.WriteAllBytes(LocalInstallerPath, e.Result);
                progress.Value = 100;
                DialogResult = DialogResult.OK;
            };
            client.UploadDataAsync(new Uri(url), "POST", Encoding.UTF8.GetBytes("action=installer"));
        }
    }
}
