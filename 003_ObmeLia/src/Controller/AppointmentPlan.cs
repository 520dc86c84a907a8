using System;
using System.Collections.Generic;
using System.Linq;
using AnstossTrainer.Shared;
using Country = ObmeLia.Model.PlayerEnums.Country;

namespace ObmeLia.Controller
{
    // Reads the club's schedule for the coming six weeks and writes changes back. The layout is
    // documented in doku/vereinsplan.md.
    //
    // Changes are written to the club's plan data and to every working copy of the club. Where a
    // human manager takes part, the week overview in that coach's slot and record is written too.
    internal sealed class AppointmentPlan
    {
        /// <summary>
        /// Six weeks of seven days. Each plan holds one entry per day: 42 * 12 = 504 bytes for the
        /// trainer, 42 * 8 = 336 for the manager and 42 * 3 = 126 for the units.
        /// </summary>
        internal const int Days = 42;
        internal const int TrainerEntrySize = 12;
        internal const int ManagerEntrySize = 8;
        internal const int UnitsSize = 3;
        private const int WeekDays = 7;

        // Contract negotiations and extensions.
        private const int NegotiationStride = 72;
        private const int NegotiationCapacity = 200;
        private const int ExtensionCapacity = 30;

        // Youth and amateur talks.
        private const int TalkStride = 8;
        private const int TalkCapacity = 28;

        // Friendly matches and the friendly partners that belong to them.
        private const int TestMatchStride = 20;
        private const int TestMatchCount = 300;
        private const int PairStride = 10;
        private const int PairCapacity = 50;

        internal static readonly byte[] AddableKinds = { 3, 20, 18, 19, 25 };

        // The camp kinds and the training units of each of their seven days.
        internal static readonly string[] CampKindNames = { "Kondition", "Regeneration" };
        /// <summary>
        /// Each row holds 21 bytes, three units for each of the camp's seven days.
        /// </summary>
        internal static readonly byte[][] CampUnits =
        {
            new byte[] { 1,11,0,11,12,0,11,12,0,11,12,0,12,12,0,11,12,0,11,7,0 },
            new byte[] { 1,20,0,5,5,5,5,5,5,5,5,5,0,0,0,5,18,0,17,2,0 }
        };

        // The camp locations.
        internal static readonly string[] CampLocationNames =
        {
            "fällt aus", "Trainingscamp \"Novgorod\", Sibirien", "Sportschule Kaiserfranz",
            "Sporthotel \"Fabi\", Waldbüttelbrunn", "Höhentrainingslager in den Anden",
            "Hotel \"Lumberjack\", Alaska", "Hotel \"Hotzenblooz\", Bayerischer Wald",
            "Hotel \"Zum Hannes\", Dainbach (Baden)", "NORACSA Trainingscentrum Gütersloh",
            "Fitneßcamp Dr. chem. Do Ping, China", "Pension \"Druidenzirkel\", Stonehenge",
            "Hotel \"Deuxieme Ligue\", Marseille", "Vale do Garrao, Algarve", "Faro, Portugal",
            "Höhentrainingslager Davos", "Hotel \"Silver Train\", Maracaibo",
            "NORACSA Trainingscentrum Bahamas", "Hotel \"Vin Rouge\", Bordeaux",
            "Montego Bay, Jamaika", "Orlando, Florida", "Club \"Mondial\", Tahiti",
            "Reeperbahnplatz, St. Pauli", "Mondbasis Alpha"
        };

        internal static readonly Kind[] Kinds =
        {
            new Kind(1, "Trainingswoche", 5, true, false, Source.Plan),
            new Kind(2, "Training", 1, true, false, Source.Plan),
            new Kind(3, "Trainingslager", 7, true, false, Source.Plan),
            new Kind(4, "Krankenbesuch", 1, true, true, Source.Plan),
            new Kind(5, "Trainingsfrei", 1, true, false, Source.Plan),
            new Kind(10, "Vertragsverlängerung", 1, false, true, Source.Extension),
            new Kind(11, "Vertragsverhandlung", 1, false, true, Source.Negotiation),
            new Kind(12, "Vertragsverhandlung", 1, false, true, Source.Negotiation),
            new Kind(13, "Vertragsverhandlung (Jugend)", 1, false, true, Source.YouthTalk),
            new Kind(14, "Vertragsverhandlung (Amateur)", 1, false, true, Source.AmateurTalk),
            new Kind(15, "Vorvertragsverhandlung", 1, false, true, Source.Game),
            new Kind(16, "Termin mit Mitspieler", 1, true, true, Source.Game),
            new Kind(17, "Gespräch", 1, false, true, Source.Plan),
            new Kind(18, "Fanclubtreffen", 1, false, true, Source.Plan),
            new Kind(19, "Vereinsfest", 1, false, true, Source.Plan),
            new Kind(20, "Freundschaftsspiel", 1, true, false, Source.TestMatch),
            new Kind(21, "Spiel", 1, true, true, Source.Game),
            new Kind(22, "Turnier", 2, true, false, Source.Game),
            new Kind(23, "Hallenturnier", 2, true, true, Source.Game),
            new Kind(24, "Werbetermin", 1, true, false, Source.Plan),
            new Kind(25, "Tag der offenen Tür", 1, true, true, Source.Plan),
            new Kind(26, "Nachhilfeunterricht", 1, true, true, Source.Plan),
            new Kind(27, "Verbandsgericht", 1, false, true, Source.Game),
            new Kind(28, "Termin", 1, false, true, Source.Game)
        };

        internal enum Source { Plan, Negotiation, Extension, YouthTalk, AmateurTalk, TestMatch, Game }

        internal static Kind KindOf(byte code)
        {
            // An unknown code counts as a game appointment, so it can never be cancelled or moved.
            // It spans one day and shows in both plans.
            return Kinds.FirstOrDefault(k => k.Code == code) ?? new Kind(code, "Termin (Art " + code + ")", 1, true, true, Source.Game);
        }

        // An appointment kind, with whether it appears in the trainer's and the manager's plan.
        internal sealed class Kind
        {
            internal Kind(byte code, string name, int length, bool trainer, bool manager, Source source)
            {
                Code = code;
                Name = name;
                Length = length;
                Trainer = trainer;
                Manager = manager;
                Source = source;
            }

            public byte Code { get; }
            public string Name { get; }
            public int Length { get; }
            public bool Trainer { get; }
            public bool Manager { get; }
            public Source Source { get; }
        }

        // An appointment reconstructed from the two plans: the trainer's plan carries the whole
        // length of a multi-day appointment, the manager's plan marks every day and names players.
        internal sealed class Appointment
        {
            public Kind Kind { get; set; }
            public int Day { get; set; }
            public int Length { get; set; }
            public bool InTrainerPlan { get; set; }
            public bool InManagerPlan { get; set; }
            public bool BeganBefore { get; set; }

            // Kept so that changes can be written back without disturbing the remaining fields.
            public byte[] TrainerEntry { get; set; }
            public byte[] ManagerEntry { get; set; }

            public ushort PlayerId
            {
                get
                {
                    // The manager entry holds the player at bytes 2 to 3 for Krankenbesuch, kinds
                    // 10 to 15 and Gespräch. A Krankenbesuch that is only in the trainer plan
                    // keeps the player at byte 4. Every other case gives 0.
                    if (InManagerPlan && (Kind.Code == 4 || Kind.Code >= 10 && Kind.Code <= 15 || Kind.Code == 17))
                    {
                        return BitConverter.ToUInt16(ManagerEntry, 2);
                    }
                    return Kind.Code == 4 ? BitConverter.ToUInt16(TrainerEntry, 4) : (ushort)0;
                }
            }

            // The opposing club of a negotiation, a friendly match or a league game.
            public KeyValuePair<Country, ushort>? Club
            {
                get
                {
                    if (Kind.Code == 11 || Kind.Code == 12)
                    {
                        return new KeyValuePair<Country, ushort>((Country)ManagerEntry[4], BitConverter.ToUInt16(ManagerEntry, 6));
                    }
                    // A club id of 0 means no opponent is stored. ChangeTestMatch then accepts any
                    // opponent on that date.
                    if ((Kind.Code == 20 || Kind.Code == 21) && InTrainerPlan && BitConverter.ToUInt16(TrainerEntry, 6) != 0)
                    {
                        return new KeyValuePair<Country, ushort>((Country)TrainerEntry[4], BitConverter.ToUInt16(TrainerEntry, 6));
                    }
                    return null;
                }
            }

            // The camp kind and location of a training camp entry.
            public int CampKind { get { return BitConverter.ToInt16(TrainerEntry, 4); } }
            public int CampLocation { get { return BitConverter.ToInt16(TrainerEntry, 10); } }
        }

        private readonly ProcessMemory memory;
        private readonly FixedAddresses fixedAddresses;
        private readonly List<uint> workingCopies;
        private readonly uint dataBlock;
        private readonly uint negotiations;
        private readonly uint extensions;
        private readonly byte[] managers;
        private readonly byte[] trainer;
        private readonly byte[] manager;
        private readonly byte[] units;
        private byte[] writtenTrainer;
        private byte[] writtenManager;

        private AppointmentPlan(ProcessMemory memory, FixedAddresses fixedAddresses, Country country, ushort clubId, List<uint> workingCopies,
            uint dataBlock, uint negotiations, uint extensions, short referenceDay, short today, byte[] managers, byte[] trainer, byte[] manager, byte[] units)
        {
            this.memory = memory;
            this.fixedAddresses = fixedAddresses;
            Country = country;
            ClubId = clubId;
            this.workingCopies = workingCopies;
            this.dataBlock = dataBlock;
            this.negotiations = negotiations;
            this.extensions = extensions;
            ReferenceDay = referenceDay;
            Today = today;
            this.managers = managers;
            this.trainer = trainer;
            this.manager = manager;
            this.units = units;
            // These copies are the baseline Write compares against, so the first write touches
            // only the days changed since reading.
            writtenTrainer = (byte[])trainer.Clone();
            writtenManager = (byte[])manager.Clone();
        }

        public Country Country { get; }
        public ushort ClubId { get; }
        public short ReferenceDay { get; }
        public short Today { get; }
        /// <summary>
        /// This is the index of today in the 42-day window. With a reference day of 100 and today
        /// 103 it is 3, and days 0 to 3 take no new or moved appointments.
        /// </summary>
        public int TodayIndex { get { return Today - ReferenceDay; } }

        internal static AppointmentPlan Read(ProcessMemory memory, FixedAddresses fixedAddresses, Country country, ushort clubId)
        {
            if (fixedAddresses == null)
            {
                return null;
            }
            return Read(memory, fixedAddresses, country, clubId,
                fixedAddresses.Runtime(memory, Settings.NegotiationListOffset),
                fixedAddresses.Runtime(memory, Settings.ExtensionListOffset));
        }

        internal static AppointmentPlan Read(ProcessMemory memory, FixedAddresses fixedAddresses, Country country, ushort clubId,
            uint negotiations, uint extensions)
        {
            // The data slot of the club; the plan lives in that slot's plan data.
            uint? slotRecord = ClubRecords.RecordAddress(memory, fixedAddresses, country, clubId);
            byte[] slot = slotRecord.HasValue ? memory.ReadBytesAtAddress(slotRecord.Value + Settings.ClubRecordDataSlotOffset, 1) : null;
            // The counter holds today at bytes 0 to 1 and the reference day at bytes 2 to 3.
            byte[] counter = memory.ReadBytesAtAddress(fixedAddresses.Runtime(memory, Settings.GlobalCounterOffset), 4);
            // The data slot must be 1 to 4. Slot 3 gives the plan data at the base plus 2 *
            // ClubDataStride.
            if (slot == null || slot[0] == 0 || slot[0] > 4 || counter == null)
            {
                return null;
            }
            uint dataBlock = fixedAddresses.Runtime(memory, Settings.ClubPlanDataOffset) + (slot[0] - 1u) * Settings.ClubDataStride;
            List<uint> copies = ClubRecords.WorkingCopies(memory, fixedAddresses, country, clubId);
            // A working copy, where there is one, is read in place of the plan data. Both hold the
            // trainer, the manager and the units.
            uint copy = copies.Count > 0 ? copies[0] : 0;
            byte[] trainer = copy != 0 ? memory.ReadBytesAtAddress(copy + Settings.ClubTrainerPlanOffset, Days * TrainerEntrySize) : memory.ReadBytesAtAddress(dataBlock + Settings.ClubPlanDataTrainerOffset, Days * TrainerEntrySize);
            byte[] manager = copy != 0 ? memory.ReadBytesAtAddress(copy + Settings.ClubManagerPlanOffset, Days * ManagerEntrySize) : memory.ReadBytesAtAddress(dataBlock + Settings.ClubPlanDataManagerOffset, Days * ManagerEntrySize);
            byte[] units = copy != 0 ? memory.ReadBytesAtAddress(copy + Settings.ClubTrainingUnitsOffset, Days * UnitsSize) : memory.ReadBytesAtAddress(dataBlock + Settings.ClubPlanDataUnitsOffset, Days * UnitsSize);
            // The human managers of the club, whose coach records get the week overview.
            byte[] human = copy != 0 ? memory.ReadBytesAtAddress(copy + Settings.ClubHumanOffset, 2) : null;
            if (trainer == null || manager == null || units == null)
            {
                return null;
            }
            return new AppointmentPlan(memory, fixedAddresses, country, clubId, copies, dataBlock,
                negotiations, extensions, BitConverter.ToInt16(counter, 2), BitConverter.ToInt16(counter, 0),
                human ?? new byte[2], trainer, manager, units);
        }

        // Reads the current plan afresh from memory.
        internal AppointmentPlan Reload()
        {
            return Read(memory, fixedAddresses, Country, ClubId, negotiations, extensions);
        }

        private byte TrainerType(int day) { return trainer[day * TrainerEntrySize + 1]; }
        private byte ManagerType(int day) { return manager[day * ManagerEntrySize + 1]; }
        private short TrainerSequence(int day) { return BitConverter.ToInt16(trainer, day * TrainerEntrySize + 2); }

        private byte[] TrainerEntry(int day)
        {
            // A copy is returned, so editing an appointment's entry never changes the plan itself.
            return trainer.Skip(day * TrainerEntrySize).Take(TrainerEntrySize).ToArray();
        }

        private byte[] ManagerEntry(int day)
        {
            return manager.Skip(day * ManagerEntrySize).Take(ManagerEntrySize).ToArray();
        }

        internal List<Appointment> Appointments()
        {
            List<Appointment> appointments = new List<Appointment>();
            Appointment current = null;
            for (int day = 0; day < Days; day++)
            {
                byte trainerType = TrainerType(day);
                short sequence = TrainerSequence(day);
                Kind kind = trainerType != 0 ? KindOf(trainerType) : null;
                // A multi-day appointment continues only while the kind stays the same, the day
                // directly follows the last one and the stored sequence lies between 2 and the
                // kind's length. A camp whose seven days carry sequences 1 to 7 from day 7 becomes
                // one appointment of length 7. A day with sequence 1 always starts a new
                // appointment, so two back-to-back training weeks stay apart.
                if (kind != null && kind.Length > 1 && current != null && current.Kind.Code == trainerType && current.Day + current.Length == day && sequence > 1 && sequence <= kind.Length)
                {
                    current.Length++;
                }
                else if (kind != null)
                {
                    current = new Appointment
                    {
                        Kind = kind, Day = day, Length = 1,
                        InTrainerPlan = true,
                        BeganBefore = kind.Length > 1 && day == 0 && sequence > 1,
                        TrainerEntry = TrainerEntry(day), ManagerEntry = new byte[ManagerEntrySize]
                    };
                    appointments.Add(current);
                }
                else
                {
                    current = null;
                }
                byte managerType = ManagerType(day);
                if (managerType != 0)
                {
                    // A manager entry belongs to the trainer appointment of the same kind that
                    // covers that day. Only the entry on the first day is kept. A manager entry
                    // with no trainer counterpart always becomes its own one-day appointment.
                    Appointment matching = appointments.FirstOrDefault(a => a.InTrainerPlan && a.Kind.Code == managerType && a.Day <= day && day < a.Day + a.Length);
                    if (matching != null)
                    {
                        if (matching.Day == day)
                        {
                            matching.ManagerEntry = ManagerEntry(day);
                        }
                        matching.InManagerPlan = true;
                    }
                    else
                    {
                        appointments.Add(new Appointment
                        {
                            Kind = KindOf(managerType), Day = day, Length = 1,
                            InManagerPlan = true, TrainerEntry = new byte[TrainerEntrySize], ManagerEntry = ManagerEntry(day)
                        });
                    }
                }
            }
            return appointments;
        }

        internal bool CanCancel(Appointment appointment)
        {
            // An appointment can be cancelled while its last day is today or later. An appointment
            // at day 3 with length 2 and a TodayIndex of 4 still passes, since 3 + 2 - 1 = 4.
            return appointment.Kind.Source != Source.Game && appointment.Day + appointment.Length - 1 >= TodayIndex;
        }

        internal bool CanMove(Appointment appointment)
        {
            // Moving also needs the start to lie after today and inside the window. An appointment
            // that is under way or began before day 0 stays put.
            return CanCancel(appointment) && !appointment.BeganBefore && appointment.Day > TodayIndex;
        }

        // Whether the whole appointment fits into absent days from the given start; an appointment
        // being moved may overlap its own entries.
        internal bool Fits(Kind kind, int day, Appointment except = null)
        {
            // A start must lie after today, and the last day must stay within the 42 days. A
            // seven-day camp can start at day 35 at the latest.
            if (day <= TodayIndex || day + kind.Length > Days)
            {
                return false;
            }
            // A training camp starts at the beginning of a week.
            if (kind.Code == 3 && day % WeekDays != 0)
            {
                return false;
            }
            for (int d = day; d < day + kind.Length; d++)
            {
                // Days taken by the appointment being moved count as free.
                bool exceptHere = except != null && except.Day <= d && d < except.Day + except.Length;
                if (!exceptHere && (TrainerType(d) != 0 || ManagerType(d) != 0))
                {
                    return false;
                }
            }
            return true;
        }

        internal bool Cancel(Appointment appointment)
        {
            // ChangeList returns false for kinds from the game itself, so those are never
            // cancelled, even apart from CanCancel.
            if (!CanCancel(appointment) || !ChangeList(appointment, null))
            {
                return false;
            }
            Clear(appointment);
            Write();
            Logger.Debug("AppointmentPlan: " + appointment.Kind.Name + " on day " + (ReferenceDay + appointment.Day) + " cancelled.");
            return true;
        }

        internal bool Move(Appointment appointment, int day)
        {
            // The game's own list is changed before the plan. If no matching list entry is found,
            // the plan stays as it was.
            if (!CanMove(appointment) || !Fits(appointment.Kind, day, appointment) || !ChangeList(appointment, day))
            {
                return false;
            }
            // The entries are copied out before Clear zeroes the old days, because Fits lets the
            // new range overlap the old one. Whole entries are copied, so a moved camp keeps its
            // sequences 1 to 7.
            byte[][] trainerEntries = Enumerable.Range(appointment.Day, appointment.Length).Select(TrainerEntry).ToArray();
            byte[][] managerEntries = Enumerable.Range(appointment.Day, appointment.Length).Select(ManagerEntry).ToArray();
            byte[][] unitEntries = Enumerable.Range(appointment.Day, appointment.Length).Select(d => this.units.Skip(d * UnitsSize).Take(UnitsSize).ToArray()).ToArray();
            // Training weeks and camps carry their training units along.
            bool withUnits = appointment.Kind.Code == 1 || appointment.Kind.Code == 3;
            Clear(appointment);
            for (int i = 0; i < appointment.Length; i++)
            {
                if (appointment.InTrainerPlan)
                {
                    trainerEntries[i].CopyTo(trainer, (day + i) * TrainerEntrySize);
                }
                if (appointment.InManagerPlan)
                {
                    managerEntries[i].CopyTo(manager, (day + i) * ManagerEntrySize);
                }
                if (withUnits)
                {
                    unitEntries[i].CopyTo(this.units, (day + i) * UnitsSize);
                }
            }
            Write();
            Logger.Debug("AppointmentPlan: " + appointment.Kind.Name + " moved from day " + (ReferenceDay + appointment.Day) + " to " + (ReferenceDay + day) + ".");
            return true;
        }

        internal bool AddCamp(int day, int campKind, int location)
        {
            Kind camp = KindOf(3);
            // Location 0 is not accepted: only locations 1 to 22 can be chosen. The camp kind must
            // be 0 or 1, the indexes of CampUnits.
            if (campKind < 0 || campKind >= CampUnits.Length || location < 1 || location >= CampLocationNames.Length || !Fits(camp, day))
            {
                return false;
            }
            for (int i = 0; i < camp.Length; i++)
            {
                byte[] entry = new byte[TrainerEntrySize];
                entry[1] = camp.Code;
                // The sequences 1 to 7 let Appointments join the seven days into one camp.
                BitConverter.GetBytes((short)(i + 1)).CopyTo(entry, 2);
                BitConverter.GetBytes((short)campKind).CopyTo(entry, 4);
                BitConverter.GetBytes((short)location).CopyTo(entry, 10);
                entry.CopyTo(trainer, (day + i) * TrainerEntrySize);
                // Day i takes units i*3 to i*3+2 of the camp kind. Day 2 of a Kondition camp gets
                // 11, 12, 0.
                Array.Copy(CampUnits[campKind], i * UnitsSize, units, (day + i) * UnitsSize, UnitsSize);
            }
            Write();
            Logger.Debug("AppointmentPlan: camp " + campKind + " at " + location + " from day " + (ReferenceDay + day) + " added.");
            return true;
        }

        internal bool AddSimple(byte code, int day)
        {
            Kind kind = KindOf(code);
            // Of the addable kinds only 18, 19 and 25 pass here. 3 is excluded by name, and 20
            // comes from the test match list rather than the plan. Camps and friendly matches have
            // their own methods.
            if (!AddableKinds.Contains(code) || kind.Source != Source.Plan || code == 3 || !Fits(kind, day))
            {
                return false;
            }
            if (kind.Trainer)
            {
                // A new trainer entry starts at sequence 1 so that Appointments reads it as a
                // start. Kinds 18 and 19 are manager-only and get no trainer entry; 25 gets both.
                new byte[] { 0, code, 1, 0, 0, 0, 0, 0, 0, 0, 0, 0 }.CopyTo(trainer, day * TrainerEntrySize);
            }
            if (kind.Manager)
            {
                new byte[] { 0, code, 0, 0, 0, 0, 0, 0 }.CopyTo(manager, day * ManagerEntrySize);
            }
            Write();
            Logger.Debug("AppointmentPlan: " + kind.Name + " on day " + (ReferenceDay + day) + " added.");
            return true;
        }

        // Plans a friendly match against another club: the entry in the test match table, the
        // friendly partners and the trainer's diary entry. The date is stored as a day number.
        internal bool AddTestMatch(int day, Country opponentCountry, ushort opponentId, bool away, byte fee)
        {
            // Kind 20 is the Freundschaftsspiel.
            Kind kind = KindOf(20);
            if (!Fits(kind, day) || opponentCountry == Country && opponentId == ClubId)
            {
                return false;
            }
            uint listAddress = fixedAddresses.Runtime(memory, Settings.TestMatchTableOffset);
            byte[] data = memory.ReadBytesAtAddress(listAddress, TestMatchCount * TestMatchStride);
            if (data == null)
            {
                return false;
            }
            short date = (short)(ReferenceDay + day);
            int slot = -1;
            // The scan runs through the whole table even after a free slot is found. That way any
            // entry on the same date that already names the opponent, home or away, blocks the
            // match. A free entry has a zero at byte 1, and the first free one is taken.
            for (int i = 0; i < TestMatchCount; i++)
            {
                int at = i * TestMatchStride;
                if (data[at + 1] == 0)
                {
                    if (slot < 0)
                    {
                        slot = i;
                    }
                    continue;
                }
                if (BitConverter.ToInt16(data, at + 2) == date && (IsClub(data, at + 4, opponentCountry, opponentId) || IsClub(data, at + 8, opponentCountry, opponentId)))
                {
                    return false;
                }
            }
            if (slot < 0)
            {
                return false;
            }
            byte[] entry = new byte[TestMatchStride];
            // Byte 0 of the slot is kept as it was.
            entry[0] = data[slot * TestMatchStride];
            entry[1] = 1;
            BitConverter.GetBytes(date).CopyTo(entry, 2);
            entry[4] = (byte)Country;
            BitConverter.GetBytes(ClubId).CopyTo(entry, 6);
            entry[8] = (byte)opponentCountry;
            BitConverter.GetBytes(opponentId).CopyTo(entry, 10);
            entry[18] = (byte)(away ? 1 : 0);
            entry[19] = fee;
            memory.WriteBytesAtAddress(listAddress + (uint)(slot * TestMatchStride), entry);

            uint pairAddress = fixedAddresses.Runtime(memory, Settings.FriendlyPairListOffset);
            byte[] pairHeader = memory.ReadBytesAtAddress(pairAddress, 2);
            // An unreadable header counts as a full list, so the pair is skipped while the test
            // match entry stays written.
            int pairCount = pairHeader != null ? BitConverter.ToInt16(pairHeader, 0) : PairCapacity;
            if (pairCount >= 0 && pairCount < PairCapacity)
            {
                byte[] pair = new byte[PairStride];
                BitConverter.GetBytes(date).CopyTo(pair, 0);
                BitConverter.GetBytes((short)(byte)Country).CopyTo(pair, 2);
                BitConverter.GetBytes(ClubId).CopyTo(pair, 4);
                BitConverter.GetBytes((short)(byte)opponentCountry).CopyTo(pair, 6);
                BitConverter.GetBytes(opponentId).CopyTo(pair, 8);
                // The pair goes behind the current entries, and the count is raised only after the
                // pair is written. With 12 pairs the new one lands at offset 2 + 12 * 10 = 122.
                memory.WriteBytesAtAddress(pairAddress + 2 + (uint)(pairCount * PairStride), pair);
                memory.WriteBytesAtAddress(pairAddress, BitConverter.GetBytes((short)(pairCount + 1)));
            }

            // The test match gets only a trainer entry: sequence 1, opponent country at 4,
            // opponent id at 6, away flag at 8 and fee at 11. Club reads the opponent back from
            // these bytes.
            byte[] entryPlan = new byte[TrainerEntrySize];
            entryPlan[1] = kind.Code;
            entryPlan[2] = 1;
            entryPlan[4] = (byte)opponentCountry;
            BitConverter.GetBytes(opponentId).CopyTo(entryPlan, 6);
            entryPlan[8] = (byte)(away ? 1 : 0);
            entryPlan[11] = fee;
            entryPlan.CopyTo(trainer, day * TrainerEntrySize);
            Write();
            Logger.Debug("AppointmentPlan: test match against " + opponentCountry + "/" + opponentId + " on day " + date + " (#62 entry " + slot + ").");
            return true;
        }

        private static bool IsClub(byte[] data, int at, Country country, ushort id)
        {
            return data[at] == (byte)country && BitConverter.ToUInt16(data, at + 2) == id;
        }

        private void Clear(Appointment appointment)
        {
            for (int day = appointment.Day; day < appointment.Day + appointment.Length; day++)
            {
                if (appointment.InTrainerPlan)
                {
                    // Only the kind and sequence bytes are cleared; the other fields keep their
                    // old bytes. Appointments, Fits and Overview look at the kind byte first, so
                    // such leftovers are ignored.
                    trainer[day * TrainerEntrySize + 1] = 0; // kind
                    trainer[day * TrainerEntrySize + 2] = 0; // sequence
                    trainer[day * TrainerEntrySize + 3] = 0; // sequence
                }
                if (appointment.InManagerPlan)
                {
                    // Only the kind byte is cleared here, which is what every reader of the
                    // manager plan tests.
                    manager[day * ManagerEntrySize + 1] = 0; // kind
                }
            }
        }

        // Keeps the game's own list of that kind in step: with a day the entry is moved along,
        // without one it is removed.
        private bool ChangeList(Appointment appointment, int? day)
        {
            // The game's lists store absolute day numbers, so the index is offset by the reference
            // day.
            short date = (short)(ReferenceDay + appointment.Day);
            short? to = day.HasValue ? (short?)(ReferenceDay + day.Value) : null;
            ushort player = appointment.PlayerId;
            switch (appointment.Kind.Source)
            {
                case Source.Plan:
                    return true;
                case Source.Negotiation:
                    // Negotiations have a 4-byte head with the count in its first two bytes,
                    // 72-byte entries, the date at 2 and the player at 6. Extensions have a 2-byte
                    // head, 4-byte entries, the date at 0 and the player at 2.
                    return ChangeEntry(negotiations, 4, NegotiationStride, NegotiationCapacity, 2, to, e => BitConverter.ToInt16(e, 2) == date && BitConverter.ToUInt16(e, 6) == player);
                case Source.Extension:
                    return ChangeEntry(extensions, 2, 4, ExtensionCapacity, 0, to, e => BitConverter.ToInt16(e, 0) == date && BitConverter.ToUInt16(e, 2) == player);
                case Source.YouthTalk:
                case Source.AmateurTalk:
                    uint list = fixedAddresses.Runtime(memory, appointment.Kind.Source == Source.YouthTalk ? Settings.YouthTalkListOffset : Settings.AmateurTalkListOffset);
                    // Talks have the player at 0 and the date at 6.
                    return ChangeEntry(list, 2, TalkStride, TalkCapacity, 6, to, e => BitConverter.ToInt16(e, 6) == date && BitConverter.ToUInt16(e, 0) == player);
                case Source.TestMatch:
                    return ChangeTestMatch(appointment, date, to);
                // Kinds from the game itself have no list to follow, and refusing here keeps them
                // from being changed.
                default:
                    return false;
            }
        }

        private bool ChangeEntry(uint list, int head, int stride, int capacity, int dayAt, short? newDate, Func<byte[], bool> test)
        {
            byte[] header = memory.ReadBytesAtAddress(list, 2);
            short count = header != null ? BitConverter.ToInt16(header, 0) : (short)0;
            // A count of zero or one beyond capacity is not used, so an unreadable or out-of-range
            // header never drives a read.
            if (count <= 0 || count > capacity)
            {
                return false;
            }
            byte[] data = memory.ReadBytesAtAddress(list + (uint)head, count * stride);
            if (data == null)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                // Only the first matching entry is changed.
                byte[] entry = data.Skip(i * stride).Take(stride).ToArray();
                if (!test(entry))
                {
                    continue;
                }
                uint address = list + (uint)(head + i * stride);
                if (newDate.HasValue)
                {
                    memory.WriteBytesAtAddress(address + (uint)dayAt, BitConverter.GetBytes(newDate.Value));
                    return true;
                }
                // Removal shifts the later entries down one place.
                byte[] rest = data.Skip((i + 1) * stride).ToArray();
                if (rest.Length > 0)
                {
                    memory.WriteBytesAtAddress(address, rest);
                }
                memory.WriteBytesAtAddress(list, BitConverter.GetBytes((short)(count - 1)));
                return true;
            }
            return false;
        }

        private bool ChangeTestMatch(Appointment appointment, short date, short? newDate)
        {
            KeyValuePair<Country, ushort>? opponent = appointment.Club;
            uint listAddress = fixedAddresses.Runtime(memory, Settings.TestMatchTableOffset);
            byte[] data = memory.ReadBytesAtAddress(listAddress, TestMatchCount * TestMatchStride);
            if (data == null)
            {
                return false;
            }
            for (int i = 0; i < TestMatchCount; i++)
            {
                int at = i * TestMatchStride;
                // Byte 1 is 1 for an active test match. The table stores absolute dates, so
                // entries are matched by date and by this club on either side.
                if (data[at + 1] != 1 || BitConverter.ToInt16(data, at + 2) != date)
                {
                    continue;
                }
                bool home = IsClub(data, at + 4, Country, ClubId);
                bool guest = IsClub(data, at + 8, Country, ClubId);
                if (!home && !guest)
                {
                    continue;
                }
                // Without a known opponent, the first match of this club on that date is taken.
                if (opponent.HasValue && !IsClub(data, home ? at + 8 : at + 4, opponent.Value.Key, opponent.Value.Value))
                {
                    continue;
                }
                uint address = listAddress + (uint)at;
                if (!newDate.HasValue)
                {
                    // Cancelling only marks the entry free, the marker AddTestMatch looks for. The
                    // friendly-partner list is left as it is.
                    memory.WriteBytesAtAddress(address + 1, new byte[] { 0 });
                    return true;
                }
                memory.WriteBytesAtAddress(address + 2, BitConverter.GetBytes(newDate.Value));
                // The table entry passed here still holds the old date, because it was read before
                // the write.
                MovePair(date, newDate.Value, data, at);
                return true;
            }
            return false;
        }

        // The friendly-partner list keeps one entry per test match as well; its date moves along.
        private void MovePair(short date, short newDate, byte[] matches, int at)
        {
            uint listAddress = fixedAddresses.Runtime(memory, Settings.FriendlyPairListOffset);
            byte[] header = memory.ReadBytesAtAddress(listAddress, 2);
            short count = header != null ? BitConverter.ToInt16(header, 0) : (short)0;
            if (count <= 0 || count > PairCapacity)
            {
                return;
            }
            byte[] data = memory.ReadBytesAtAddress(listAddress + 2, count * PairStride);
            if (data == null)
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                int entry = i * PairStride;
                // A pair matches on the old date and on both clubs in the table's order, home
                // first and guest second.
                if (BitConverter.ToInt16(data, entry) != date || data[entry + 2] != matches[at + 4]
                    || BitConverter.ToUInt16(data, entry + 4) != BitConverter.ToUInt16(matches, at + 6)
                    || data[entry + 6] != matches[at + 8] || BitConverter.ToUInt16(data, entry + 8) != BitConverter.ToUInt16(matches, at + 10))
                {
                    continue;
                }
                memory.WriteBytesAtAddress(listAddress + 2 + (uint)entry, BitConverter.GetBytes(newDate));
                return;
            }
        }

        /// <summary>
        /// The same plan goes to every working copy and to the plan data, so whichever the game
        /// reads holds the change.
        /// </summary>
        private void Write()
        {
            foreach (uint copy in workingCopies)
            {
                memory.WriteBytesAtAddress(copy + Settings.ClubTrainerPlanOffset, trainer);
                memory.WriteBytesAtAddress(copy + Settings.ClubManagerPlanOffset, manager);
                memory.WriteBytesAtAddress(copy + Settings.ClubTrainingUnitsOffset, units);
            }
            memory.WriteBytesAtAddress(dataBlock + Settings.ClubPlanDataTrainerOffset, trainer);
            memory.WriteBytesAtAddress(dataBlock + Settings.ClubPlanDataManagerOffset, manager);
            memory.WriteBytesAtAddress(dataBlock + Settings.ClubPlanDataUnitsOffset, units);
            // The coach's slot and record hold the overview of the first week; only the days that
            // changed since the last write are rewritten.
            foreach (byte office in managers.Where(m => m != 0 && m <= Model.Coach.MaxTrainers).Distinct())
            {
                uint slot = fixedAddresses.Runtime(memory, Settings.CoachSlotTableOffset) + office * Settings.CoachSlotStride + Settings.CoachSlotWeekOffset;
                uint record = fixedAddresses.Runtime(memory, Settings.CoachRecordTableOffset) + office * Settings.CoachRecordStride + Settings.CoachRecordWeekOffset;
                // Only the first seven days appear in the coach's week overview.
                for (int day = 0; day < WeekDays; day++)
                {
                    // Days are compared with the state of the last write, or with the state as
                    // read if nothing has been written yet.
                    if (!Changed(day))
                    {
                        continue;
                    }
                    byte[] entry = Overview(day);
                    memory.WriteBytesAtAddress(slot + (uint)(day * TrainerEntrySize), entry);
                    memory.WriteBytesAtAddress(record + (uint)(day * TrainerEntrySize), entry);
                }
            }
            // The snapshot is taken after all writes, so the next call rewrites only the days this
            // call did not.
            writtenTrainer = (byte[])trainer.Clone();
            writtenManager = (byte[])manager.Clone();
        }

        private bool Changed(int day)
        {
            return !trainer.Skip(day * TrainerEntrySize).Take(TrainerEntrySize).SequenceEqual(writtenTrainer.Skip(day * TrainerEntrySize).Take(TrainerEntrySize))
                || !manager.Skip(day * ManagerEntrySize).Take(ManagerEntrySize).SequenceEqual(writtenManager.Skip(day * ManagerEntrySize).Take(ManagerEntrySize));
        }

        // The week overview of one day, for the coach's own plan record: the manager's entry takes
        // precedence over the trainer's.
        internal byte[] Overview(int day)
        {
            byte[] entry = new byte[TrainerEntrySize];
            byte managerType = ManagerType(day);
            byte trainerType = TrainerType(day);
            int managerAt = day * ManagerEntrySize;
            int trainerAt = day * TrainerEntrySize;
            // The manager entry takes precedence. Its overview has no sequence bytes; only the
            // trainer branch copies bytes 2 to 3.
            if (managerType != 0)
            {
                entry[1] = managerType;
                switch (managerType)
                {
                    case 4:
                    case 10:
                    case 13:
                    case 14:
                    case 15:
                    case 17: // the player at 4
                        Array.Copy(manager, managerAt + 2, entry, 4, 2);
                        break;
                    case 11:
                    case 12: // Vertragsverhandlung: player, country and club at 4..8
                        Array.Copy(manager, managerAt + 2, entry, 4, 6);
                        break;
                    case 16: // Termin mit Mitspieler: the player at 4
                        Array.Copy(manager, managerAt + 2, entry, 4, 4);
                        break;
                    case 21: // Spiel: country and club at 4
                        // For a game, the opponent comes from the trainer entry even when the
                        // manager entry is the one shown.
                        Array.Copy(trainer, trainerAt + 4, entry, 4, 6);
                        break;
                    default:
                        if (managerType == 27)
                        {
                            Array.Copy(manager, managerAt + 2, entry, 4, 2);
                        }
                        break;
                }
            }
            else if (trainerType != 0)
            {
                entry[1] = trainerType;
                Array.Copy(trainer, trainerAt + 2, entry, 2, 2);
                switch (trainerType)
                {
                    case 3: // Trainingslager: the camp kind and the location
                    case 20: // Freundschaftsspiel: the club against which it is played
                        Array.Copy(trainer, trainerAt + 4, entry, 4, 8);
                        break;
                    case 4: // Krankenbesuch: the player
                        Array.Copy(trainer, trainerAt + 4, entry, 4, 2);
                        break;
                    case 16: // Termin mit Mitspieler
                    case 22: // Turnier
                    case 23: // Hallenturnier
                        Array.Copy(trainer, trainerAt + 4, entry, 4, 4);
                        break;
                    case 21: // Spiel
                        Array.Copy(trainer, trainerAt + 4, entry, 4, 6);
                        break;
                }
            }
            return entry;
        }
    }
}
