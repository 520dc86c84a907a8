using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ELRIRIXPatch {
    /// <summary>
    /// The files of a game folder by their path relative to it. Writes go straight to disk, and
    /// later reads see them.
    /// </summary>
    internal sealed class GameFiles {
        private readonly string folder;
        private readonly string exe;
        private readonly Dictionary<string, byte[]> read = new Dictionary<string, byte[]>();

        public GameFiles(string folder, string exe) {
            this.folder = folder;
            this.exe = exe;
        }

        /// <summary>The game exe; null when the folder has none.</summary>
        public byte[] Exe {
            get { return exe == null ? null : Read(exe); }
            set { Write(exe, value); }
        }

        /// <summary>Null when the file does not exist.</summary>
        public byte[] Read(string name) {
            byte[] bytes;
            if (!read.TryGetValue(name, out bytes)) {
                string path = Path.Combine(folder, name);
                read[name] = bytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            return bytes;
        }

        /// <summary>Null deletes the file.</summary>
        public void Write(string name, byte[] bytes) {
            string path = Path.Combine(folder, name);
            if (bytes == null) File.Delete(path); else File.WriteAllBytes(path, bytes);
            read[name] = bytes;
        }

        /// <summary>Lowercase hex; null for null.</summary>
        public static string Sha256(byte[] bytes) {
            if (bytes == null) return null;
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(bytes).Select(b => b.ToString("x2")).ToArray());
        }
    }

    /// <summary>
    /// A game folder as found on disk: which exe, how it is patched, and the state of every
    /// patch. Detect reads it once; after Apply the folder is detected again.
    /// </summary>
    internal sealed class GameInstall {
        // Not known from the code: the exe names of the game. These are the names 003's GameBuild
        // gives for the builds of Anstoss 2 Gold; the first one found counts.
        internal static readonly string[] ExeNames = { "run.exe", "anstoss2.exe" };

        // Not known from the code: where the game records its folder. The key is the one 003's
        // GameBuildDetector finds in every build; the value name must match the game's installer.
        private const string GameKey = @"SOFTWARE\ASCARON\ANSTOSS 2";
        private const string GameKeyValue = "InstallPath";

        internal const string ProxyDll = "msvfw32.dll";
        // Not known from the code: the layout of the proxy DLL that ELRIRIX-Patch ships. It must
        // hold DllMarker once, followed by the DLL version (uint32) and the patch flags (uint32,
        // the Flag bits of the switched-on patches). stubs/msvfw32 is a stand-in with it.
        internal static readonly byte[] DllMarker = Encoding.ASCII.GetBytes("ELRIRIX-Patch msvfw32");
        internal const uint DllVersion = 1;
        // Not known from the code: where the shipped DLL comes from. It is taken from beside the
        // program; the build puts stubs/msvfw32 there in its place.
        internal static string ShippedDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ProxyDll);

        private readonly Dictionary<Patch, bool> applied = new Dictionary<Patch, bool>();
        private readonly Dictionary<Patch, bool> switchable = new Dictionary<Patch, bool>();
        private uint dllFlags;

        private GameInstall() { }

        public string Folder { get; private set; }
        /// <summary>Null when the folder holds no game exe.</summary>
        public string ExePath { get; private set; }
        public PatchKind Kind { get; private set; }
        /// <summary>A packed game has a msvfw32.dll that is not ELRIRIX-Patch's.</summary>
        public bool ForeignDll { get; private set; }
        /// <summary>A packed game has the msvfw32.dll of another ELRIRIX-Patch version.</summary>
        public bool DllOutdated { get; private set; }

        /// <summary>
        /// The folders to offer: the argument as given, then the program's folder and the
        /// registered game folder when they hold the game. Each path once, normalised like a
        /// browsed folder.
        /// </summary>
        internal static List<string> CandidateFolders(string arg, string exeFolder, Func<string> readRegistry) {
            var folders = new List<string>();
            foreach (string folder in new[] { arg, exeFolder, readRegistry() }) {
                if (string.IsNullOrEmpty(folder)) continue;
                string full = Path.GetFullPath(folder);
                if (full != Path.GetPathRoot(full)) full = full.TrimEnd('\\', Path.DirectorySeparatorChar);
                if ((folder == arg || ExeNames.Any(name => File.Exists(Path.Combine(full, name)))) && !folders.Contains(full))
                    folders.Add(full);
            }
            return folders;
        }

        internal static string ReadRegistry() {
            // The game is 32-bit, so its key is in the 32-bit view.
            using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = hive.OpenSubKey(GameKey))
                return key == null ? null : key.GetValue(GameKeyValue) as string;
        }

        internal static GameInstall Detect(string folder) {
            string exe = ExeNames.FirstOrDefault(name => File.Exists(Path.Combine(folder, name)));
            var files = new GameFiles(folder, exe);
            byte[] image = files.Exe;
            var install = new GameInstall { Folder = folder, ExePath = exe == null ? null : Path.Combine(folder, exe) };
            // A game exe in which no patch finds its code is packed.
            if (PeFile.Read(image) != null)
                install.Kind = Patch.All.SelectMany(p => p.Patterns).Any(pattern => Patch.FindAll(image, pattern).Count > 0) ? PatchKind.Exe : PatchKind.Dll;
            if (install.Kind == PatchKind.Dll) {
                byte[] dll = files.Read(ProxyDll);
                List<long> marker = Patch.FindAll(dll, Patch.Exact(DllMarker));
                install.ForeignDll = dll != null && marker.Count == 0;
                if (marker.Count > 0) {
                    install.DllOutdated = BitConverter.ToUInt32(dll, (int) marker[0] + DllMarker.Length) != DllVersion;
                    install.dllFlags = BitConverter.ToUInt32(dll, (int) marker[0] + DllMarker.Length + 4);
                }
            }
            foreach (Patch patch in Patch.All) install.Read(files, patch);
            return install;
        }

        private void Read(GameFiles files, Patch patch) {
            bool on = false, can = false;
            var bugs = patch as GameBugs;
            var file = patch as FilePatch;
            if (bugs != null) {
                foreach (Patch member in bugs.Members) Read(files, member);
                on = bugs.Members.All(m => applied[m]);
                can = bugs.Members.All(m => switchable[m]);
            }
            else if (file != null) {
                FileState state = file.State(files);
                on = state == FileState.On || state == FileState.Fixed;
                can = (Kind != PatchKind.None || !file.NeedsExe) && (state == FileState.On || state == FileState.Off);
            }
            else if (Kind == PatchKind.Exe) {
                Site[] sites = patch.Find(files.Exe);
                on = sites != null && sites.All(s => s.IsPatched);
                can = sites != null;
            }
            else if (Kind == PatchKind.Dll) {
                // A packed exe is patched at run time by the DLL, by flag.
                on = !ForeignDll && (dllFlags & patch.Flag) != 0;
                can = !ForeignDll && patch.Flag != 0;
            }
            applied[patch] = on;
            switchable[patch] = can;
        }

        public bool CanApply(Patch patch) {
            bool can;
            return switchable.TryGetValue(patch, out can) && can;
        }

        public bool IsApplied(Patch patch) {
            bool on;
            return applied.TryGetValue(patch, out on) && on;
        }

        /// <summary>
        /// Brings the folder to the chosen patches: each switchable patch whose state differs is
        /// switched, and a packed game gets the DLL with the chosen flags (none: no DLL).
        /// </summary>
        public void Apply(List<Patch> chosen) {
            var files = new GameFiles(Folder, ExePath == null ? null : Path.GetFileName(ExePath));
            foreach (Patch patch in Patch.All) Switch(files, patch, chosen.Contains(patch));
            if (Kind != PatchKind.Dll || ForeignDll) return;
            uint flags = chosen.SelectMany(p => p is GameBugs ? ((GameBugs) p).Members : new[] { p })
                .Where(CanApply).Aggregate(0u, (all, p) => all | p.Flag);
            byte[] dll = null;
            if (flags != 0) {
                dll = File.ReadAllBytes(ShippedDll);
                int at = (int) Patch.FindAll(dll, Patch.Exact(DllMarker))[0] + DllMarker.Length;
                BitConverter.GetBytes(flags).CopyTo(dll, at + 4);
            }
            files.Write(ProxyDll, dll);
        }

        private void Switch(GameFiles files, Patch patch, bool on) {
            if (!CanApply(patch) || IsApplied(patch) == on) return;
            var bugs = patch as GameBugs;
            var file = patch as FilePatch;
            if (bugs != null) {
                foreach (Patch member in bugs.Members) Switch(files, member, on);
            }
            else if (file != null) {
                file.Switch(files, on);
            }
            else if (Kind == PatchKind.Exe) {
                byte[] exe = (byte[]) files.Exe.Clone();
                foreach (Site site in patch.Find(exe)) (on ? site.Patched : site.Original).CopyTo(exe, site.Offset);
                files.Exe = exe;
            }
        }

        /// <summary>Whether a game exe of this folder runs.</summary>
        internal static bool IsGameRunning(string folder) {
            foreach (string name in ExeNames) {
                foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name))) {
                    using (process) {
                        try {
                            if (string.Equals(Path.GetDirectoryName(process.MainModule.FileName), folder, StringComparison.OrdinalIgnoreCase)) return true;
                        }
                        catch (System.ComponentModel.Win32Exception) {
                            // Not readable, e.g. another user's: counted as running, to be safe.
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
