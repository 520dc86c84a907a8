using System;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Chooses the addressing of an attached build and verifies its layout against the game's
    /// memory, so that PersistentLayout and FixedAddresses only hand out offsets that hold.
    /// </summary>
    internal static class LayoutCalibration
    {
        /// <summary>
        /// The known original build keeps its fixed layout. Otherwise the build's addressings are
        /// tried in order and the first whose anchors hold is taken; when none holds, the first
        /// stays as an unverified guess with FailedCalibrationSignature set, so its offsets stay
        /// off. Only the known original build has the original's anchors, so on any other build
        /// FixedAddresses looks its code sites up instead of assuming them.
        /// </summary>
        internal static PersistentLayout Calibrate(ProcessMemory memory, out bool isGog)
        {
            bool[] candidates = memory.Build.CandidateAddressings;
            isGog = candidates[0];
            if (memory.Build == GameBuild.Original)
                return PersistentLayout.Original;
            PersistentLayout first = null;
            foreach (bool candidate in candidates)
            {
                uint shift = candidate ? Settings.GogOffset : 0;
                uint table = Settings.PlayerRecordTableOffset + shift, names = Settings.NamePoolPointerOffset + shift,
                    year = Settings.AgeReferenceYearOffset + shift, trainers = Settings.ActiveTrainerCountOffset + shift;
                string failure = Check(memory, table, names, year, trainers);
                if (failure == null)
                {
                    isGog = candidate;
                    Logger.Info("Layout von " + memory.Build.Name + (candidate ? " (GOG-Adressen)" : " (Original-Adressen)") + " bestätigt.");
                    return new PersistentLayout(table, names, year, trainers, true);
                }
                Logger.Warn("Layout von " + memory.Build.Name + " nicht bestätigt: " + failure);
                if (first == null)
                {
                    first = new PersistentLayout(table, names, year, trainers, false);
                    first.FailedCalibrationSignature = failure;
                }
            }
            return first;
        }

        /// <summary>
        /// Null when the anchors hold: 1-4 active trainers, a positive age reference year, a
        /// readable first player record, and a name pool whose end lies within
        /// Settings.NamePoolCapacity of its start with 1 to NamePoolTableCapacity names.
        /// Otherwise the values read, as the failed signature.
        /// </summary>
        private static string Check(ProcessMemory memory, uint table, uint names, uint year, uint trainers)
        {
            uint module = memory.ModuleBase;
            byte[] count = memory.ReadBytesAtAddress(module + trainers, 2);
            byte[] reference = memory.ReadBytesAtAddress(module + year, 2);
            byte[] pool = memory.ReadBytesAtAddress(module + names, 12);
            byte[] record = memory.ReadBytesAtAddress(module + table, (int)Settings.PlayerRecordStride);
            if (count == null || reference == null || pool == null || record == null)
                return "Anker nicht lesbar";
            short trainerCount = BitConverter.ToInt16(count, 0), referenceYear = BitConverter.ToInt16(reference, 0);
            uint start = BitConverter.ToUInt32(pool, 0), end = BitConverter.ToUInt32(pool, 4);
            int nameCount = BitConverter.ToInt32(pool, 8);
            bool holds = trainerCount >= 1 && trainerCount <= Model.Coach.MaxTrainers && referenceYear > 0
                && end >= start && end - start <= Settings.NamePoolCapacity
                && nameCount >= 1 && nameCount <= Settings.NamePoolTableCapacity
                && memory.ReadBytesAtAddress(start, 1) != null;
            return holds ? null : string.Format("Trainer {0}, Jahr {1}, Namen 0x{2:X}-0x{3:X} ({4})",
                trainerCount, referenceYear, start, end, nameCount);
        }
    }
}
