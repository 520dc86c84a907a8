using System.Diagnostics;
using ObmeLia.Controller;

namespace AnstossTrainer.Shared
{
    /// <summary>ObmeLia's part of the memory access: the identified build and its layout.</summary>
    public partial class ProcessMemory
    {
        /// <summary>Null while the build is not identified.</summary>
        internal GameBuild Build { get; set; }

        /// <summary>Never null; set anew on each attach.</summary>
        internal PersistentLayout Layout { get; set; } = PersistentLayout.Original;

        /// <summary>
        /// Attaches, identifies the build and calibrates its layout. An image without the game and
        /// a build that is known but not supported (Verlängerung) are told apart in the log and
        /// left detached (false).
        /// </summary>
        internal bool AttachGame(Process process, out bool isGog)
        {
            isGog = false;
            if (!Attach(process))
                return false;
            Build = GameBuildDetector.Identify(this);
            if (Build == null || !Build.IsSupported)
            {
                Logger.Warn(Build == null
                    ? process.ProcessName + " ist kein Anstoss 2 Gold - nicht verbunden."
                    : Build.Name + " wird nicht unterstützt - nicht verbunden.");
                Detach();
                Build = null;
                return false;
            }
            Layout = LayoutCalibration.Calibrate(this, out isGog);
            Logger.Info("Verbunden mit " + Build.Name + ": " + Layout);
            return true;
        }
    }
}
