using AnstossTrainer.Shared;

namespace A3_Trainer.Controller {
    /// <summary>
    /// Der Speicher des laufenden Spiels über ProcessMemory: absolute Adressen, null für nicht
    /// lesbaren Speicher.
    /// </summary>
    sealed class LiveGameMemory : IGameMemory, IGameCode {
        readonly ProcessMemory memory;
        internal LiveGameMemory(ProcessMemory memory) { this.memory = memory; }

        public byte[] Read(uint address, int length) { return memory.ReadBytesAtAddress(address, length); }
        public void Write(uint address, byte[] data) { memory.WriteBytesAtAddress(address, data); }
        public uint? AllocateExecutable(int size) { return memory.AllocateExecutable(size); }
        public bool WriteCode(uint address, byte[] data) { return memory.WriteCode(address, data); }
    }
}
