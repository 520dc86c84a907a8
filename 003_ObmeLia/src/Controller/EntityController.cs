using System;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Base of the controllers of the older string scheme: an entity's fields are hex presets
    /// (AddressPresets) added to the entity's Offset and to the base read from the settings
    /// address.
    /// </summary>
    public abstract class EntityController<T> where T : Entity
    {
        protected readonly ProcessMemory memory;
        protected bool isGog;
        /// <summary>A Settings.*Address pair: [0] for the original addressing, [1] for GOG.</summary>
        protected string[] settings;

        private string baseAddress = "0";

        protected EntityController(ProcessMemory memory)
        {
            this.memory = memory;
        }

        internal PlayerEnums.AddressType Type { get; private set; }

        /// <summary>
        /// The settings address is a module offset holding a pointer to the own club's working
        /// copy; that pointer is the base. Unreadable, the base stays 0.
        /// </summary>
        internal void UpdateBaseAddress(PlayerEnums.AddressType type)
        {
            Type = type;
            byte[] pointer = memory.ReadBytesAtAddress(memory.ModuleBase + Convert.ToUInt32(settings[isGog ? 1 : 0], 16), 4);
            baseAddress = pointer == null ? "0" : BitConverter.ToUInt32(pointer, 0).ToString("X");
        }

        internal abstract T GetEntity(string offset, PlayerEnums.AddressType type);

        /// <summary>The absolute address of an entity's field as hex text: base + Offset + preset.</summary>
        protected string GetAddress(ProcessMemory memory, Entity entity, string preset)
        {
            return Tools.SumHex(baseAddress, entity.Offset, preset);
        }
    }
}
