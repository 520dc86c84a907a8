using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using ObmeLia.Model;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Clubs of the string scheme: with AddressType.ALL every club record, otherwise the club of
    /// the working copy at the base.
    /// </summary>
    public class ClubController : EntityController<Club>
    {
        private const int NameLength = 19;
        private const int NonPlayableNameLength = 32;

        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

        public BindingList<Club> EntityList { get; } = new BindingList<Club>();

        /// <param name="withNonPlayable">With ALL, also the clubs outside the leagues.</param>
        public ClubController(ProcessMemory memory, bool isGog, PlayerEnums.AddressType type, bool withNonPlayable) : base(memory)
        {
            this.isGog = isGog;
            settings = Settings.ClubAddress;
            UpdateBaseAddress(type);
            // Without a main module nothing is read.
            if (memory.mProc.MainModule == null)
                return;
            if (type != PlayerEnums.AddressType.ALL)
            {
                EntityList.Add(GetEntity("0", type));
                return;
            }
            AddAll(Settings.AllClubInitialOffset, Settings.ClubOffset);
            if (withNonPlayable)
                AddAll(Settings.NonPlayableInitialOffset, Settings.NonPlayableOffset);
        }

        /// <summary>Every record of a table; records without a name are left out.</summary>
        private void AddAll(KeyValuePair<string, Tuple<ushort, PlayerEnums.AddressType>> table, string stride)
        {
            for (ushort index = 0; index < table.Value.Item1; index++)
            {
                Club club = GetEntity(Tools.SumHex(table.Key, (index * Convert.ToUInt32(stride, 16)).ToString("X")), table.Value.Item2);
                if (string.IsNullOrEmpty(club.ClubName))
                    continue;
                if (table.Value.Item2 == PlayerEnums.AddressType.NON_PLAYABLE)
                    club.Id = (byte)index;
                EntityList.Add(club);
            }
        }

        /// <summary>
        /// Name, id and country: in a record (ALL) at 0, 244 and 248; outside the leagues at 0 and
        /// 115 with the table position as id; in a working copy where ClubRecords.Segments puts
        /// the record's id and country.
        /// </summary>
        internal override Club GetEntity(string offset, PlayerEnums.AddressType type)
        {
            Club club = new Club { Offset = offset };
            bool nonPlayable = type == PlayerEnums.AddressType.NON_PLAYABLE;
            club.ClubName = ReadText(club, "0", nonPlayable ? NonPlayableNameLength : NameLength);
            club.Country = (PlayerEnums.Country)memory.ReadByte(GetAddress(memory, club, Hex(
                nonPlayable ? Settings.EuropeanClubCountryOffset
                : type == PlayerEnums.AddressType.ALL ? Settings.ClubRecordCountryOffset : Working(Settings.ClubRecordCountryOffset))));
            if (!nonPlayable)
                club.Id = memory.ReadByte(GetAddress(memory, club, Hex(
                    type == PlayerEnums.AddressType.ALL ? Settings.ClubRecordIdOffset : Working(Settings.ClubRecordIdOffset))));
            club.Initilisation = false;
            return club;
        }

        private string ReadText(Club club, string preset, int length)
        {
            return memory.ReadStringAtAddress(Convert.ToUInt32(GetAddress(memory, club, preset), 16), length, Latin1);
        }

        private static uint Working(uint recordOffset)
        {
            return ClubRecords.Segments.First(s => s.Record == recordOffset).Working;
        }

        private static string Hex(uint offset)
        {
            return offset.ToString("X");
        }
    }
}
