/*
 * Exercises InstallBootstrap end to end on a throwaway temp tree. Each test instance builds a
 * package folder holding an exe and a launcher.ini, then drives destination checks, copying,
 * config creation, publishing and the cleanup handshake. StartInstalledLauncher leaves a pointer
 * file in the target and a matching token under LocalApplicationData. The tests copy that pointer
 * next to the test host, where ConsumeMovedSource looks for it, and answer its question with a
 * timer. Dispose deletes the temp tree and both marks. The marks live at fixed paths, so tests
 * must run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The cleanup marks live in fixed places and the windows share one display: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game_Updater.Tests
{
    public class InstallBootstrapTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own fresh tree under
        /// the temp folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "mimetec_" + Guid.NewGuid().ToString("N"));
        private readonly string package;
        private readonly string target;

        private static string TokenPath
        {
            // A single fixed path shared by every test, which is why Dispose removes it each time.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenraRa", "install_cleanup.token"); }
        }

        // ConsumeMovedSource looks for the pointer next to the running executable, the test host here.
        private static string PointerPath
        {
            get { return Path.Combine(Application.StartupPath, "install_cleanup.path"); }
        }

        public InstallBootstrapTests()
        {
            // A space, a % and a letter outside ASCII, which the cleanup script must quote, escape and encode.
            package = Path.Combine(root, "paquete ñ 100%");
            target = Path.Combine(root, "dest");
            Write(Path.Combine(package, "MimeTec.exe"), "exe");
            // The package ini already carries an InstallRoot line, so publishing has to replace it
            // instead of adding a second one.
            Write(Path.Combine(package, "launcher.ini"), "[Launcher]\nInstallRoot=C:\\Cliente RenraRa\n");
        }

        public void Dispose()
        {
            File.Delete(PointerPath);
            File.Delete(TokenPath);
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        private static string Write(string path, string text)
        {
            // Creates any missing parent folders, so tests can write nested paths in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void InstallCopiesClientCreatesConfigsPublishesLauncherAndLeavesCleanupMarks()
        {
            string client = Path.Combine(package, InstallBootstrap.GameFolderName);
            // Logs, Screenshots and data\Cache are expected to be left out of the copy, while the
            // empty folder must still be created.
            Write(Path.Combine(client, "system", "LANLETIX_Game.bin"), "game");
            Write(Path.Combine(client, "system", "Game.LOG"), "log");
            Write(Path.Combine(client, "Screenshots", "a.png"), "png");
            Write(Path.Combine(client, "data", "Cache", "c.bin"), "cache");
            Directory.CreateDirectory(Path.Combine(client, "empty"));
            // These sit in the package, not the client, so they only reach the target through
            // PublishLauncher.
            Write(Path.Combine(package, "background_music.mp3"), "mp3");
            Write(Path.Combine(package, "manifests", "client", "files.json"), "{}");

            string full;
            string error;
            Assert.True(InstallBootstrap.TryValidateDestination(package, target, out full, out error), error);
            var percents = new List<int>();
            // The progress callback records every percent; the cancel check never fires.
            Assert.True(InstallBootstrap.CopyGameFiles(InstallBootstrap.FindClientRoot(package), full, percents.Add, () => false));
            Assert.Equal(100, percents[percents.Count - 1]);
            Assert.Equal("game", File.ReadAllText(Path.Combine(full, "system", "LANLETIX_Game.bin")));
            Assert.True(Directory.Exists(Path.Combine(full, "empty")));
            Assert.False(File.Exists(Path.Combine(full, "system", "Game.LOG")));
            Assert.False(Directory.Exists(Path.Combine(full, "Screenshots")));
            Assert.False(Directory.Exists(Path.Combine(full, "data", "Cache")));

            Assert.True(InstallBootstrap.EnsureDefaultConfigs(full));
            InstallBootstrap.ApplyDetectedResolution(full);
            Rectangle b = Screen.PrimaryScreen.Bounds;
            string option = File.ReadAllText(Path.Combine(full, "system", "Option.ini"));
            // The expected size is the primary screen rounded down to an even number: & ~1 clears
            // the lowest bit, so 1366x767 becomes 1366x766. Each line ends in CRLF.
            Assert.Contains("GamePlayViewportX=" + (b.Width & ~1) + "\r\n", option);
            Assert.Contains("GamePlayViewportY=" + (b.Height & ~1) + "\r\n", option);
            Assert.True(File.Exists(Path.Combine(full, "system", "User.ini")));

            InstallBootstrap.PublishLauncher(package, full);
            Assert.True(File.Exists(Path.Combine(full, InstallBootstrap.InstalledLauncherName)));
            Assert.Equal("mp3", File.ReadAllText(Path.Combine(full, "background_music.mp3")));
            Assert.Equal("{}", File.ReadAllText(Path.Combine(full, "manifests", "client", "files.json")));
            // The package's InstallRoot line is replaced by the full target path.
            Assert.Equal(new[] { "[Launcher]", "InstallRoot=" + full }, File.ReadAllLines(Path.Combine(full, "launcher.ini")));
            // The package has no icon of its own here, so the embedded resource is written and
            // compared by length.
            using (Stream icon = typeof(InstallBootstrap).Assembly.GetManifestResourceStream("Game_Updater.Resources.RenraRa.ico"))
                Assert.Equal(icon.Length, new FileInfo(Path.Combine(full, "RenraRa.ico")).Length);

            InstallBootstrap.StartInstalledLauncher(package, full);
            // The pointer in the target must match the token exactly and begin with the full
            // package path followed by a newline.
            string pointer = File.ReadAllText(Path.Combine(full, "install_cleanup.path"));
            Assert.Equal(pointer, File.ReadAllText(TokenPath));
            Assert.StartsWith(Path.GetFullPath(package) + "\n", pointer);
        }

        [Fact]
        public void CopyFromMissingSourceFails()
        {
            // A missing source throws; DirectoryNotFoundException is an IOException, so either
            // passes.
            Assert.Throws<IOException>(() => InstallBootstrap.CopyGameFiles(Path.Combine(root, "none"), target, null, null));
        }

        [Theory]
        [InlineData(@"C:\pkg", "", "Escribe una carpeta")]
        [InlineData(@"C:\pkg", "a\0b", "La carpeta no es válida")]
        [InlineData(@"C:\pkg", "/", "Elige una carpeta, no la raíz")]
        [InlineData(@"C:\pkg", @"C:\pkg", "tiene que estar fuera")]
        [InlineData(@"C:\pkg", @"C:\pkg\sub", "tiene que estar fuera")]
        [InlineData(@"C:\pkg\sub", @"C:\pkg", "tiene que estar fuera")]
        public void DestinationIsRefused(string source, string chosen, string expected)
        {
            string full;
            string error;
            Assert.False(InstallBootstrap.TryValidateDestination(source, chosen, out full, out error));
            Assert.Contains(expected, error);
        }

        [Fact]
        public void ClientIsFoundInLauncherFolderThenGameFolder()
        {
            // With no client marker anywhere, the package folder itself is returned.
            Assert.Equal(package, InstallBootstrap.FindClientRoot(package));
            Write(Path.Combine(package, InstallBootstrap.GameFolderName, "system", "engine.dll"), "dll");
            // A game subfolder with a system folder is taken once it exists.
            Assert.Equal(Path.Combine(package, InstallBootstrap.GameFolderName), InstallBootstrap.FindClientRoot(package));
            Write(Path.Combine(package, "system", "LANLETIX_Game.bin"), "game");
            // A client directly in the package wins over the subfolder.
            Assert.Equal(package, InstallBootstrap.FindClientRoot(package));
        }

        [Fact]
        public void ExistingOptionIsKeptAndFileLackingAKeyIsNotRewritten()
        {
            // An Option.ini that already exists is not recreated, so EnsureDefaultConfigs returns
            // false, yet a missing User.ini is still added.
            string option = Write(Path.Combine(target, "system", "Option.ini"), "GamePlayViewportX=1024\r\nGamePlayViewportY=768\r\n");
            Assert.False(InstallBootstrap.EnsureDefaultConfigs(target));
            Assert.True(File.Exists(Path.Combine(target, "system", "User.ini")));
            Assert.Equal("GamePlayViewportX=1024\r\nGamePlayViewportY=768\r\n", File.ReadAllText(option));

            // The file is in code page 1252 and lacks the Y key; identical bytes afterwards show
            // it was neither rewritten nor re-encoded.
            byte[] lacking = Encoding.GetEncoding(1252).GetBytes("[Vídeo]\nGamePlayViewportX=1\n");
            File.WriteAllBytes(option, lacking);
            InstallBootstrap.ApplyDetectedResolution(target);
            Assert.Equal(lacking, File.ReadAllBytes(option));
        }

        [Fact]
        public void PublishAddsInstallRootOnFirstLineAndKeepsPackageIcon()
        {
            Write(Path.Combine(package, "launcher.ini"), "[Launcher]\nMusic=1\n");
            Write(Path.Combine(package, "RenraRa.ico"), "own icon");
            InstallBootstrap.PublishLauncher(package, target);
            // An ini with no InstallRoot gets it as the first line, ahead of the section header;
            // an icon already in the package is kept.
            Assert.Equal(new[] { "InstallRoot=" + target, "[Launcher]", "Music=1" }, File.ReadAllLines(Path.Combine(target, "launcher.ini")));
            Assert.Equal("own icon", File.ReadAllText(Path.Combine(target, "RenraRa.ico")));
        }

        /// <summary>
        /// Publishes the package into the target and starts it there, then hands the pointer to the
        /// place the installed launcher reads it from.
        /// </summary>
        private void InstallAndHandOverMarks()
        {
            InstallBootstrap.PublishLauncher(package, target);
            InstallBootstrap.StartInstalledLauncher(package, target);
            // Overwrite is needed because one test calls this twice.
            File.Copy(Path.Combine(target, "install_cleanup.path"), PointerPath, true);
        }

        /// <summary>
        /// Runs ConsumeMovedSource, answering its question with Sí or No. Returns whether it asked.
        /// </summary>
        private static bool Consume(bool yes)
        {
            bool asked = false;
            // The Forms timer ticks on the message loop that the modal question pumps, so it fires
            // while ConsumeMovedSource waits. If no window ever opens, the call returns and asked
            // stays false.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    if (Application.OpenForms.Count == 0)
                        return;
                    timer.Stop();
                    asked = true;
                    // The question is taken as the last open form; Sí is its AcceptButton and No
                    // its CancelButton.
                    Form box = Application.OpenForms[Application.OpenForms.Count - 1];
                    (yes ? box.AcceptButton : box.CancelButton).PerformClick();
                };
                timer.Start();
                InstallBootstrap.ConsumeMovedSource(null);
            }
            // Both marks must be gone whether or not a question was asked.
            Assert.False(File.Exists(PointerPath));
            Assert.False(File.Exists(TokenPath));
            return asked;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InstalledStartAsksAndDeletesPackageOnlyOnYes(bool yes)
        {
            InstallAndHandOverMarks();
            Assert.True(Consume(yes));
            if (!yes)
            {
                Assert.True(File.Exists(Path.Combine(package, "MimeTec.exe")));
                return;
            }
            // The cleanup script runs in cmd.exe after ConsumeMovedSource returns.
            for (int i = 0; i < 100 && Directory.Exists(package); i++)
                Thread.Sleep(100);
            Assert.False(Directory.Exists(package));
        }

        [Fact]
        public void CleanupKeepsFilesOutsideTheKnownOnesAndTheirFolder()
        {
            // An unknown file keeps the package folder alive, so the wait below watches
            // launcher.ini instead of the folder.
            string other = Write(Path.Combine(package, "notas.txt"), "mine");
            InstallAndHandOverMarks();
            Assert.True(Consume(true));
            for (int i = 0; i < 100 && File.Exists(Path.Combine(package, "launcher.ini")); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(Path.Combine(package, "MimeTec.exe")));
            Assert.False(File.Exists(Path.Combine(package, "launcher.ini")));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void MismatchedMarksOrMovedPackageAreRefusedWithoutAQuestion()
        {
            InstallAndHandOverMarks();
            // One added character makes the token differ from the pointer, so nothing is asked.
            File.AppendAllText(TokenPath, "x");
            Assert.False(Consume(true));

            InstallAndHandOverMarks();
            // Without its exe and ini the folder no longer looks like the package; nothing is
            // asked and it is kept.
            File.Delete(Path.Combine(package, "MimeTec.exe"));
            File.Delete(Path.Combine(package, "launcher.ini"));
            Assert.False(Consume(true));
            Assert.True(Directory.Exists(package));
        }
    }
}
