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
    }
}
