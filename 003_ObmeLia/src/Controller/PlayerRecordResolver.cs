using System;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
   /// <summary>
   /// Turns a player id and field offset into an absolute address in the persistent player record
   /// table.
   /// </summary>
   public class PlayerRecordResolver
    {
        private readonly AnstossTrainer.Shared.ProcessMemory memory;
        private readonly uint? tableOffset;

        public PlayerRecordResolver(AnstossTrainer.Shared.ProcessMemory memory)
            : this(memory, memory.Layout) { }

        public PlayerRecordResolver(AnstossTrainer.Shared.ProcessMemory memory, PersistentLayout layout)
        {
            this.memory = memory;
            // Null when the layout isn't verified, which makes IsAvailable false.
            tableOffset = layout.PlayerRecordTableOffset;
        }
        /// <summary>
        /// False when the layout gives no verified offset for the player record table.
        /// </summary>
        public bool IsAvailable
        {
            get { return tableOffset.HasValue; }
        }

        /// <summary>absolute address of fieldOffset within player playerId's record.</summary>
        public uint GetFieldAddress(ushort playerId, uint fieldOffset)
        {
            // Throws rather than returning an address, so IsAvailable is checked before any field
            // access.
            if (!tableOffset.HasValue)
                throw new InvalidOperationException("The persistent player record table isn't available for the attached game build.");
            // Player 10's field lies at module base + table offset + 10 strides + the field
            // offset.
            return memory.ModuleBase + tableOffset.Value + (uint)playerId * Settings.PlayerRecordStride + fieldOffset;
        }
    }

    /// <summary>
    /// The byte offsets a persistent player change needs (table position,
    /// name-pool start, calendar and trainer counter) plus the flag whether the
    /// game build is verified. On the original copy they are fixed constants,
    /// on the GoG copy they are shifted guesses; an unverified layout hands
    /// out no offsets.
    /// </summary>
    public sealed class PersistentLayout
    {
        private readonly uint? playerRecordTableOffset;
        private readonly uint? namePoolPointerOffset;
        private readonly uint? ageReferenceYearOffset;
        private readonly uint? activeTrainerCountOffset;
        private readonly bool hasOriginalBuildAnchors;

        /// <summary>
        /// The only shown layout created as verified and with the original build's anchors.
        /// </summary>
        public static PersistentLayout Original { get; } = new PersistentLayout(
            Settings.PlayerRecordTableOffset,
            Settings.NamePoolPointerOffset,
            Settings.AgeReferenceYearOffset,
            Settings.ActiveTrainerCountOffset,
            true,
            true);

        public static PersistentLayout CreateGogGuess()
        {
            // Every offset is shifted by GogOffset and the layout is unverified, so all offset
            // getters on it return null.
            return new PersistentLayout(
                Settings.PlayerRecordTableOffset + Settings.GogOffset,
                Settings.NamePoolPointerOffset + Settings.GogOffset,
                Settings.AgeReferenceYearOffset + Settings.GogOffset,
                Settings.ActiveTrainerCountOffset + Settings.GogOffset,
                false);
        }

        public static PersistentLayout For(bool isGog)
        {
            return isGog ? CreateGogGuess() : Original;
        }

        /// <summary>The module offsets (GoG ones already shifted). Null: not found / not verified.</summary>
        public PersistentLayout(uint? playerRecordTableOffset, uint? namePoolPointerOffset,
            uint? ageReferenceYearOffset, uint? activeTrainerCountOffset, bool isVerified,
            bool hasOriginalBuildAnchors = false)
        {
            this.playerRecordTableOffset = playerRecordTableOffset;
            this.namePoolPointerOffset = namePoolPointerOffset;
            this.ageReferenceYearOffset = ageReferenceYearOffset;
            this.activeTrainerCountOffset = activeTrainerCountOffset;
            IsVerified = isVerified;
            this.hasOriginalBuildAnchors = hasOriginalBuildAnchors;
        }

        public bool IsVerified { get; }

        /// <summary>
        /// True when the layout is verified and was created with the original build's anchors.
        /// </summary>
        public bool HasOriginalBuildAnchors { get { return IsVerified && hasOriginalBuildAnchors; } }

        public uint? PlayerRecordTableOffset
        {
            // The getters hide unverified offsets; ToString prints the stored values regardless of
            // verification.
            get { return IsVerified ? playerRecordTableOffset : null; }
        }

        public uint? NamePoolPointerOffset
        {
            get { return IsVerified ? namePoolPointerOffset : null; }
        }

        public uint? AgeReferenceYearOffset
        {
            get { return IsVerified ? ageReferenceYearOffset : null; }
        }

        public uint? ActiveTrainerCountOffset
        {
            get { return IsVerified ? activeTrainerCountOffset : null; }
        }

        /// <summary>Diagnostic text for a failed calibration.</summary>
        internal string FailedCalibrationSignature { get; set; }

        public override string ToString()
        {
            return "PlayerRecordTable=" + Format(playerRecordTableOffset) + ", NamePoolPointer=" + Format(namePoolPointerOffset) + ", "
                + string.Format("AgeReferenceYear={0}, ActiveTrainerCount={1}, Verified={2}",
                    Format(ageReferenceYearOffset), Format(activeTrainerCountOffset), IsVerified);
        }

        private static string Format(uint? offset)
        {
            // Null offsets print as "unbekannt".
            return offset.HasValue ? "0x" + offset.Value.ToString("X") : "unbekannt";
        }
    }
}
