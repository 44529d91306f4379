/*
 * Lets the user pick an install folder, then copies the client there on a background thread so the
 * window keeps responding. InstallClicked checks the folder and that a client sits beside the
 * running program before it starts Install on a worker. Install copies files with progress and a
 * cancel check, creates the configs, publishes and starts the launcher, then posts one message
 * back to Finish. The copying flag is only touched on the UI thread: it blocks a second run and
 * turns Cancel into a stop request. A null message means success and closes the window.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Game_Updater
{
    /// <summary>
    /// Ventana de instalación que se abre desde la carpeta del paquete: valida el destino, copia el
    /// cliente, crea las configuraciones, publica el launcher y lo arranca desde el destino.
    /// </summary>
    internal sealed class InstallForm : Form
    {
        private readonly TextBox folder = new TextBox();
        private readonly NostalgicButton install = new NostalgicButton();
        private readonly NostalgicButton cancel = new NostalgicButton();
        private readonly NostalgicProgressBar progress = new NostalgicProgressBar();
        private readonly Label status = new Label();
        /// <summary>
        /// True from the moment the worker is created until Finish runs; both writes happen on the
        /// UI thread.
        /// </summary>
        private bool copying;
        /// <summary>
        /// Written by the UI thread and polled by the worker through the cancel callback, hence
        /// volatile.
        /// </summary>
        private volatile bool cancelRequested;

        public InstallForm()
        {
            Text = "Instalar RenraRa";
            ClientSize = new Size(480, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = NostalgicPalette.Ink;

            var caption = new Label { Text = "Carpeta de instalación:", Bounds = new Rectangle(20, 20, 440, 20) };
            folder.Bounds = new Rectangle(20, 44, 440, 23);
            folder.Text = InstallBootstrap.DefaultInstallRoot;
            progress.Bounds = new Rectangle(20, 82, 440, 12);
            status.Bounds = new Rectangle(20, 100, 440, 44);
            caption.ForeColor = status.ForeColor = NostalgicPalette.Text;
            caption.BackColor = status.BackColor = Color.Transparent;
            install.Text = "Instalar";
            install.PrimaryStyle = true;
            install.Bounds = new Rectangle(250, 150, 100, 32);
            install.Click += InstallClicked;
            cancel.Text = "Cancelar";
            cancel.Bounds = new Rectangle(360, 150, 100, 32);
            cancel.Click += CancelClicked;

            var panel = new NostalgicPanel { Dock = DockStyle.Fill };
            panel.Controls.AddRange(new Control[] { caption, folder, progress, status, install, cancel });
            Controls.Add(panel);
        }

        private void InstallClicked(object sender, EventArgs e)
        {
            // A second click while a worker runs would start another copy into the same target.
            if (copying)
                return;

            // The folder the program runs from is the package folder that the destination is
            // checked against.
            string source = Application.StartupPath;
            string target;
            string error;
            if (!InstallBootstrap.TryValidateDestination(source, folder.Text, out target, out error))
            {
                status.Text = error;
                return;
            }
            // The client may sit in the package folder itself or in a game subfolder, so its root
            // is looked up before the check.
            string client = InstallBootstrap.FindClientRoot(source);
            if (!InstallBootstrap.ContainsClient(client))
            {
                status.Text = "No se encuentra el cliente junto al launcher.";
                return;
            }

            copying = true;
            // Reset so that a cancelled earlier run does not stop this one at its first check.
            cancelRequested = false;
            install.Enabled = false;
            folder.Enabled = false;
            progress.Value = 0;
            status.Text = "Copiando el cliente...";
            // The lambda captures the strings read here, so the worker never reads the TextBox
            // from its own thread.
            var worker = new Thread(() => Install(source, client, target));
            // A background thread does not keep the process alive if the window is closed during
            // the copy.
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Runs on the worker thread. Progress and the result go back to the window through BeginInvoke.
        /// </summary>
        private void Install(string source, string client, string target)
        {
            // Stays null only when every step below completes.
            string message = null;
            try
            {
                // Each percent is marshalled to the UI thread, because the progress bar may not be
                // set from the worker; a false return means the cancel check fired.
                if (!InstallBootstrap.CopyGameFiles(client, target, pct => BeginInvoke((Action)(() => progress.Value = pct)), () => cancelRequested))
                {
                    message = "Instalación cancelada.";
                }
                else
                {
                    // Sólo un Option.ini recién creado recibe la resolución de la pantalla.
                    if (InstallBootstrap.EnsureDefaultConfigs(target))
                        InstallBootstrap.ApplyDetectedResolution(target);
                    // The launcher is published into the target before it is started from there.
                    InstallBootstrap.PublishLauncher(source, target);
                    InstallBootstrap.StartInstalledLauncher(source, target);
                }
            }
            catch (Exception ex)
            {
                // Any failure becomes the text shown in the status label.
                message = ex.Message;
            }
            // Finish is posted on every path, including after an exception, so the inputs are
            // always enabled again.
            BeginInvoke((Action)(() => Finish(message)));
        }

        private void Finish(string message)
        {
            copying = false;
            if (message == null)
            {
                // On success the installed launcher is already running, so the window just closes.
                Close();
                return;
            }
            status.Text = message;
            install.Enabled = true;
            folder.Enabled = true;
        }

        private void CancelClicked(object sender, EventArgs e)
        {
            // During a copy, Cancel only raises the flag; the worker stops at its next check and
            // Finish shows the cancel message.
            if (copying)
                cancelRequested = true;
            else
                Close();
        }
    }
}
