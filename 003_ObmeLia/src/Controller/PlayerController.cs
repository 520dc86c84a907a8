using System;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Players from their records in the player table; the offset names the player id in hex. The
    /// club a player plays for comes from the squad he is read for, not from his record.
    /// </summary>
    public class PlayerController : EntityController<Player>
    {
        public PlayerController(ProcessMemory memory) : base(memory)
        {
        }

        internal override Player GetEntity(string offset, PlayerEnums.AddressType type)
        {
            ushort id = Convert.ToUInt16(offset, 16);
            Player player = new Player { Offset = offset, NameRecordId = id };
            PlayerRecordResolver records = new PlayerRecordResolver(memory);
            if (!records.IsAvailable)
                return player;
            byte[] level = memory.ReadBytesAtAddress(records.GetFieldAddress(id, Settings.PlayerRecordLevelOffset), 2);
            if (level != null)
            {
                player.Level = level[0];
                // The position follows the level (record +11).
                player.Position = (PlayerEnums.Position)level[Settings.PlayerRecordPositionOffset - Settings.PlayerRecordLevelOffset];
            }
            return player;
        }
    }
}
