/*
 * Groups the enumerations used for player values and turns any enum value into display text.
 * GetDescription looks up the field whose name matches the value's ToString result and returns its
 * DescriptionAttribute text. When there is no such field or no such attribute, it falls back to
 * ToString. Only Injury and some Country members carry that attribute, so for the other enums the
 * member name itself is the display text. Several enums are bit sets whose members are powers of
 * two, but none has FlagsAttribute, so a combined value has no name of its own.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace ObmeLia.Model
{
    public static class PlayerEnums
    {
        /// <summary>
        /// A defined value's ToString gives its member name, and GetField finds the public static
        /// field of that name. A null value throws at GetType before any lookup.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            // An undefined number such as Injury 62 has ToString "62", and no field has that name,
            // so the digits are returned as they are.
            if (field == null)
            {
                return value.ToString();
            }
            // Only attributes declared directly on the field are read, because inherit is false.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length == 0)
            {
                return value.ToString();
            }
            else
            {
                return attributes[0].Description;
            }
        }

        #region basic enums

        /// <summary>
        /// Values are explicit, so reordering these members keeps their numbers. Boxed enum
        /// equality, which Addresses relies on for its Enum keys, compares type as well as number,
        /// so OWN and AddressKey.ID, both 0, are different keys.
        /// </summary>
        public enum AddressType
        {
            OWN = 0,
            OPPONENT = 1,
            ALL = 2,
            CLUB = 3,
            NON_PLAYABLE = 4,
            TRAINEE = 5
        }

        /// <summary>
        /// Members have no explicit numbers: ID is 0 and each following member is one more.
        /// Inserting or removing a member therefore renumbers every later one and changes any value
        /// stored as a number.
        /// </summary>
        public enum AddressKey
        {
            ID,
            AGE,
            FIRSTNAME,
            LASTNAME,
            LEVEL,
            FORM,
            JERSEY,
            SKIN,
            HAIR,
            CONDITION,
            FRESHNESS,
            NATIONALITY,
            POSITION,
            SECONDARY_1,
            SECONDARY_2,
            SKILLS,
            NEG_SKILLS,
            PERSONALITY,
            CHARACTER,
            HEALTH,
            UNHAPPY,
            HAPPY,
            INJURED_DAYS,
            INJURY,
            VULNERABLE,
            BANNED_MATCHES,
            LEAGUE_BAN,
            LEAGUE_BAN_REASON,
            LEAGUE_BAN_END,
            DOPED,
            YELLOW_CARDS,
            SALARY,
            SHOWUP,
            GOALS_BONUS,
            TRANSFER_FEE,
            BUY_PRICE,
            HOME_COUNTRY,
            HOME_CLUB,
            CONTRACT_DURATION,
            CONTRACT_DETAILS,
            YEARS_IN_CLUB,
            CAREER,
            CLUB_ID,
            CLUB_COUNTRY,
            RED_CARDS,
            YELLOW_RED_CARDS,
            GOALS,
            OWN_GOALS,
            ASSISTS,
            JOKER_GOALS,
            APPEARANCES,
            SUBBED_IN,
            SUBBED_OUT,
            UPGRADE_GOALS,
            CAPS
        };

        /// <summary>
        /// Numbered implicitly from 0, with byte as the underlying type. A byte outside 0 to 5
        /// still casts to this type, and GetDescription then returns its digits.
        /// </summary>
        public enum HairColor : byte
        {
            Hellblond,
            Blond,
            Braun,
            Rot,
            Schwarz,
            Glatze
        }

        /// <summary>
        /// None takes 0, so a zeroed byte reads as None, and the others follow in order up to S at
        /// 10.
        /// </summary>
        public enum Position : byte
        {
            None,
            TO,
            L,
            MD,
            LV,
            RV,
            RM,
            LM,
            DM,
            OM,
            S
        }

        /// <summary>
        /// Two groups of bit values share one type. The first group reuses 0x01 to 0x20 from the
        /// second, so Elfmetertoeter equals Kopfball and Ballsicherheit equals Flanken as numbers.
        /// </summary>
        public enum Skills : ushort
        {
            None = 0x00,

            /// <summary>
            /// Because the values coincide, ToString and GetDescription of 0x01 may yield either
            /// name. Which group applies must therefore be known from elsewhere, not from the
            /// value.
            /// </summary>
            Elfmetertoeter = 0x01,
            StarkeReflexe = 0x02,
            Herauslaufen = 0x04,
            Fangsicherheit = 0x08,
            Fausten = 0x10,
            Ballsicherheit = 0x20,

            Kopfball = 0x01,
            Zweikampf = 0x02,
            Schnelligkeit = 0x04,
            Schusskraft = 0x08,
            Freistoesse = 0x10,
            Flanken = 0x20,
            Torinstinkt = 0x40,
            Laufstaerke = 0x80,
            /// <summary>
            /// Bits above 0xFF start here, which is why the underlying type is ushort and not byte.
            /// </summary>
            Technik = 0x0100,
            Spielmacher = 0x0200,
            Beidfuessigkeit = 0x0400
        }

        /// <summary>
        /// Each member is one bit, and all sixteen bits of the ushort are used. Without
        /// FlagsAttribute a combination such as 0x03 has ToString "3", so GetDescription returns
        /// "3" and not two names.
        /// </summary>
        public enum Unhappy : ushort
        {
            None = 0x00,
            WillEndlichSpielen = 0x01,
            WillMehrGeld = 0x02,
            MiesePraemien = 0x04,
            GehtNichtNachLeistung = 0x08,
            FalschePosition = 0x10,
            ScheissVertrag = 0x20,
            MieseMannschaft = 0x40,
            SchlechteStimmung = 0x80,
            VerletztUndNieBesucht = 0x0100,
            UngerechteBehandlung = 0x0200,
            BloedeFans = 0x0400,
            BloedeMitspieler = 0x0800,
            ScheissTrainer = 0x1000,
            VerhandlungGeplatzt = 0x2000,
            ScheissManager = 0x4000,
            ScheissNachwuchsrunde = 0x8000
        }

        /// <summary>
        /// Fits in a byte because the highest bit is 0x10. Combined values such as 0x05 read back
        /// as digits, as with Unhappy.
        /// </summary>
        public enum Happy : byte
        {
            None = 0x00,
            TollerVertrag = 0x01,
            TollePraemien = 0x02,
            TolleStimmung = 0x04,
            TollerVertragDoppelt = 0x08,
            TollerTrainer = 0x10
        }

        /// <summary>
        /// Normal is 0, the value with no bit set, and the others are single bits that can be
        /// combined.
        /// </summary>
        public enum Health : byte
        {
            Normal = 0x00,
            Robustheit = 0x01,
            Anfaelligkeit = 0x02,
            Knieprobleme = 0x04
        }

        /// <summary>
        /// Bits run from 0x01 to 0x0800, so these twelve bits need the ushort type and its top four
        /// bits stay unnamed.
        /// </summary>
        public enum Personality : ushort
        {
            None = 0x00,
            Fuehrungsperson = 0x01,
            Kaempfernatur = 0x02,
            Trainingsweltmeister = 0x04,
            Trainingsfaul = 0x08,
            Treter = 0x10,
            FairPlayer = 0x20,
            Schwalbenkoenig = 0x40,
            Allrounder = 0x80,
            FlexiblePlayer = 0x0100,
            Heimspieler = 0x0200,
            AuswaertsSpieler = 0x0400,
            Talent = 0x0800
        }

        /// <summary>
        /// Display text comes from the DescriptionAttribute on each member, which keeps spellings
        /// with ß, umlauts and spaces that differ from the identifiers.
        /// </summary>
        public enum Injury : byte
        {
            [Description("keine")] Keine = 0,
            /// <summary>
            /// Members without a number count on from Keine, so Achillessehnenanriss is 1 and
            /// Rueckenprellung ends this run at 61.
            /// </summary>
            [Description("Achillessehnenanriß")] Achillessehnenanriss,
            [Description("Achillessehnenabriß")] Achillessehnenabriss,
            [Description("Achillessehnenentzündung")] Achillessehnenentzuendung,
            [Description("Achillessehnenreizung")] Achillessehnenreizung,
            [Description("Adduktorenreizung")] Adduktorenreizung,
            [Description("Adduktorenzerrung")] Adduktorenzerrung,
            [Description("Adduktorenabriß")] Adduktorenabriss,
            [Description("Außenbanddehnung")] Aussenbanddehnung,
            [Description("Außenbandanriß")] Aussenbandanriss,
            [Description("Außenbandriß")] Aussenbandriss,
            [Description("Bänderdehnung Knöchel")] BaenderdehnungKnoechel,
            [Description("Bauchmuskelzerrung")] Bauchmuskelzerrung,
            [Description("Fußgelenkstauchung")] Fussgelenkstauchung,
            [Description("Innenbandanriß")] Innenbandanriss,
            [Description("Innenbanddehnung")] Innenbanddehnung,
            [Description("Innenbandriß")] Innenbandriss,
            [Description("Jochbeinbruch")] Jochbeinbruch,
            [Description("Kapselprellung am Knie")] KapselprellungKnie,
            [Description("Kapselprellung am Knöchel")] KapselprellungKnoechel,
            [Description("Kapselriß im Knie")] KapselrissKnie,
            [Description("Kapselriß im Knöchel")] KapselrissKnoechel,
            [Description("Kniescheibenbruch")] Kniescheibenbruch,
            [Description("Kniescheibenprellung")] Kniescheibenprellung,
            [Description("Knöchelbruch")] Knoechelbruch,
            [Description("Knöchelprellung")] Knoechelprellung,
            [Description("Knöchelverstauchung")] Knoechelverstauchung,
            [Description("Knorpelschaden im Knie")] KnorpelschadenKnie,
            [Description("Kopfplatzwunde")] Kopfplatzwunde,
            [Description("Kreuzbandanriß")] Kreuzbandanriss,
            [Description("Kreuzbandriß")] Kreuzbandriss,
            [Description("leichte Gehirnerschütterung")] LeichteGehirnerschuetterung,
            [Description("leichte Knieprellung")] LeichteKnieprellung,
            [Description("Leistenzerrung")] Leistenzerrung,
            [Description("Meniskusreizung")] Meniskusreizung,
            [Description("Meniskusabriß")] Meniskusabriss,
            [Description("Meniskuseinriß")] Meniskuseinriss,
            [Description("Mittelfußbruch")] Mittelfussbruch,
            [Description("Muskelbündelriß")] Muskelbuendelriss,
            [Description("Muskelfaserriß")] Muskelfaserriss,
            [Description("Muskelprobleme")] Muskelprobleme,
            [Description("Muskelverhärtung")] Muskelverhaertung,
            [Description("Oberschenkelbruch")] Oberschenkelbruch,
            [Description("Oberschenkelfleischwunde")] Oberschenkelfleischwunde,
            [Description("Oberschenkelprellung")] Oberschenkelprellung,
            [Description("Oberschenkelzerrung")] Oberschenkelzerrung,
            [Description("Rippenbruch")] Rippenbruch,
            [Description("Rißwunde am Knie")] RisswundeKnie,
            [Description("Schienbeinbruch")] Schienbeinbruch,
            [Description("Schlüsselbeinbruch")] Schluesselbeinbruch,
            [Description("schwere Gehirnerschütterung")] SchwereGehirnerschuetterung,
            [Description("schwerer Meniskusschaden")] SchwererMeniskusschaden,
            [Description("schwere Zehenprellung")] SchwereZehenprellung,
            [Description("Sprunggelenksverletzung")] Sprunggelenksverletzung,
            [Description("Syndesmoseriß")] Syndesmoseriss,
            [Description("Wadenbeinbruch")] Wadenbeinbruch,
            [Description("Wadenprellung")] Wadenprellung,
            [Description("Wadenzerrung")] Wadenzerrung,
            [Description("Zehenbruch")] Zehenbruch,
            [Description("Haarriß im Fuß")] HaarrissFuss,
            [Description("Finger gebrochen")] FingerGebrochen,
            [Description("Rückenprellung")] Rueckenprellung,
            /// <summary>
            /// The count restarts at 65, leaving 62 to 64 unnamed, and GetDescription returns
            /// digits for those bytes. Angina to Sonnenstich take 65 to 81.
            /// </summary>
            [Description("Angina")] Angina = 65,
            [Description("Darminfektion")] Darminfektion,
            [Description("Erkältung")] Erkaeltung,
            [Description("Fischvergiftung")] Fischvergiftung,
            [Description("grippaler Infekt")] GrippalerInfekt,
            [Description("Hexenschuß")] Hexenschuss,
            [Description("Magenschmerzen")] Magenschmerzen,
            [Description("Pilzvergiftung")] Pilzvergiftung,
            [Description("Rückenbeschwerden")] Rueckenbeschwerden,
            [Description("Tennisarm")] Tennisarm,
            [Description("Übelkeit")] Uebelkeit,
            [Description("Virusinfektion")] Virusinfektion,
            [Description("Durchfall")] Durchfall,
            [Description("Nervenzusammenbruch")] Nervenzusammenbruch,
            [Description("in psychiatrischer Behandlung")] InPsychiatrischerBehandlung,
            [Description("Malaria")] Malaria,
            [Description("Sonnenstich")] Sonnenstich
        }

        /// <summary>
        /// Normal is 0 and each other member is a single bit, with Skandalnudel on 128, the top bit
        /// of the byte.
        /// </summary>
        public enum Character : byte
        {
            Normal = 0,
            Hitzkopf = 1,
            Frohnatur = 2,
            MannOhneNerven = 4,
            Nervenbuendel = 8,
            Phlegma = 16,
            Geldgeier = 32,
            Musterprofi = 64,
            Skandalnudel = 128
        }

        /// <summary>
        /// A bit set over all eight bits of the byte, with None as the empty set.
        /// </summary>
        public enum Contract : byte
        {
            None = 0,
            Leased = 1,
            BuyOption = 2,
            BuyOptionOnHold = 4,
            JoinedThisSeason = 8,
            OptionPlayer = 16,
            OptionClub = 32,
            Seated = 64,
            Unused = 128
        }

        /// <summary>
        /// Only some bits have descriptive names, and the Unknown members still take bits 1, 2, 4,
        /// 32 and 64. A value like 8 | 16 = 24 combines NationalTeamRetired with TransferListed and
        /// reads back as "24".
        /// </summary>
        public enum Career : byte
        {
            None = 0,
            Unknown0 = 1,
            Unknown1 = 2,
            Unknown2 = 4,
            NationalTeamRetired = 8,
            TransferListed = 16,
            Unknown5 = 32,
            Unknown6 = 64,
            Retires = 128
        }

        /// <summary>
        /// Numbers are explicit from 0 to 75, plus Vacant at 0xFF. Values 76 to 254 have no member,
        /// and GetDescription returns their digits.
        /// </summary>
        public enum Country : byte
        {
            /// <summary>
            /// Members without a DescriptionAttribute, such as Sonstige or Dänemark, are shown by
            /// their identifier. Dänemark spells its umlaut in the name itself, while Aegypten
            /// needs the attribute.
            /// </summary>
            Sonstige = 0,
            [Description("Ägypten")]
            Aegypten = 1,
            Albanien = 2,
            Algerien = 3,
            Argentinien = 4,
            Australien = 5,
            Belgien = 6,
            Bolivien = 7,
            Brasilien = 8,
            Bulgarien = 9,
            Chile = 10,
            China = 11,
            [Description("Costa Rica")]
            CostaRica = 12,
            Dänemark = 13,
            Deutschland = 14,
            Ecuador = 15,
            England = 16,
            Estland = 17,
            [Description("Färörer Inseln")]
            FaeroererInseln = 18,
            Finnland = 19,
            Frankreich = 20,
            Georgien = 21,
            Ghana = 22,
            Griechenland = 23,
            Holland = 24,
            Irland = 25,
            Island = 26,
            Israel = 27,
            Italien = 28,
            Jamaika = 29,
            Japan = 30,
            Kamerun = 31,
            Kanada = 32,
            Kolumbien = 33,
            Kroatien = 34,
            Lettland = 35,
            Liberia = 36,
            Litauen = 37,
            Luxemburg = 38,
            Malta = 39,
            Marokko = 40,
            Mexiko = 41,
            Moldavien = 42,
            Neuseeland = 43,
            Nigeria = 44,
            Nordirland = 45,
            Norwegen = 46,
            [Description("Österreich")]
            Oesterreich = 47,
            Paraguay = 48,
            Peru = 49,
            Polen = 50,
            Portugal = 51,
            [Description("Puerto Rico")]
            PuertoRico = 52,
            [Description("Rumänien")]
            Rumaenien = 53,
            Russland = 54,
            [Description("San Marino")]
            SanMarino = 55,
            [Description("Saudi Arabien")]
            SaudiArabien = 56,
            Schottland = 57,
            Schweden = 58,
            Schweiz = 59,
            Senegal = 60,
            Slowakei = 61,
            Slowenien = 62,
            Spanien = 63,
            [Description("Südkorea")]
            Suedkorea = 64,
            Tschechien = 65,
            Tunesien = 66,
            [Description("Türkei")]
            Tuerkei = 67,
            Ukraine = 68,
            Ungarn = 69,
            Uruguay = 70,
            USA = 71,
            Venezuela = 72,
            Wales = 73,
            Zaire = 74,
            Zypern = 75,
            /// <summary>
            /// 0xFF is 255, the largest byte value, well above the country numbers.
            /// </summary>
            Vacant = 0xFF
        }

        /// <summary>
        /// Fair is 0, Dark 1 and Black 2, numbered implicitly.
        /// </summary>
        public enum SkinColor : byte
        {
            Fair,
            Dark,
            Black
        }

        #endregion
    }
}
