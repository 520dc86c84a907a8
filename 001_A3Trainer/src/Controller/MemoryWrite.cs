namespace A3_Trainer.Controller {
    /// <summary>Ein Schreibvorgang: Bytes an eine absolute Adresse im Spiel.</summary>
    internal struct MemoryWrite {
        internal readonly uint Address;
        internal readonly byte[] Data;
        internal MemoryWrite(uint address, byte[] data) { Address = address; Data = data; }
    }
}
