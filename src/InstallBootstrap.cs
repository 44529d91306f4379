/*
 * Installs a game client and its launcher to a chosen folder, then offers to remove the folder the
 * package was opened from. TryValidateDestination, CopyGameFiles, EnsureDefaultConfigs and
 * ApplyDetectedResolution are separate public steps. CopyGameFiles copies with robocopy and polls
 * the target's size to report progress. PublishLauncher copies the running executable and its
 * companion files, records InstallRoot in launcher.ini and makes a desktop shortcut.
 * StartInstalledLauncher leaves a matching pointer and token on disk, and ConsumeMovedSource,
 * running from the install folder, consumes both marks and, after safety checks and a Yes from the
 * user, hands deletion to a detached batch script.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Game_Updater
{
    /// <summary>
    /// Holds no instance state. The only state shared between runs is on disk: the InstallRoot line
    /// in launcher.ini, and the two cleanup marks, one in the install folder and one under
    /// LocalApplicationData.
    /// </summary>
    internal static class InstallBootstrap
    {
        /// <summary>
        /// Fallback returned by ResolveInstallRoot when launcher.ini is absent or unreadable, or
        /// has no non-blank InstallRoot value.
        /// </summary>
        public const string DefaultInstallRoot = @"C:\Cliente RenraRa";
        /// <summary>
        /// Subfolder name checked by FindClientRoot and by the package-shape test that runs before
        /// a source folder is deleted.
        /// </summary>
        public const string GameFolderName = "Juego LANLETIX";
        /// <summary>
        /// Name the running executable is copied under. The cleanup script keeps retrying while a
        /// file with this name still exists in the source.
        /// </summary>
        public const string InstalledLauncherName = "MimeTec.exe";

        /// <summary>
        /// These are copied next to the installed launcher when present. RenraRa.ico is extracted
        /// from resources if it is missing.
        /// </summary>
        private static readonly string[] CompanionFiles = new[] { "launcher.ini", "background_music.mp3", "RenraRa.ico" };
        /// <summary>
        /// Each is created only when absent, and Option.ini is the one whose creation
        /// EnsureDefaultConfigs reports.
        /// </summary>
        private static readonly string[] DefaultConfigFiles = new[] { "Option.ini", "User.ini" };
        /// <summary>
        /// The exact list the cleanup script deletes, one del per name. Anything else in the source
        /// folder survives, and the final rmdir then leaves the folder in place.
        /// </summary>
        private static readonly string[] SourceCleanupFiles = new[] { InstalledLauncherName, "launcher.ini", "Instalador.exe", "RenraRa.ico", "background_music.mp3" };

        /// <summary>
        /// Comprueba si el launcher se está ejecutando dentro del destino de instalación. Compara
        /// InstallRoot leído de launcher.ini con la carpeta actual: "C:\Cliente RenraRa" es solo
        /// el valor por defecto y nunca se da por supuesto.
        /// </summary>
        public static bool IsRunningAtInstallRoot()
        {
            // Both sides are normalised with GetFullPath and a trimmed trailing backslash, so
            // "C:\Games\" and "C:\Games" compare equal. Case is ignored.
            string appDir = Path.GetFullPath(Application.StartupPath).TrimEnd('\\');
            string installRoot = Path.GetFullPath(ResolveInstallRoot()).TrimEnd('\\');
            return string.Equals(appDir, installRoot, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true only when the choice is non-blank and parseable, is not a drive root, and
        /// neither equals, contains nor lies inside sourceDir. fullPath is then absolute with no
        /// trailing backslash. On failure, error holds a message for the user.
        /// </summary>
        public static bool TryValidateDestination(string sourceDir, string chosen, out string fullPath, out string error)
        {
            // Both outs are set first, so every early return leaves them defined.
            fullPath = "";
            error = "";
            if (string.IsNullOrWhiteSpace(chosen))
            {
                error = "Escribe una carpeta de instalación.";
                return false;
            }

            try
            {
                // GetFullPath throws on illegal characters or unsupported formats, and that
                // message is returned to the user instead of propagating.
                fullPath = Path.GetFullPath(chosen.Trim()).TrimEnd('\\');
            }
            catch (Exception ex)
            {
                error = "La carpeta no es válida: " + ex.Message;
                return false;
            }

            // A drive root such as "D:\" trims to "D:", which matches the trimmed root, so it is
            // rejected. An empty root is treated as invalid too.
            string root = Path.GetPathRoot(fullPath);
            if (string.IsNullOrEmpty(root) ||
                string.Equals(fullPath, root.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
            {
                error = "Elige una carpeta, no la raíz del disco. Por defecto es C:\\Cliente RenraRa.";
                return false;
            }

            string source = Path.GetFullPath(sourceDir).TrimEnd('\\');
            // Adding a backslash before StartsWith keeps sibling names apart. With source
            // "C:\Pkg", "C:\Pkg\Game" is rejected as nested, but "C:\Pkg2" passes. The third test
            // rejects a destination that contains the source.
            if (string.Equals(source, fullPath, StringComparison.OrdinalIgnoreCase) ||
                fullPath.StartsWith(source + "\\", StringComparison.OrdinalIgnoreCase) ||
                source.StartsWith(fullPath + "\\", StringComparison.OrdinalIgnoreCase))
            {
                error = "La carpeta de instalación tiene que estar fuera de la carpeta desde la que has abierto el launcher.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// A folder counts as a client only when its system subfolder exists and holds at least one
        /// of the two marker files.
        /// </summary>
        public static bool ContainsClient(string directory)
        {
            return Directory.Exists(Path.Combine(directory, "system")) &&
                   (File.Exists(Path.Combine(directory, "system", "LANLETIX_Game.bin")) ||
                    File.Exists(Path.Combine(directory, "system", "engine.dll")));
        }

        /// <summary>
        /// Checks the launcher folder itself, then its GameFolderName subfolder. If neither holds a
        /// client it falls back to the launcher folder, so it never returns null.
        /// </summary>
        public static string FindClientRoot(string launcherDir)
        {
            string dir = Path.GetFullPath(launcherDir).TrimEnd('\\');
            if (ContainsClient(dir))
                return dir;

            string candidate = Path.Combine(dir, GameFolderName);
            if (ContainsClient(candidate))
                return candidate;

            return dir;
        }

        /// <summary>
        /// Copia el cliente a la carpeta de instalación con robocopy y va informando del progreso. La
        /// caché de descargas, capturas, repeticiones y logs no se copian.
        /// </summary>
        public static bool CopyGameFiles(string sourceDir, string targetDir, Action<int> percent, Func<bool> cancelled)
        {
            // Measured before copying, with the same exclusions as the robocopy switches below, so
            // the target size can approach this total.
            long totalBytes = MeasureTree(sourceDir);
            // Created up front so that MeasureTree on the target finds a folder from the first
            // poll.
            Directory.CreateDirectory(targetDir);

            // /E copies subfolders including empty ones, and /COPY:DAT keeps data, attributes and
            // timestamps. /R:1 /W:1 allows one retry with a one-second wait on a locked file, /XJ
            // skips junctions, and /NFL /NDL /NP suppress per-file output.
            string args = "\"" + sourceDir + "\" \"" + targetDir +
                "\" /E /COPY:DAT /R:1 /W:1 /XJ /NFL /NDL /NP " +
                "/XD download_cache Screenshot Screenshots Replay logs log cache temp tmp " +
                "/XF *.log L2CompiledShader.bin l2.exe L2.exe";

            var psi = new ProcessStartInfo { FileName = "robocopy.exe", Arguments = args, UseShellExecute = false, CreateNoWindow = true };
            using (Process proc = Process.Start(psi))
            {
                if (proc == null)
                    throw new InvalidOperationException("No se pudo iniciar la copia.");

                // Polls every 400 ms. Each pass walks the whole target tree again, so the cost of
                // measuring grows with the file count.
                while (!proc.WaitForExit(400))
                {
                    // Cancelling kills robocopy and returns false, leaving a partial copy in
                    // targetDir. A failure to kill is ignored.
                    if (cancelled != null && cancelled())
                    {
                        try { proc.Kill(); } catch { }
                        return false;
                    }
                    if (percent != null && totalBytes > 0)
                    {
                        long copied = MeasureTree(targetDir);
                        // Capped at 99 so that 100 is only reported after a successful exit.
                        // Example: totalBytes 2,000,000 and copied 1,500,000 gives 150,000,000 /
                        // 2,000,000 = 75. The multiplication is done as long before dividing.
                        int pct = (int)Math.Min(99, (copied * 100L) / totalBytes);
                        percent(pct);
                    }
                }

                // robocopy: códigos 0-7 son éxito; >= 8 es fallo.
                if (proc.ExitCode >= 8)
                    throw new IOException("La copia falló (código " + proc.ExitCode + ").");
            }

            // Reached only when robocopy returned a success code, because a failure code throws
            // and a cancel returns false earlier.
            if (percent != null)
                percent(100);
            return true;
        }

        /// <summary>
        /// Garantiza que existan Option.ini y User.ini en system a partir de los recursos incrustados,
        /// sin sobreescribir los existentes. Devuelve true si se ha creado Option.ini.
        /// </summary>
        public static bool EnsureDefaultConfigs(string installRoot)
        {
            // Files already on disk are never overwritten, so a call after Option.ini exists
            // returns false.
            bool optionCreated = false;
            Assembly asm = Assembly.GetExecutingAssembly();
            foreach (string name in DefaultConfigFiles)
            {
                string dest = Path.Combine(installRoot, "system", name);
                if (File.Exists(dest))
                    continue;

                // The resource name is the namespace, then Resources, then the file name. A
                // missing resource is skipped silently, and that file is not created.
                using (Stream src = asm.GetManifestResourceStream("Game_Updater.Resources." + name))
                {
                    if (src == null)
                        continue;
                    // Creates the system folder even when the client copy did not.
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    using (FileStream fs = File.Create(dest))
                        src.CopyTo(fs);
                }
                if (name == "Option.ini")
                    optionCreated = true;
            }
            return optionCreated;
        }

        /// <summary>
        /// Aplica la resolución del monitor principal a GamePlayViewportX/Y de Option.ini, conservando
        /// el resto de líneas, el salto de línea y la codificación Default; si falta alguna de las dos
        /// claves no se escribe nada.
        /// </summary>
        public static void ApplyDetectedResolution(string installRoot)
        {
            string optionPath = Path.Combine(installRoot, "system", "Option.ini");
            if (!File.Exists(optionPath))
                return;

            Rectangle b = Screen.PrimaryScreen.Bounds;
            int w = b.Width;
            int h = b.Height;
            // Screens smaller than 800x600 fall back to 1280x720. Example: 1024x576 has a height
            // under 600, so 1280x720 is written.
            if (w < 800 || h < 600) { w = 1280; h = 720; }
            // Odd sizes are rounded down to even: 1365x767 becomes 1364x766, while 1920x1080 is
            // unchanged.
            if ((w & 1) != 0) w--;
            if ((h & 1) != 0) h--;

            byte[] raw = File.ReadAllBytes(optionPath);
            // The same Encoding.Default is used for reading and writing, so the decoded text is
            // written back in that encoding.
            Encoding enc = Encoding.Default;
            string text = enc.GetString(raw);
            // If CRLF appears anywhere, every line is rejoined with CRLF. Otherwise LF is used.
            string nl = text.Contains("\r\n") ? "\r\n" : "\n";
            // Splitting on both separators keeps every line, including a trailing empty one, so
            // Join restores a final newline.
            string[] lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            bool foundX = false;
            bool foundY = false;
            for (int i = 0; i < lines.Length; i++)
            {
                // Leading whitespace is tolerated when matching but dropped in the rewritten line.
                // Every matching line is replaced, not only the first.
                string t = lines[i].TrimStart();
                if (t.StartsWith("GamePlayViewportX=", StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = "GamePlayViewportX=" + w;
                    foundX = true;
                }
                else if (t.StartsWith("GamePlayViewportY=", StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = "GamePlayViewportY=" + h;
                    foundY = true;
                }
            }
            // If either key is missing the file is left untouched, so X is never updated without
            // Y.
            if (!foundX || !foundY)
                return;

            // Reached only after both keys were found. The whole file is rewritten.
            File.WriteAllText(optionPath, string.Join(nl, lines), enc);
        }

        // ------------------------------------------------------------------
        // Publicación del launcher en su destino final y retirada del origen
        // ------------------------------------------------------------------

        /// <summary>
        /// Copia el launcher y sus archivos de apoyo a la carpeta de instalación, sobreescribiendo los
        /// que ya hubiera, guarda InstallRoot en launcher.ini y crea el acceso directo del escritorio.
        /// </summary>
        public static void PublishLauncher(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);
            // Copies the executable, the companion files, the manifests folder and, if needed, the
            // embedded icon. This must come before SetInstallRoot, because it overwrites
            // launcher.ini with the source copy.
            CopyLauncherFiles(sourceDir, targetDir);
            // Written into the target's launcher.ini, so ResolveInstallRoot run from targetDir
            // returns targetDir and IsRunningAtInstallRoot becomes true there.
            SetInstallRoot(Path.Combine(targetDir, "launcher.ini"), targetDir);
            // Icono primero: TryCreateDesktopShortcut lo usa en el mismo arranque.
            TryCreateDesktopShortcut(targetDir);
        }
        /// <summary>
        /// Fixed per-user path. StartInstalledLauncher writes it, and ConsumeMovedSource reads and
        /// deletes it.
        /// </summary>
        private static string CleanupTokenPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenraRa", "install_cleanup.token"); }
        }

        public static void StartInstalledLauncher(string sourceDir, string targetDir)
        {
            // Marca de limpieza pendiente: ruta del origen + token independiente. Se guarda en el
            // destino y en LocalAppData; sólo se acepta si ambas copias coinciden.
            string installPointer = Path.Combine(targetDir, "install_cleanup.path");
            // Payload is the normalised source path, a newline, then a new 32-hex-digit GUID.
            // ConsumeMovedSource takes the path from the first line.
            string payload = Path.GetFullPath(sourceDir).TrimEnd('\\') + "\n" + Guid.NewGuid().ToString("N");
            // The token is written before the pointer and any failure is swallowed. The launcher
            // still starts, but no cleanup is offered unless both copies were written.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(CleanupTokenPath));
                File.WriteAllText(CleanupTokenPath, payload, Encoding.UTF8);
                File.WriteAllText(installPointer, payload, Encoding.UTF8);
            }
            catch { }

            // Prefers the InstalledLauncherName copy and falls back to a file named like the
            // running executable.
            string exe = Path.Combine(targetDir, InstalledLauncherName);
            if (!File.Exists(exe))
                exe = Path.Combine(targetDir, Path.GetFileName(Application.ExecutablePath));

            // Started through the shell and not awaited, so the caller keeps control.
            Process.Start(new ProcessStartInfo
            {
                FileName = exe,
                WorkingDirectory = targetDir,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Al arrancar el launcher instalado: si hay una marca de limpieza y la carpeta de origen sigue
        /// siendo el paquete, pregunta y —sólo con “Sí”— la retira en una segunda fase tras este
        /// proceso. Antes de la pregunta sólo se borra la marca.
        /// </summary>
        public static void ConsumeMovedSource(IWin32Window owner)
        {
            // The pointer is looked up next to the running executable, so only a launcher started
            // from the folder StartInstalledLauncher wrote to will find it.
            string pointerPath = Path.Combine(Application.StartupPath, "install_cleanup.path");
            if (!File.Exists(pointerPath))
                return;

            string pointer = null;
            string token = null;
            try
            {
                // A read failure leaves pointer or token null, which fails the comparison below.
                pointer = File.ReadAllText(pointerPath);
            }
            catch { }
            try
            {
                token = File.ReadAllText(CleanupTokenPath);
            }
            catch { }
            // La marca es de un solo uso: se elimina se actúe o no.
            try { File.Delete(pointerPath); } catch { }
            try { File.Delete(CleanupTokenPath); } catch { }
            // Both copies must hold identical text, GUID included, compared ordinally. A pointer
            // without the matching LocalAppData token is ignored.
            if (string.IsNullOrEmpty(pointer) || !string.Equals(pointer, token, StringComparison.Ordinal))
                return;

            // Only the first line, the source path, is used. The GUID served only for the match.
            string source = pointer.Split('\n')[0].Trim();
            string reason;
            // The reason is not shown. A source that fails the checks simply produces no prompt.
            if (!IsSourceSafeToDelete(source, Application.StartupPath, out reason))
                return;

            DialogResult answer = MessageBox.Show(owner,
                "¿Borrar los archivos de instalación de " + source + "?",
                "RenraRa", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (answer != DialogResult.Yes)
                return;

            // Deletion is handed to a script that keeps retrying while the source executable still
            // exists, which covers files that cannot be removed yet.
            ScheduleSourceCleanup(source);
        }

        /// <summary>
        /// Segunda fase: un script temporal, ya fuera del ejecutable, reintenta borrar cada archivo
        /// conocido del origen mientras siga el launcher (hasta 20 intentos) y luego retira la carpeta,
        /// si queda vacía. Se lanza oculto y sin esperar.
        /// </summary>
        private static void ScheduleSourceCleanup(string source)
        {
            // The GUID in the file name keeps separate runs from overwriting each other's script.
            string scriptPath = Path.Combine(Path.GetTempPath(), "lanletix_cleanup_" + Guid.NewGuid().ToString("N") + ".cmd");
            string exeFull = Path.Combine(source, InstalledLauncherName);
            var sb = new StringBuilder();
            sb.AppendLine("@echo off");
            sb.AppendLine("set n=0");
            sb.AppendLine(":retry");
            // /f removes read-only files and output is discarded, so a file that is already gone
            // is not an error.
            foreach (string fileName in SourceCleanupFiles)
            {
                // Nunca se usa /S: sólo se borran los archivos conocidos del paquete.
                sb.AppendLine("del /f /q " + BatchScript.Quote(Path.Combine(source, fileName)) + " >nul 2>&1");
            }
            // n counts passes. While the source executable still exists and fewer than 20 passes
            // have run, the script waits and repeats every del.
            sb.AppendLine("set /a n+=1");
            sb.AppendLine("if exist " + BatchScript.Quote(exeFull) + " if %n% lss 20 (");
            // ping -n 4 to loopback sends four echoes about a second apart, a pause of roughly
            // three seconds. So 20 passes wait for about a minute at most.
            sb.AppendLine("  ping -n 4 127.0.0.1 >nul");
            sb.AppendLine("  goto retry");
            sb.AppendLine(")");
            // Without /S, rmdir only removes an empty folder, so any leftover file keeps the
            // folder.
            sb.AppendLine("rmdir " + BatchScript.Quote(source) + " >nul 2>&1");
            // %~f0 expands to the script's own full path, so the script deletes itself last.
            sb.AppendLine("del /f /q \"%~f0\" >nul 2>&1");
            // The script is written with the encoding from BatchScript, the same helper that
            // quoted each path.
            File.WriteAllText(scriptPath, sb.ToString(), BatchScript.FileEncoding);

            // Runs hidden and is not awaited, so it outlives this process. Its working directory
            // is temp, so cmd does not hold the source folder as its current directory.
            var psi = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = "/c \"" + scriptPath + "\"",
                CreateNoWindow = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = Path.GetTempPath()
            };
            Process.Start(psi);
        }

        /// <summary>
        /// Red de seguridad: la carpeta de origen sólo se puede borrar si contiene el paquete, no es la
        /// raíz, el escritorio, el perfil ni Windows, no se solapa con la instalación y no es una
        /// carpeta de trabajo reconocible (00_MASTER, cliente final unificado, test cursor, cosas para
        /// añadir ni new launcher).
        /// </summary>
        private static bool IsSourceSafeToDelete(string source, string installDir, out string reason)
        {
            // Each failed check sets reason and returns false. Only a path that passes every check
            // returns true.
            reason = "";
            string src;
            string dest;
            try
            {
                src = Path.GetFullPath(source).TrimEnd('\\');
                dest = Path.GetFullPath(installDir).TrimEnd('\\');
            }
            catch (Exception ex)
            {
                reason = ex.Message;
                return false;
            }
            // Rejects very short paths first. For example, a bare drive such as "C:" is two
            // characters after trimming.
            if (src.Length < 4)
            {
                reason = "Ruta de origen demasiado corta.";
                return false;
            }
            string root = Path.GetPathRoot(src);
            if (string.IsNullOrEmpty(root) || string.Equals(src, root.TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
            {
                reason = "No se borra la raíz de un disco.";
                return false;
            }
            // Uses the same backslash-guarded overlap test as TryValidateDestination, here between
            // the source and the running install folder.
            if (string.Equals(src, dest, StringComparison.OrdinalIgnoreCase) ||
                dest.StartsWith(src + "\\", StringComparison.OrdinalIgnoreCase) ||
                src.StartsWith(dest + "\\", StringComparison.OrdinalIgnoreCase))
            {
                reason = "Origen y destino se solapan.";
                return false;
            }
            // Upper-cased invariantly so markers match regardless of case. A marker anywhere in
            // the path, including in a parent folder, blocks deletion.
            string upper = src.ToUpperInvariant();
            foreach (string marker in new[] { "\\00_MASTER", "\\CLIENTE FINAL UNIFICADO", "\\LANLETIX TEST CURSOR", "\\COSAS PARA AÑADIR", "\\NEW LAUNCHER" })
            {
                if (upper.Contains(marker))
                {
                    reason = "La carpeta de origen es de trabajo. No se borra.";
                    return false;
                }
            }
            // Only exact matches are blocked, so a subfolder of the desktop or the profile can
            // still pass.
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory).TrimEnd('\\');
            string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).TrimEnd('\\');
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows).TrimEnd('\\');
            if (string.Equals(src, desktop, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(src, profile, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(src, windows, StringComparison.OrdinalIgnoreCase))
            {
                reason = "No se borra el escritorio, el perfil ni Windows.";
                return false;
            }
            // Any one of these five files is enough: launcher files at the top level, or a
            // launcher.ini or game binary inside GameFolderName.
            bool packageShaped = File.Exists(Path.Combine(src, InstalledLauncherName)) ||
                                 File.Exists(Path.Combine(src, "Instalador.exe")) ||
                                 File.Exists(Path.Combine(src, "launcher.ini")) ||
                                 File.Exists(Path.Combine(src, GameFolderName, "launcher.ini")) ||
                                 File.Exists(Path.Combine(src, GameFolderName, "system", "LANLETIX_Game.bin"));
            if (!packageShaped)
            {
                reason = "La carpeta de origen ya no es el paquete.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces every InstallRoot line in place, or inserts one at the top when none exists. A
        /// missing file becomes a one-line file.
        /// </summary>
        private static void SetInstallRoot(string iniPath, string installRoot)
        {
            var lines = new List<string>();
            if (File.Exists(iniPath))
                lines.AddRange(File.ReadAllLines(iniPath));

            bool replaced = false;
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].TrimStart().StartsWith("InstallRoot=", StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = "InstallRoot=" + installRoot;
                    replaced = true;
                }
            }
            if (!replaced)
                lines.Insert(0, "InstallRoot=" + installRoot);

            // Always written as UTF-8, whatever the file's previous encoding.
            File.WriteAllLines(iniPath, lines, Encoding.UTF8);
        }

        /// <summary>
        /// Sums file sizes under root with the same exclusions as the robocopy call. A missing
        /// folder counts as zero.
        /// </summary>
        private static long MeasureTree(string root)
        {
            long total = 0;
            var dir = new DirectoryInfo(root);
            if (!dir.Exists)
                return 0;
            MeasureDir(dir, ref total);
            return total;
        }

        private static void MeasureDir(DirectoryInfo dir, ref long total)
        {
            // No seguir puntos de reanálisis; las carpetas de caché no forman parte de la base.
            if ((dir.Attributes & FileAttributes.ReparsePoint) != 0)
                return;
            if (IsSkippedDir(dir.Name))
                return;
            FileInfo[] files;
            // An unreadable folder adds nothing, and neither do its subfolders, because the method
            // returns.
            try { files = dir.GetFiles(); }
            catch { return; }
            foreach (FileInfo f in files)
            {
                if (!IsSkippedFile(f.Name))
                    total += f.Length;
            }
            DirectoryInfo[] subs;
            try { subs = dir.GetDirectories(); }
            catch { return; }
            foreach (DirectoryInfo sub in subs)
                MeasureDir(sub, ref total);
        }

        /// <summary>
        /// Mirrors the /XD list in CopyGameFiles. Names are matched at every depth, including the
        /// root passed to MeasureTree.
        /// </summary>
        private static bool IsSkippedDir(string name)
        {
            return name.Equals("download_cache", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("Screenshot", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("Screenshots", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("Replay", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("logs", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("log", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("cache", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("temp", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("tmp", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Mirrors the /XF list. The case-insensitive comparison covers both spellings of l2.exe
        /// that robocopy excludes.
        /// </summary>
        private static bool IsSkippedFile(string name)
        {
            return name.EndsWith(".log", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("L2CompiledShader.bin", StringComparison.OrdinalIgnoreCase) ||
                   name.Equals("l2.exe", StringComparison.OrdinalIgnoreCase);
        }

        private static void CopyLauncherFiles(string sourceDir, string targetDir)
        {
            // The running executable is copied under InstalledLauncherName whatever its current
            // name, overwriting any older copy.
            File.Copy(Application.ExecutablePath, Path.Combine(targetDir, InstalledLauncherName), true);

            foreach (string name in CompanionFiles)
            {
                string src = Path.Combine(sourceDir, name);
                if (File.Exists(src))
                    File.Copy(src, Path.Combine(targetDir, name), true);
            }

            // Copied recursively with overwrite. Files in the target that the source lacks are
            // kept.
            string manifests = Path.Combine(sourceDir, "manifests");
            if (Directory.Exists(manifests))
                CopyDirectory(manifests, Path.Combine(targetDir, "manifests"));

            // Si no se ha copiado el icono, se extrae el incrustado junto a launcher.ini.
            string icoDest = Path.Combine(targetDir, "RenraRa.ico");
            // Extraction is skipped when an icon was already copied, so a packaged icon takes
            // precedence over the embedded one.
            if (!File.Exists(icoDest))
                TryExtractEmbeddedIcon(icoDest);
        }

        /// <summary>
        /// Recursive copy with overwrite and no exclusions. Files are copied before descending into
        /// subfolders.
        /// </summary>
        private static void CopyDirectory(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);
            foreach (string file in Directory.GetFiles(sourceDir))
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(sourceDir))
                CopyDirectory(dir, Path.Combine(targetDir, Path.GetFileName(dir)));
        }

        private static string ResolveInstallRoot()
        {
            try
            {
                // Read from the running executable's folder, not from any path passed in.
                string ini = Path.Combine(Application.StartupPath, "launcher.ini");
                if (File.Exists(ini))
                {
                    foreach (string raw in File.ReadAllLines(ini))
                    {
                        string line = raw.Trim();
                        // The first non-blank InstallRoot value wins, and later lines are ignored.
                        if (line.StartsWith("InstallRoot=", StringComparison.OrdinalIgnoreCase))
                        {
                            string v = line.Substring("InstallRoot=".Length).Trim();
                            if (!string.IsNullOrWhiteSpace(v))
                                return Environment.ExpandEnvironmentVariables(v);
                        }
                    }
                }
            }
            catch { }
            // Reached when the file is missing or unreadable, or holds no usable InstallRoot
            // value.
            return DefaultInstallRoot;
        }

        private static void TryCreateDesktopShortcut(string installDir)
        {
            try
            {
                // Tries the running executable's name first, then InstalledLauncherName. If
                // neither file exists, no shortcut is made.
                string exe = Path.Combine(installDir, Path.GetFileName(Application.ExecutablePath));
                if (!File.Exists(exe))
                    exe = Path.Combine(installDir, InstalledLauncherName);
                if (!File.Exists(exe))
                    return;

                // The shortcut name is fixed, so a later run overwrites the same desktop entry.
                string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "RenraRa.lnk");
                string ico = Path.Combine(installDir, "RenraRa.ico");
                // Falls back to the executable's own icon when no .ico file exists.
                if (!File.Exists(ico))
                    ico = exe;

                // WScript.Shell is created late-bound through its ProgID, so no interop assembly
                // is needed. If the ProgID is not registered, nothing happens.
                Type wshType = Type.GetTypeFromProgID("WScript.Shell");
                if (wshType == null)
                    return;

                object wsh = Activator.CreateInstance(wshType);
                object sc = wshType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, wsh, new object[] { shortcut });
                Type scType = sc.GetType();
                scType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, sc, new object[] { exe });
                scType.InvokeMember("WorkingDirectory", BindingFlags.SetProperty, null, sc, new object[] { installDir });
                // ",0" selects the first icon in the file.
                scType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, sc, new object[] { ico + ",0" });
                scType.InvokeMember("Description", BindingFlags.SetProperty, null, sc, new object[] { "MimeTec" });
                scType.InvokeMember("Save", BindingFlags.InvokeMethod, null, sc, null);

                // Both COM objects are released explicitly. An exception earlier skips this step
                // and is swallowed like any other failure here.
                if (Marshal.IsComObject(sc)) Marshal.FinalReleaseComObject(sc);
                if (Marshal.IsComObject(wsh)) Marshal.FinalReleaseComObject(wsh);
            }
            catch { }
        }

        /// <summary>
        /// Writes the embedded icon resource to destPath, replacing any file already there. A
        /// missing resource or a write error is ignored.
        /// </summary>
        private static void TryExtractEmbeddedIcon(string destPath)
        {
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                using (Stream src = asm.GetManifestResourceStream("Game_Updater.Resources.RenraRa.ico"))
                {
                    if (src == null)
                        return;
                    using (FileStream fs = new FileStream(destPath, FileMode.Create, FileAccess.Write))
                        src.CopyTo(fs);
                }
            }
            catch { }
        }
    }
}
