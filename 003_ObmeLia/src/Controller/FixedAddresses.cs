/*
 * Resolves the module offsets of a set of code hooks and data tables in a running game process.
 * When the original build's anchors are present, it takes them unchanged from Settings; on a
 * shifted build, it rediscovers them. For shifted builds, RuntimeShiftFor first derives one offset
 * shift for runtime data from the layout's anchors. Discover then reads bounded windows of module
 * memory around each original offset and accepts a position only where its byte pattern occurs
 * exactly once. Each hook group is found independently, so one failed group leaves only that
 * property null. Results are cached per PersistentLayout, and callers turn stored offsets into
 * absolute addresses through Runtime or Static.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using AnstossTrainer.Shared;

namespace ObmeLia.Controller
{
    /// <summary>
    /// Adressen der Code-Hooks, die feste Platz-, Funktions- und Datenadressen verwenden.
    /// 
    /// Auf der Original-Build gelten die bekannten Offsets unverändert. Auf einer verschobenen
    /// Build werden die Stellen nicht versioniert nachgeschlagen, sondern aus eindeutig
    /// wiedergefundenen Code-Anker-Bytes im Umfeld der Original-Offsets abgeleitet.
    /// 
    /// Stimmen die erwarteten Anker nicht überein, bleibt der betreffende Adresssatz leer.
    /// </summary>
    internal sealed class FixedAddresses
    {
        /// <summary>
        /// Caches one discovery result per layout object for as long as that object is alive. The
        /// Holder wrapper lets a null result from Discover be cached as well, so a failed search is
        /// not repeated for the same layout. A call that yields no runtime shift returns before
        /// this table is touched and is never cached.
        /// </summary>
        private static readonly ConditionalWeakTable<PersistentLayout, Holder> Discovered =
            new ConditionalWeakTable<PersistentLayout, Holder>();

        /// <summary>
        /// Versatz der Laufzeitdaten gegenüber dem Original-Layout.
        /// </summary>
        public uint RuntimeShift { get; }

        /// <summary>
        /// Versatz der statischen Tabellen gegenüber Original, ermittelt über die Ligatabellen.
        /// </summary>
        public uint StaticShift { get; }

        /// <summary>
        /// Module offsets of the job offer hooks. On a shifted build this is null if any of its
        /// anchors was not found exactly once; the same null convention holds for every code group
        /// and table below.
        /// </summary>
        public JobOfferCode JobOffer { get; }

        public TransferCode Transfer { get; }

        public NationalCoachCode NationalCoach { get; }

        /// <summary>
        /// Module offset of a table. On a shifted build it is read out of a getter's code, and it
        /// is set or null together with GoalkeeperCoachTable.
        /// </summary>
        public uint? CoachPoolTable { get; }

        public uint? GoalkeeperCoachTable { get; }

        public InterviewCode Interview { get; }

        public GoalLimitCode GoalLimit { get; }

        public MatchInitCode MatchInit { get; }

        public SpeechListCode SpeechList { get; }

        public AppointmentLockCode AppointmentLock { get; }

        /// <summary>
        /// Only the two shifts, the job offer set and the transfer set are required parameters.
        /// Every later group defaults to null, which leaves that hook without addresses.
        /// </summary>
        internal FixedAddresses(uint runtimeShift, uint staticShift, JobOfferCode jobOffer,
            TransferCode transfer, NationalCoachCode nationalCoach = null,
            uint? coachPoolTable = null, uint? goalkeeperCoachTable = null,
            InterviewCode interview = null, GoalLimitCode goalLimit = null,
            MatchInitCode matchInit = null, SpeechListCode speechList = null,
            AppointmentLockCode appointmentLock = null)
        {
            RuntimeShift = runtimeShift;
            StaticShift = staticShift;
            JobOffer = jobOffer;
            Transfer = transfer;
            NationalCoach = nationalCoach;
            CoachPoolTable = coachPoolTable;
            GoalkeeperCoachTable = goalkeeperCoachTable;
            Interview = interview;
            GoalLimit = goalLimit;
            MatchInit = matchInit;
            SpeechList = speechList;
            AppointmentLock = appointmentLock;
        }

        /// <summary>
        /// The reference set for the unshifted build: both shifts are zero and every offset comes
        /// straight from Settings. Each club limit site is stored as the offset just past its
        /// pattern, the same convention DiscoverAppointmentLock uses, so both paths yield values of
        /// the same kind.
        /// </summary>
        public static FixedAddresses Original { get; } = new FixedAddresses(0, 0,
            new JobOfferCode(Settings.JobOfferPresentCallSiteOffset, Settings.JobOfferPresentFunctionOffset,
                Settings.JobOfferAddFunctionOffset),
            new TransferCode
            {
                MarketCallSites = Settings.TransferMarketCallSiteOffsets,
                MarketFunction = Settings.TransferMarketFunctionOffset,
                DeadlineCallSite = Settings.TransferDeadlineCallSiteOffset,
                DeadlineFunction = Settings.TransferDeadlineFunctionOffset,
                FetchPlayer = Settings.TransferFetchPlayerOffset,
                ReleasePlayer = Settings.TransferReleasePlayerOffset,
                FetchClub = Settings.TransferFetchClubOffset,
                ReleaseClub = Settings.TransferReleaseClubOffset,
                BuildContract = Settings.TransferBuildContractOffset,
                Move = Settings.TransferMoveOffset,
                Loan = Settings.TransferLoanOffset
            },
            new NationalCoachCode
            {
                CallSite = Settings.OfferGenerateCallSiteOffset,
                Continue = Settings.OfferGenerateFunctionOffset,
                Take = Settings.NationalTakeFunctionOffset,
                Leave = Settings.NationalLeaveFunctionOffset,
                Candidates = Settings.NationalCandidatesFunctionOffset
            },
            Settings.CoachPoolTableOffset,
            Settings.GoalkeeperCoachTableOffset,
            new InterviewCode
            {
                ApplyCallSite = Settings.InterviewApplyCallSiteOffset,
                ApplyFunction = Settings.InterviewApplyFunctionOffset,
                MoraleCallSite = Settings.InterviewMoraleCallSiteOffset,
                MoraleFunction = Settings.InterviewMoraleFunctionOffset
            },
            new GoalLimitCode
            {
                LimitSite = Settings.GoalLimitSiteOffset,
                HomeBrakeSite = Settings.GoalHomeBrakeSiteOffset,
                AwayBrakeSite = Settings.GoalAwayBrakeSiteOffset
            },
            new MatchInitCode
            {
                Function = Settings.MatchInitFunctionOffset,
                CallSites = Settings.MatchInitCallSiteOffsets
            },
            new SpeechListCode
            {
                CallSite = Settings.SpeechListCallSiteOffset,
                Function = Settings.SpeechListFunctionOffset,
                CheckFunction = Settings.SpeechCheckFunctionOffset,
                ReleaseSite = Settings.SpeechCheckReleaseSiteOffset,
                ReleaseFunction = Settings.SpeechCheckReleaseFunctionOffset
            },
            new AppointmentLockCode
            {
                WeeklyFunction = Settings.WeeklyLimitFunctionOffset,
                ClubLimitSites = new[]
                {
                    Settings.ClubLimitSiteOffset + (uint)Settings.ClubLimitPattern.Length,
                    Settings.ClubLimitSite2Offset + (uint)Settings.ClubLimitPattern2.Length
                }
            });

        /// <summary>
        /// Rechnet eine FormationData-Offset des Original-Layouts in die Adresse der
        /// aktuellen Build um.
        /// </summary>
        public uint Runtime(ProcessMemory memory, uint offset)
        {
            // Converts a runtime data offset from the original layout into an absolute address.
            // The sum is unsigned and wraps, which also covers a build that moved data to lower
            // offsets: original offset 0x1000 with a shift of 0xFFFFFF00 gives ModuleBase +
            // 0x0F00.
            return memory.ModuleBase + offset + RuntimeShift;
        }

        /// <summary>
        /// Same as Runtime, but applies StaticShift, which Discover measures separately for static
        /// tables and which can differ from the runtime shift.
        /// </summary>
        public uint Static(ProcessMemory memory, uint offset)
        {
            return memory.ModuleBase + offset + StaticShift;
        }

        /// <summary>
        /// Versatz der Laufzeitdaten gegenüber Original, aus dem Offset der Spielerdatensätze
        /// abgeleitet. null, wenn die Build nicht verifiziert ist oder die übrigen Anker
        /// nicht denselben Versatz zeigen.
        /// </summary>
        public static uint? RuntimeShiftFor(ProcessMemory memory, PersistentLayout layout)
        {
            // The original build needs no comparison, so its shift is zero even if the checks
            // below would fail.
            if (layout.HasOriginalBuildAnchors)
            {
                return 0;
            }

            // Without a verified layout, a supported build and a known player record table there
            // is no reference point, so the shift stays unknown.
            if (!layout.IsVerified || memory.Build == null || !memory.Build.IsSupported ||
                layout.PlayerRecordTableOffset == null)
            {
                return null;
            }

            // The player record table alone defines the shift, and unsigned subtraction wraps for
            // a table that moved down. Example: the table at 0x5000 against an original 0x4000
            // gives a shift of 0x1000.
            uint shift = layout.PlayerRecordTableOffset.Value - Settings.PlayerRecordTableOffset;

            // The other anchors only confirm the shift. In the example above, the name pool
            // pointer must sit exactly 0x1000 past its original offset, or the whole shift is
            // rejected.
            bool sameShift = SameShift(layout.NamePoolPointerOffset,
                                       Settings.NamePoolPointerOffset, shift) &&
                             SameShift(layout.AgeReferenceYearOffset,
                                       Settings.AgeReferenceYearOffset, shift) &&
                             SameShift(layout.ActiveTrainerCountOffset,
                                       Settings.ActiveTrainerCountOffset, shift);

            return sameShift ? (uint?)shift : null;
        }

        /// <summary>
        /// An anchor the layout does not know counts as agreeing, so only anchors that were
        /// actually found can veto the shift.
        /// </summary>
        private static bool SameShift(uint? anchor, uint original, uint shift)
        {
            return !anchor.HasValue || anchor.Value - original == shift;
        }

        /// <summary>
        /// Returns the address set for the process, or null when no consistent runtime shift exists
        /// or discovery failed. The first call for a given layout runs Discover with that call's
        /// memory object, and later calls for the same layout reuse the cached result.
        /// </summary>
        public static FixedAddresses For(ProcessMemory memory)
        {
            PersistentLayout layout = memory.Layout;
            if (layout.HasOriginalBuildAnchors)
            {
                return Original;
            }

            uint? shift = RuntimeShiftFor(memory, layout);
            if (shift == null)
            {
                return null;
            }

            // The shift is recomputed on every call, but it only reaches Discover when the layout
            // has no cached entry yet.
            return Discovered.GetValue(layout, _ => new Holder { Value = Discover(memory, shift.Value) }).Value;
        }

        /// <summary>
        /// Builds the set for a shifted build in a fixed order: the static shift first, then each
        /// hook group. If the static tables do not check out, nothing is returned. After that, a
        /// missing group only leaves its own property null. National coach discovery must follow
        /// job offer discovery because it locates its call relative to the job offer call site.
        /// </summary>
        private static FixedAddresses Discover(ProcessMemory memory, uint runtimeShift)
        {
            // Feste Tabellen: Ligatabelle der ersten Liga und ihre Aufrufstelle. Das Verhältnis
            // beider Adressen bestimmt den Versatz - keine Annahme aus dem Dateinamen.
            uint? liga = FindUnique(memory, Settings.LeagueBaseTableOffset, Settings.LeagueBasePattern);
            // A table pattern that is missing, or that appears more than once in its window, gives
            // no static shift, so no set is built at all.
            if (liga == null)
            {
                Logger.Warn("FixedAddresses: Ligatabellen in " + memory.Build?.Name +
                            " nicht eindeutig gefunden - Trainer-Funktionen mit festen Adressen bleiben aus.");
                return null;
            }

            // The static shift is the distance between where the table was found and where it sat
            // originally, taken modulo 2^32 like the runtime shift.
            uint shift = liga.Value - Settings.LeagueBaseTableOffset;

            // A second table, read at its original offset plus the same shift, must hold its
            // expected bytes. This confirms the static shift at an independent location instead of
            // relying on a single match.
            byte[] ranges = memory.ReadBytesAtAddress(memory.ModuleBase + Settings.LeagueRangeTableOffset + shift,
                Settings.LeagueRangePattern.Length);
            if (ranges == null || !Matches(ranges, 0, Settings.LeagueRangePattern))
            {
                Logger.Warn($"FixedAddresses: Ligabereiche in {memory.Build?.Name} passen nicht zur Verschiebung 0x{shift:X} - Trainer-Funktionen mit festen Adressen bleiben aus.");
                return null;
            }

            // Feste Code-Hooks: jeweils ihre Anker-Bytes eindeutig suchen. Wird ein Hook nicht
            // an den erwarteten Stellen gefunden, ergibt sich kein Adresssatz - der betreffende
            // Hook bleibt dann ausgeschaltet.
            JobOfferCode jobOffer = DiscoverJobOffer(memory);
            // Transfer discovery needs the runtime shift because its patterns embed absolute data
            // addresses.
            TransferCode transfer = DiscoverTransfer(memory, runtimeShift);

            // Logger.Warn also carries the success summary, so every discovery outcome appears at
            // the same log level. Null groups are reported in the text rather than stopping
            // discovery.
            Logger.Warn(
                $"FixedAddresses: {memory.Build?.Name}: Laufzeitdaten +0x{runtimeShift:X}, statische Tabellen +0x{shift:X}, " +
                (jobOffer != null
                    ? $"Jobangebot: Aufruf 0x{jobOffer.PresentCallSite:X}, Anzeige 0x{jobOffer.PresentFunction:X}, Eintragen 0x{jobOffer.AddFunction:X}, "
                    : "Jobangebot-Code nicht eindeutig gefunden, ") +
                (transfer != null
                    ? $"Wechsel: Markt 0x{transfer.MarketFunction:X} (Aufrufe {string.Join(", ", transfer.MarketCallSites.Select(s => $"0x{s:X}").ToArray())}), Frist 0x{transfer.DeadlineFunction:X} (Aufruf 0x{transfer.DeadlineCallSite:X}), Wechsel 0x{transfer.Move:X}, Leihe 0x{transfer.Loan:X}."
                    : "Wechsel-Code nicht eindeutig gefunden."));

            // Depends on the job offer result: with no job offer set, the national coach set is
            // null too.
            NationalCoachCode national = DiscoverNationalCoach(memory, runtimeShift, jobOffer);
            Logger.Warn(national != null
                ? $"FixedAddresses: Nationaltrainer: Aufruf 0x{national.CallSite:X}, Übernehmen 0x{national.Take:X}, Rücktritt 0x{national.Leave:X}, Kandidaten 0x{national.Candidates:X}."
                : "FixedAddresses: Nationaltrainer-Code nicht eindeutig gefunden.");

            uint? coachPool;
            uint? goalkeeperCoaches;
            // Both table offsets come back through out parameters and stay null unless both
            // getters were found.
            DiscoverStaffTables(memory, out coachPool, out goalkeeperCoaches);
            Logger.Warn(coachPool != null
                ? $"FixedAddresses: Trainerpool 0x{coachPool:X}, Torwarttrainer 0x{goalkeeperCoaches:X}."
                : "FixedAddresses: Co-/Torwarttrainer-Tabellen nicht eindeutig gefunden.");

            // Needs the runtime shift because the interview call sites are recognised by an
            // embedded absolute context address.
            InterviewCode interview = DiscoverInterview(memory, runtimeShift);
            Logger.Warn(interview != null
                ? $"FixedAddresses: Interview: Aufruf 0x{interview.ApplyCallSite:X}, Wirkung 0x{interview.ApplyFunction:X}, Moral 0x{interview.MoraleFunction:X} (Aufruf 0x{interview.MoraleCallSite:X})."
                : "FixedAddresses: Interview-Code nicht eindeutig gefunden.");

            GoalLimitCode goalLimit = DiscoverGoalLimit(memory);
            Logger.Warn(goalLimit != null
                ? $"FixedAddresses: Torgrenzen: Grenze 0x{goalLimit.LimitSite:X}, Bremse Heim 0x{goalLimit.HomeBrakeSite:X}, Gast 0x{goalLimit.AwayBrakeSite:X}."
                : "FixedAddresses: Torgrenzen-Code nicht eindeutig gefunden.");

            MatchInitCode matchInit = DiscoverMatchInit(memory);
            Logger.Warn(matchInit != null
                ? $"FixedAddresses: Spielvorbereitung 0x{matchInit.Function:X} (Aufrufe {string.Join(", ", matchInit.CallSites.Select(s => $"0x{s:X}").ToArray())})."
                : "FixedAddresses: Spielvorbereitung nicht eindeutig gefunden.");

            SpeechListCode speechList = DiscoverSpeechList(memory);
            Logger.Warn(speechList != null
                ? $"FixedAddresses: Ansprachen-Liste: Aufruf 0x{speechList.CallSite:X}, Liste 0x{speechList.Function:X}, Prüfung 0x{speechList.CheckFunction:X}, Freigabe 0x{speechList.ReleaseSite:X} -> 0x{speechList.ReleaseFunction:X}."
                : "FixedAddresses: Ansprachen-Liste nicht eindeutig gefunden.");

            AppointmentLockCode appointmentLock = DiscoverAppointmentLock(memory);
            Logger.Warn(appointmentLock != null
                ? $"FixedAddresses: Terminsperren: Woche 0x{appointmentLock.WeeklyFunction:X}, je Verein {string.Join(", ", appointmentLock.ClubLimitSites.Select(s => $"0x{s:X}").ToArray())}."
                : "FixedAddresses: Terminsperren nicht eindeutig gefunden.");

            // The assembled set can mix found and null groups; a null group means that hook has no
            // addresses on this build.
            return new FixedAddresses(runtimeShift, shift, jobOffer, transfer,
                nationalCoach: national,
                coachPoolTable: coachPool, goalkeeperCoachTable: goalkeeperCoaches, interview: interview,
                goalLimit: goalLimit, matchInit: matchInit, speechList: speechList,
                appointmentLock: appointmentLock);
        }

        /// <summary>
        /// Locates the weekly function and the two club limit sites. The weekly pattern starts
        /// WeeklyLimitEntry.Length bytes into the function, so the search is centred there and the
        /// entry length is subtracted again from the match.
        /// </summary>
        private static AppointmentLockCode DiscoverAppointmentLock(ProcessMemory memory)
        {
            uint? function = FindUnique(memory, Settings.WeeklyLimitFunctionOffset + (uint)Settings.WeeklyLimitEntry.Length,
                Settings.WeeklyLimitPattern);
            uint? first = FindUnique(memory, Settings.ClubLimitSiteOffset, Settings.ClubLimitPattern);
            uint? second = FindUnique(memory, Settings.ClubLimitSite2Offset, Settings.ClubLimitPattern2);
            if (function == null || first == null || second == null)
            {
                return null;
            }

            // Club limit sites point just past their patterns. Example: a pattern of length 6
            // found at offset 0x2000 gives the site 0x2006.
            return new AppointmentLockCode
            {
                WeeklyFunction = function.Value - (uint)Settings.WeeklyLimitEntry.Length,
                ClubLimitSites = new[]
                {
                    first.Value + (uint)Settings.ClubLimitPattern.Length,
                    second.Value + (uint)Settings.ClubLimitPattern2.Length
                }
            };
        }

        /// <summary>
        /// Finds three calls by the bytes around them. The list call and the release call are
        /// followed to their targets. The check function is taken as the start of its lead pattern,
        /// which lies directly before the call that FindCallBetween returns.
        /// </summary>
        private static SpeechListCode DiscoverSpeechList(ProcessMemory memory)
        {
            uint? site = FindCallBetween(memory, Settings.SpeechListCallSiteOffset,
                Settings.SpeechListCallLeadPattern, Settings.SpeechListCallTrailPattern);
            uint? check = FindCallBetween(memory, Settings.SpeechCheckFunctionOffset,
                Settings.SpeechCheckPattern, Settings.SpeechCheckPatternTrail);
            uint? release = FindCallBetween(memory, Settings.SpeechCheckReleaseSiteOffset,
                Settings.SpeechCheckReleaseLeadPattern, Settings.SpeechCheckReleaseTrailPattern);
            if (site == null || check == null || release == null)
            {
                return null;
            }

            // CallTarget returns absolute addresses, so the values below subtract ModuleBase to
            // store module offsets like every other field.
            uint? function = CallTarget(memory, site.Value);
            uint? releaseAddress = CallTarget(memory, release.Value);
            if (function == null || releaseAddress == null)
            {
                return null;
            }

            // If the SpeechEffectsDisplay helper returns an address, it replaces the raw call
            // target; otherwise the call target itself is stored.
            return new SpeechListCode
            {
                CallSite = site.Value,
                Function = (SpeechEffectsDisplay.ListFunctionOf(memory, function.Value) ?? function.Value) - memory.ModuleBase,
                CheckFunction = check.Value - (uint)Settings.SpeechCheckPattern.Length,
                ReleaseSite = release.Value,
                ReleaseFunction = (SpeechEffectsDisplay.ReleaseFunctionOf(memory, releaseAddress.Value) ?? releaseAddress.Value) - memory.ModuleBase
            };
        }

        /// <summary>
        /// Returns the module offset of the single relative call opcode 0xE8 that has lead directly
        /// before it and trail directly after its five-byte instruction, wherever the call points.
        /// Zero matches and several matches both give null.
        /// </summary>
        private static uint? FindCallBetween(ProcessMemory memory, uint originalOffset,
                                             byte[] lead, byte[] trail)
        {
            uint start;
            byte[] window = ReadWindow(memory, originalOffset, out start);
            if (window == null)
            {
                return null;
            }

            uint? site = null;
            // Starting at lead.Length keeps the lead inside the window, and the bound leaves room
            // for the five call bytes plus the trail.
            for (int at = lead.Length; at + 5 + trail.Length <= window.Length; at++)
            {
                if (window[at] != 0xE8 || !Matches(window, at - lead.Length, lead) ||
                    !Matches(window, at + 5, trail))
                {
                    continue;
                }

                // A second match makes the site ambiguous, so the search stops without a result.
                if (site != null)
                {
                    return null;
                }

                site = start + (uint)at;
            }

            return site;
        }

        /// <summary>
        /// Decodes the signed rel32 displacement of a call at a module offset; the displacement is
        /// relative to the end of the five-byte instruction. Example: site 0x1000 with displacement
        /// -0x100 gives ModuleBase + 0xF05. The result is an absolute address, or null if the bytes
        /// are unreadable or the opcode is not 0xE8.
        /// </summary>
        private static uint? CallTarget(ProcessMemory memory, uint site)
        {
            byte[] code = memory.ReadBytesAtAddress(memory.ModuleBase + site, 5);
            if (code == null || code[0] != 0xE8)
            {
                return null;
            }

            // Widening to long keeps a negative displacement signed until the final truncation
            // back to uint.
            return (uint)((long)(memory.ModuleBase + site + 5) + BitConverter.ToInt32(code, 1));
        }

        /// <summary>
        /// The call sites are searched only in the window around the first original call site, so
        /// every site must lie in that window. A call that already points at a stub carrying
        /// OverconfidenceRule.Signature 32 bytes before its target also counts.
        /// </summary>
        private static MatchInitCode DiscoverMatchInit(ProcessMemory memory)
        {
            uint? function = FindUnique(memory, Settings.MatchInitFunctionOffset, Settings.MatchInitPattern);
            if (function == null)
            {
                return null;
            }

            uint[] offsets = Settings.MatchInitCallSiteOffsets;
            List<uint> sites = FindCalls(memory, offsets[0], function.Value, new byte[0],
                Settings.MatchInitCallTrailPattern, 32, OverconfidenceRule.Signature);
            // The count must match the original exactly. A null list from an unreadable window
            // also fails this test, because null never equals a count.
            if (sites?.Count != offsets.Length)
            {
                return null;
            }

            return new MatchInitCode { Function = function.Value, CallSites = sites.ToArray() };
        }

        /// <summary>
        /// Each of the three sites is the start of its unique pattern, unlike the club limit sites,
        /// which are stored past their pattern.
        /// </summary>
        private static GoalLimitCode DiscoverGoalLimit(ProcessMemory memory)
        {
            uint? limit = FindUnique(memory, Settings.GoalLimitSiteOffset, Settings.GoalLimitPattern);
            uint? home = FindUnique(memory, Settings.GoalHomeBrakeSiteOffset, Settings.GoalHomeBrakePattern);
            uint? away = FindUnique(memory, Settings.GoalAwayBrakeSiteOffset, Settings.GoalAwayBrakePattern);
            if (limit == null || home == null || away == null)
            {
                return null;
            }

            return new GoalLimitCode { LimitSite = limit.Value, HomeBrakeSite = home.Value, AwayBrakeSite = away.Value };
        }

        /// <summary>
        /// Both functions are found by their own patterns, and then exactly one call to each must
        /// be found near its original call site.
        /// </summary>
        private static InterviewCode DiscoverInterview(ProcessMemory memory, uint runtimeShift)
        {
            uint? apply = FindUnique(memory, Settings.InterviewApplyFunctionOffset, Settings.InterviewApplyPattern);
            uint? morale = FindUnique(memory, Settings.InterviewMoraleFunctionOffset, Settings.InterviewMoralePattern);
            if (apply == null || morale == null)
            {
                return null;
            }

            // Absolute address of the context data on this build. It must include the runtime
            // shift, or the lead and trail bytes below will not occur.
            uint context = memory.ModuleBase + Settings.InterviewContextOffset + runtimeShift;
            // The lead is the x86 push-immediate opcode 0x68 followed by the context address. The
            // trail is opcode 0xA1, a load from the context address plus 0x10. BitConverter writes
            // in host byte order, which matches the x86 encoding on little-endian hosts.
            byte[] leadIn = Concat(new byte[] { 0x68 }, BitConverter.GetBytes(context));
            byte[] trail = Concat(new byte[] { 0xA1 }, BitConverter.GetBytes(context + 0x10));
            // Calls already redirected to a stub still count, with the signature 32 bytes before
            // the target here and 192 bytes before it for the morale call.
            List<uint> applySites = FindCalls(memory, Settings.InterviewApplyCallSiteOffset, apply.Value,
                leadIn, trail, 32, InterviewEffectsFix.Signature);
            List<uint> moraleSites = FindCalls(memory, Settings.InterviewMoraleCallSiteOffset, morale.Value,
                Settings.InterviewMoraleCallLeadPattern, Settings.InterviewMoraleCallTrailPattern,
                192, InterviewEffectsFix.Signature);
            // A null list, or any count other than one, gives no interview set.
            if (applySites?.Count != 1 || moraleSites?.Count != 1)
            {
                return null;
            }

            return new InterviewCode
            {
                ApplyCallSite = applySites[0],
                ApplyFunction = apply.Value,
                MoraleCallSite = moraleSites[0],
                MoraleFunction = morale.Value
            };
        }

        /// <summary>
        /// Reads two table offsets from getter code near the coach pool getter. Both outputs are
        /// set to null first, so every early return leaves them null together.
        /// </summary>
        private static void DiscoverStaffTables(ProcessMemory memory, out uint? coachPool,
                                                out uint? goalkeeperCoaches)
        {
            coachPool = null;
            goalkeeperCoaches = null;

            // Die beiden Getter tragen die Tabellenadressen als Absolutwerte direkt hinter
            // ihrem Muster; ihr Abstand muss dem des Originals entsprechen.
            byte[] getter = Settings.StaffGetterPattern;
            uint windowStart;
            byte[] window = ReadWindow(memory, Settings.CoachPoolGetterOffset, out windowStart);
            if (window == null)
            {
                return;
            }

            List<int> found = new List<int>();
            // Each match must leave four bytes after the pattern for the embedded absolute
            // address.
            for (int at = 0; at + getter.Length + 4 <= window.Length; at++)
            {
                if (Matches(window, at, getter))
                {
                    found.Add(at);
                }
            }

            // Exactly two getters are required, and their distance must equal the distance between
            // the original getter offsets. A third match or a moved getter rejects both tables.
            if (found.Count != 2 ||
                found[1] - found[0] != Settings.GoalkeeperCoachGetterOffset - Settings.CoachPoolGetterOffset)
            {
                return;
            }

            // The embedded values are absolute addresses, so subtracting ModuleBase turns them
            // into module offsets.
            coachPool = BitConverter.ToUInt32(window, found[0] + getter.Length) - memory.ModuleBase;
            goalkeeperCoaches = BitConverter.ToUInt32(window, found[1] + getter.Length) - memory.ModuleBase;
        }

        /// <summary>
        /// Finds three functions by pattern and derives the call site and its continuation from the
        /// job offer call site.
        /// </summary>
        private static NationalCoachCode DiscoverNationalCoach(ProcessMemory memory, uint runtimeShift,
                                                              JobOfferCode jobOffer)
        {
            if (jobOffer == null)
            {
                return null;
            }

            // The leave pattern ends with the absolute address of the national coach table, so it
            // matches only if the runtime shift is right.
            byte[] table = BitConverter.GetBytes(memory.ModuleBase + Settings.NationalCoachTableOffset + runtimeShift);
            uint? take = FindUnique(memory, Settings.NationalTakeFunctionOffset, Settings.NationalTakePattern);
            uint? leave = FindUnique(memory, Settings.NationalLeaveFunctionOffset,
                Concat(Settings.NationalLeavePatternHead, table));
            uint? candidates = FindUnique(memory, Settings.NationalCandidatesFunctionOffset, Settings.NationalCandidatesPattern);
            if (take == null || leave == null || candidates == null)
            {
                return null;
            }

            // Der Aufruf liegt direkt vor dem Aufruf der Jobangebot-Anzeige.
            uint callSite = jobOffer.PresentCallSite - 5;
            byte[] call = memory.ReadBytesAtAddress(memory.ModuleBase + callSite, 5);
            // The five bytes before the job offer call must themselves be a relative call,
            // otherwise the set is null.
            if (call == null || call[0] != 0xE8)
            {
                return null;
            }

            // callSite is a module offset, so this decoding yields the call target as a module
            // offset rather than the absolute address CallTarget would return.
            uint originalContinue = (uint)((long)(callSite + 5) + BitConverter.ToInt32(call, 1));
            // If NationalCoachInjector reports an address, it is used instead of the decoded
            // target. Continue then stores the chosen address as a module offset.
            uint continueAddress = NationalCoachInjector.ContinueOf(memory,
                memory.ModuleBase + originalContinue) ?? memory.ModuleBase + originalContinue;

            return new NationalCoachCode
            {
                CallSite = callSite,
                Continue = continueAddress - memory.ModuleBase,
                Take = take.Value,
                Leave = leave.Value,
                Candidates = candidates.Value
            };
        }

        /// <summary>
        /// Requires exactly one call to the present function in the window around its original call
        /// site. No stub offset is passed, so only a direct call to the found function counts.
        /// </summary>
        private static JobOfferCode DiscoverJobOffer(ProcessMemory memory)
        {
            // Eintragefunktion, Anzeige und Aufrufer hängen als Einheit am Modul: wird hier eine
            // Stelle nicht eindeutig gefunden, gibt es keinen Adresssatz.
            uint? add = FindUnique(memory, Settings.JobOfferAddFunctionOffset, Settings.JobOfferAddPattern);
            uint? present = FindUnique(memory, Settings.JobOfferPresentFunctionOffset, Settings.JobOfferPresentPattern);
            if (add == null || present == null)
            {
                return null;
            }

            List<uint> sites = FindCalls(memory, Settings.JobOfferPresentCallSiteOffset, present.Value,
                new byte[0], Settings.JobOfferCallTrailPattern);
            if (sites?.Count != 1)
            {
                return null;
            }

            return new JobOfferCode(sites[0], present.Value, add.Value);
        }

        /// <summary>
        /// Wechsel-Hooks mit festen Adressen. Zuerst werden die Funktionen eindeutig gesucht,
        /// danach die Aufrufstellen von Markt und Frist, die auf die gefundenen Funktionen zeigen.
        /// </summary>
        private static TransferCode DiscoverTransfer(ProcessMemory memory, uint runtimeShift)
        {
            // Both patterns embed absolute runtime addresses. globalCounter is the counter itself
            // and nextPlayer lies 2 bytes after it, so deadline and market are found only if
            // runtimeShift is right.
            byte[] globalCounter = BitConverter.GetBytes(memory.ModuleBase + Settings.GlobalCounterOffset + runtimeShift);
            byte[] nextPlayer = BitConverter.GetBytes(memory.ModuleBase + Settings.GlobalCounterOffset + 2 + runtimeShift);

            // The market pattern ends with the next-player address, and the same bytes reappear in
            // the trail of its call sites below.
            byte[] marketPattern = Concat(Settings.TransferMarketPatternHead, nextPlayer);
            uint? fetchPlayer = FindUnique(memory, Settings.TransferFetchPlayerOffset, Settings.TransferFetchPlayerPattern);
            uint? releasePlayer = FindUnique(memory, Settings.TransferReleasePlayerOffset, Settings.TransferReleasePlayerPattern);
            uint? fetchClub = FindUnique(memory, Settings.TransferFetchClubOffset, Settings.TransferFetchClubPattern);
            uint? releaseClub = FindUnique(memory, Settings.TransferReleaseClubOffset, Settings.TransferReleaseClubPattern);
            uint? buildContract = FindUnique(memory, Settings.TransferBuildContractOffset, Settings.TransferBuildContractPattern);
            uint? loan = FindUnique(memory, Settings.TransferLoanOffset, Settings.TransferLoanPattern);
            uint? deadline = FindUnique(memory, Settings.TransferDeadlineFunctionOffset,
                Concat(Settings.TransferDeadlinePatternHead, globalCounter, Settings.TransferDeadlinePatternTail));
            uint? market = FindUnique(memory, Settings.TransferMarketFunctionOffset,
                Concat(marketPattern, Settings.TransferMarketPatternTail));
            // All eight functions must be found; any missing one leaves the whole transfer set
            // null.
            if (fetchPlayer == null || releasePlayer == null || fetchClub == null ||
                releaseClub == null || buildContract == null || loan == null ||
                deadline == null || market == null)
            {
                return null;
            }

            // Frist: genau eine Aufrufstelle; Markt: so viele Aufrufstellen wie im Original.
            uint[] marketOffsets = Settings.TransferMarketCallSiteOffsets;
            // A market call may already point at a stub whose signature starts 112 bytes before
            // the target; for the deadline call that distance is 80 bytes. Both checks use
            // TransferInjector.Signature because no signature is passed.
            List<uint> marketSites = FindCalls(memory, marketOffsets[0], market.Value,
                Settings.TransferMarketCallLeadPattern,
                Concat(marketPattern, Settings.TransferMarketCallTrailTail),
                stubOffset: 112);
            List<uint> deadlineSites = FindCalls(memory, Settings.TransferDeadlineCallSiteOffset, deadline.Value,
                Settings.TransferDeadlineCallLeadPattern, Settings.TransferDeadlineCallTrailPattern,
                stubOffset: 80);
            // As in the other groups, null lists fail the count comparison.
            if (marketSites?.Count != marketOffsets.Length || deadlineSites?.Count != 1)
            {
                return null;
            }

            // Move is not searched separately. It is the start of the deadline call's lead
            // pattern, directly before the single deadline call site.
            return new TransferCode
            {
                MarketCallSites = marketSites.ToArray(),
                MarketFunction = market.Value,
                DeadlineCallSite = deadlineSites[0],
                DeadlineFunction = deadline.Value,
                FetchPlayer = fetchPlayer.Value,
                ReleasePlayer = releasePlayer.Value,
                FetchClub = fetchClub.Value,
                ReleaseClub = releaseClub.Value,
                BuildContract = buildContract.Value,
                Move = deadlineSites[0] - (uint)Settings.TransferDeadlineCallLeadPattern.Length,
                Loan = loan.Value
            };
        }

        /// <summary>
        /// Joins the byte arrays end to end in argument order.
        /// </summary>
        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }

        /// <summary>
        /// Aufrufstellen eines relativen 32-bit-Calls im Codefenster um den Original-Offset,
        /// vor denen lead und hinter denen trail steht und deren Ziel target ist. Bei
        /// stubOffset &gt;= 0 darf das Ziel stattdessen ein bereits geschriebener Hook-Stub
        /// sein, dessen Signatur stubOffset Bytes vor dem Ziel beginnt.
        /// </summary>
        private static List<uint> FindCalls(ProcessMemory memory, uint originalCallSite, uint target,
                                            byte[] lead, byte[] trail, int stubOffset = -1, byte[] stubSignature = null)
        {
            uint start;
            byte[] window = ReadWindow(memory, originalCallSite, out start);
            if (window == null)
            {
                return null;
            }

            List<uint> sites = new List<uint>();
            // Matches are collected rather than required to be unique, and callers check the
            // count. A null result means the window could not be read, while an empty list means
            // nothing matched.
            for (int at = lead.Length; at + 5 + trail.Length <= window.Length; at++)
            {
                if (window[at] != 0xE8 || !Matches(window, at - lead.Length, lead) ||
                    !Matches(window, at + 5, trail))
                {
                    continue;
                }

                // The destination is computed in module offsets from the window position, so it
                // compares directly with target.
                uint dest = (uint)((long)(start + at + 5) + BitConverter.ToInt32(window, at + 1));
                if (dest != target)
                {
                    // Ein abweichendes Ziel zählt nur, wenn dort bereits ein Hook-Stub mit der
                    // erwarteten Signatur steht.
                    if (stubOffset < 0 ||
                        !IsStub(memory, (uint)((int)(memory.ModuleBase + dest) - stubOffset), stubSignature ?? TransferInjector.Signature))
                    {
                        continue;
                    }
                }

                sites.Add(start + (uint)at);
            }

            return sites;
        }

        /// <summary>
        /// Reads at an absolute address and requires an exact byte match; unreadable memory counts
        /// as no stub.
        /// </summary>
        private static bool IsStub(ProcessMemory memory, uint stub, byte[] expected)
        {
            byte[] bytes = memory.ReadBytesAtAddress(stub, expected.Length);
            return bytes != null && bytes.SequenceEqual(expected);
        }

        /// <summary>
        /// Die Adresse eines Musters im Codefenster um den Original-Offset - eindeutig, sonst null.
        /// </summary>
        private static uint? FindUnique(ProcessMemory memory, uint originalOffset, byte[] pattern)
        {
            uint start;
            byte[] window = ReadWindow(memory, originalOffset, out start);
            if (window == null)
            {
                return null;
            }

            uint? found = null;
            // Overlapping matches count as separate hits, so bytes that match at two overlapping
            // positions are rejected as ambiguous.
            for (int i = 0; i + pattern.Length <= window.Length; i++)
            {
                if (!Matches(window, i, pattern))
                {
                    continue;
                }

                // A second hit ends the search with null.
                if (found != null)
                {
                    return null;
                }

                found = start + (uint)i;
            }

            return found;
        }

        /// <summary>
        /// Reads the module bytes from FixedAddressSearchWindow before to FixedAddressSearchWindow
        /// after the original offset, clamped to the module start and size. It returns the window
        /// start as a module offset. Example: with a window of 0x10000 and offset 0x8000, the range
        /// runs from 0 to the smaller of 0x18000 and ModuleSize.
        /// </summary>
        private static byte[] ReadWindow(ProcessMemory memory, uint originalOffset, out uint windowStart)
        {
            uint window = Settings.FixedAddressSearchWindow;
            windowStart = originalOffset > window ? originalOffset - window : 0;
            uint windowEnd = Math.Min(originalOffset + window, memory.ModuleSize);
            // An offset at or beyond the module end leaves an empty or inverted range, which
            // yields null.
            if (windowEnd <= windowStart)
            {
                return null;
            }

            byte[] data = new byte[windowEnd - windowStart];
            bool any = false;

            // Blockweise: kein übergreifendes Leserecht ist garantiert. Unlesbare
            // Teilblöcke bleiben im Nullpuffer.
            for (uint done = 0; done < data.Length; done += 4096)
            {
                // Reads in 4096-byte pieces; the last piece is shorter when the length is not a
                // multiple of 4096.
                int chunk = (int)Math.Min(4096L, data.Length - done);
                byte[] part = memory.ReadBytesAtAddress(memory.ModuleBase + windowStart + done, chunk);
                // Unreadable pieces stay zero-filled and take part in pattern matches as zero
                // bytes.
                if (part != null)
                {
                    Buffer.BlockCopy(part, 0, data, (int)done, part.Length);
                    any = true;
                }
            }

            // Null only if no piece at all could be read.
            return any ? data : null;
        }

        private static bool Matches(byte[] data, int at, IList<byte> pattern)
        {
            // Out-of-range positions return false instead of throwing, which lets callers test a
            // lead before the window start or a trail past its end.
            if (at < 0 || at + pattern.Count > data.Length)
            {
                return false;
            }

            for (int i = 0; i < pattern.Count; i++)
            {
                if (data[at + i] != pattern[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Immutable after construction, unlike the other sets, whose properties are settable for
        /// object initialisers.
        /// </summary>
        internal sealed class JobOfferCode
        {
            internal JobOfferCode(uint presentCallSite, uint presentFunction, uint addFunction)
            {
                PresentCallSite = presentCallSite;
                PresentFunction = presentFunction;
                AddFunction = addFunction;
            }

            public uint PresentCallSite { get; }

            public uint PresentFunction { get; }

            public uint AddFunction { get; }
        }

        /// <summary>
        /// On a shifted build, MarketCallSites has exactly as many entries as
        /// Settings.TransferMarketCallSiteOffsets.
        /// </summary>
        internal sealed class TransferCode
        {
            /// <summary>
            /// Die Aufrufstellen der Marktfunktion.
            /// </summary>
            public uint[] MarketCallSites { get; set; }

            public uint MarketFunction { get; set; }

            public uint DeadlineCallSite { get; set; }

            public uint DeadlineFunction { get; set; }

            public uint FetchPlayer { get; set; }

            public uint ReleasePlayer { get; set; }

            public uint FetchClub { get; set; }

            public uint ReleaseClub { get; set; }

            public uint BuildContract { get; set; }

            public uint Move { get; set; }

            public uint Loan { get; set; }
        }

        internal sealed class NationalCoachCode
        {
            public uint CallSite { get; set; }

            public uint Continue { get; set; }

            public uint Take { get; set; }

            public uint Leave { get; set; }

            public uint Candidates { get; set; }
        }

        internal sealed class InterviewCode
        {
            public uint ApplyCallSite { get; set; }

            public uint ApplyFunction { get; set; }

            public uint MoraleCallSite { get; set; }

            public uint MoraleFunction { get; set; }
        }

        internal sealed class GoalLimitCode
        {
            public uint LimitSite { get; set; }

            public uint HomeBrakeSite { get; set; }

            public uint AwayBrakeSite { get; set; }
        }

        internal sealed class MatchInitCode
        {
            public uint Function { get; set; }

            /// <summary>
            /// When discovered, this holds as many entries as Settings.MatchInitCallSiteOffsets.
            /// </summary>
            public uint[] CallSites { get; set; }
        }

        internal sealed class SpeechListCode
        {
            public uint CallSite { get; set; }

            public uint Function { get; set; }

            public uint CheckFunction { get; set; }

            public uint ReleaseSite { get; set; }

            public uint ReleaseFunction { get; set; }
        }

        internal sealed class AppointmentLockCode
        {
            public uint WeeklyFunction { get; set; }

            /// <summary>
            /// Two entries, each the offset just past its club limit pattern.
            /// </summary>
            public uint[] ClubLimitSites { get; set; }
        }

        /// <summary>
        /// Reference wrapper so the weak table can keep a null discovery result as a cached entry.
        /// </summary>
        private sealed class Holder
        {
            public FixedAddresses Value;
        }
    }
}
