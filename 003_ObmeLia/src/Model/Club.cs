/*
 * Holds the editable state of one club: stadium blocks, finances, staff, administration, licence,
 * association and jersey data. Most setters store the value and then call the inherited
 * OnPropertyChanged with the property's name. Several values are packed into bit fields: team
 * skills, licence, association, short camps, roof flags, requirements and jersey bytes. Derived
 * properties read these fields by masking and write them by clamping and re-packing. They also
 * raise change notices for both the raw and the derived names, so anything bound to either side
 * re-reads. The twelve stadium blocks are separate properties, reached by block index through
 * reflection on names built from BlockLetters.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace ObmeLia.Model
{
	public class Club : Entity
	{
		#region Fields
		/// <summary>
		/// Starts true; this class only stores the flag and raises no change notice when it is
		/// written.
		/// </summary>
		private bool initilisation = true;

		private byte id;
		private PlayerEnums.Country country;
		private string clubName = string.Empty;
		private string stadiumName = string.Empty;
		private Addresses addresses;

		private ClubEnums.DisplayUnit displayUnit;
		private ClubEnums.FieldCondition fieldCondition;
		private bool grassHeating;
		private bool floodLight;
		private bool runningTrack;
		private bool upperSeats;
		private int grantPot;
		private short grantRate;
		private ClubEnums.Roof roof;
		// 12 blocks A-L
		private byte blockAWeeks;
		private byte blockBWeeks;
		private byte blockCWeeks;
		private byte blockDWeeks;
		private byte blockEWeeks;
		private byte blockFWeeks;
		private byte blockGWeeks;
		private byte blockHWeeks;
		private byte blockIWeeks;
		private byte blockJWeeks;
		private byte blockKWeeks;
		private byte blockLWeeks;
		/// <summary>
		/// Standing places per block. GetStandings, SetStandings and OpenCapacity reach these only
		/// through the matching BlockXStandings properties, never through the fields.
		/// </summary>
		private short blockAStandings;
		private short blockBStandings;
		private short blockCStandings;
		private short blockDStandings;
		private short blockEStandings;
		private short blockFStandings;
		private short blockGStandings;
		private short blockHStandings;
		private short blockIStandings;
		private short blockJStandings;
		private short blockKStandings;
		private short blockLStandings;
		/// <summary>
		/// Seats per block, read and written by index through the BlockXSeats properties in the
		/// same way as the standings.
		/// </summary>
		private short blockASeats;
		private short blockBSeats;
		private short blockCSeats;
		private short blockDSeats;
		private short blockESeats;
		private short blockFSeats;
		private short blockGSeats;
		private short blockHSeats;
		private short blockISeats;
		private short blockJSeats;
		private short blockKSeats;
		private short blockLSeats;
		// computed
		private int capacity;

		/// <summary>
		/// Character i names block i in the property names that BlockProperty and SetRoof build.
		/// Renaming any BlockX… or IsBlockXRoof property breaks indexed access at run time, not at
		/// compile time.
		/// </summary>
		public const string BlockLetters = "ABCDEFGHIJKL";
		/// <summary>
		/// Equals the length of BlockLetters; OpenCapacity loops over indices 0 to 11.
		/// </summary>
		public const int BlockCount = 12;
		public const int BoxBlock = 10;

		private int wealth;
		private int sponsorCash;
		private byte sponsorPeriod;
		private int earningsAds;
		private int earningsFriendlyGames;
		private int earningsLeagueGames;
		private ushort playerCount;
		private byte amateurPlayerCount;
		private byte traineeACount;
		private byte traineeBCount;
		private byte traineeCCount;
		private ushort freeTickets;
		private ushort roadGameSupport;

		private byte respect;
		private byte spirit;
		private byte will2Win;
		private byte teamCohesion;
		private byte offsideTrap;
		private byte antiOffsideTrap;
		private byte pressing;

		private ushort teamSkills;

		private ushort coTrainerId;

		public const int StaffNameLength = 15;
		// co trainer
		private string coTrainerFirstname = "";
		private string coTrainerLastname = "";
		private byte coTrainerCompetence;
		private byte coTrainerContract;
		private int coTrainerSalary;
		// goakeeper coach
		private ushort goalkeeperCoachId;
		private string goalkeeperCoachFirstname = "";
		private string goalkeeperCoachLastname = "";
		private byte goalkeeperCoachCompetence;
		private byte goalkeeperCoachContract;
		private int goalkeeperCoachSalary;

		public const int FanTextLength = 20;
		public const int TownLength = 16;
		public const int ShortNameLength = 3;
		/// <summary>
		/// Byte maximum, used as the starting value of ArchRivalId and FanFriendshipId.
		/// </summary>
		public const byte NoClub = 255;

		private bool hasRecord;
		// Administration
		private string shortName = string.Empty;
		private String chant = string.Empty;
		private String fanName = string.Empty;
		private String town = string.Empty;
		private ClubEnums.Article article;
		private ClubEnums.Preposition preposition;
		private ClubEnums.FanTurnout fanTurnout;
		private ClubEnums.FanType fanType;
		private ClubEnums.Board board;
		private short standingPrice;
		private short seatPrice;
		private byte seasonTicketDiscount;
		private byte seasonTicketQuota;
		private short security;
		private byte lawFirm;
		private byte statisticsDepartment;
		private bool hasComputerDepartment;
		private int slushFund;
		private short slushFundRate;
		private int legalCosts;
		private short overdraftLimit;
		// Stock Exchange
		private bool isListed;
		private short sharePrice;
		private int issuedShares;

		// Association
		// byte 0: 5 bits points, 1 bit main city, 1 bit oustider, 1 bit refussed
		private byte association;

		// Licence
		private byte licence; // 2 bits deduction this season, 2 bits deduction next season, 1 bit refussed
		/// <summary>
		/// Largest value that fits the 2-bit deduction fields in licence; both deduction setters
		/// clamp to the range 0 to this value.
		/// </summary>
		public const int MaxDeductionStep = 3;

		private byte requirements;
		private byte debtLimit;
		private byte spectatorLimit;
		private ushort salaryLimit;
		private short transferLimit;
		private byte bribery;

		// bits 0-5: weeks left, 6-7: unsued, 8-9 short camps this season, 10-31 unused
		private uint shortCamp;
		private byte sponsorRequests;

		private int scoutSpending;
		private byte publicImage;

		/// <summary>
		/// Both relation ids start at NoClub rather than 0.
		/// </summary>
		private byte archRivalId = NoClub;
		private byte fanFriendshipId = NoClub;

		private short mapX;
		private short mapY;

		public const int JerseyLength = 6;

		// squad setup
		private String squadAddress;
		#endregion

		#region Properties
		public bool Initilisation
		{
			get { return initilisation; }
			set { initilisation = value; }
		}

		/// <summary>
		/// Together with Country, this is what IsClubMember compares against a player's club
		/// fields.
		/// </summary>
		public byte Id
		{
			get { return id; }
			set
			{
				id = value;
				OnPropertyChanged("Id");
			}
		}
		public PlayerEnums.Country Country
		{
			get { return country; }
			set
			{
				country = value;
				OnPropertyChanged("Country");
			}
		}
		public Addresses Addresses
		{
			get { return addresses; }
			set
			{
				addresses = value;
				OnPropertyChanged("Addresses");
			}
		}

		/// <summary>
		/// Each IsBlockXRoof reads one named Roof flag with HasFlag and writes through SetRoofFlag.
		/// That raises "Roof" as well as its own name, and SetRoof reaches these setters by
		/// reflection.
		/// </summary>
		public bool IsBlockARoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockA); }
			set { SetRoofFlag(ClubEnums.Roof.BlockA, value, "IsBlockARoof"); }
		}

		public bool IsBlockBRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockB); }
			set { SetRoofFlag(ClubEnums.Roof.BlockB, value, "IsBlockBRoof"); }
		}

		public bool IsBlockCRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockC); }
			set { SetRoofFlag(ClubEnums.Roof.BlockC, value, "IsBlockCRoof"); }
		}

		public bool IsBlockDRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockD); }
			set { SetRoofFlag(ClubEnums.Roof.BlockD, value, "IsBlockDRoof"); }
		}

		public bool IsBlockERoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockE); }
			set { SetRoofFlag(ClubEnums.Roof.BlockE, value, "IsBlockERoof"); }
		}

		public bool IsBlockFRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockF); }
			set { SetRoofFlag(ClubEnums.Roof.BlockF, value, "IsBlockFRoof"); }
		}

		public bool IsBlockGRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockG); }
			set { SetRoofFlag(ClubEnums.Roof.BlockG, value, "IsBlockGRoof"); }
		}

		public bool IsBlockHRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockH); }
			set { SetRoofFlag(ClubEnums.Roof.BlockH, value, "IsBlockHRoof"); }
		}

		public bool IsBlockIRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockI); }
			set { SetRoofFlag(ClubEnums.Roof.BlockI, value, "IsBlockIRoof"); }
		}
		
		public bool IsBlockJRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockJ); }
			set { SetRoofFlag(ClubEnums.Roof.BlockJ, value, "IsBlockJRoof"); }
		}
		
		public bool IsBlockKRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockK); }
			set { SetRoofFlag(ClubEnums.Roof.BlockK, value, "IsBlockKRoof"); }
		}
		
		public bool IsBlockLRoof
		{
			get { return Roof.HasFlag(ClubEnums.Roof.BlockL); }
			set { SetRoofFlag(ClubEnums.Roof.BlockL, value, "IsBlockLRoof"); }
		}

		public string ClubName
		{
			get { return clubName; }
			set
			{
				// The store and notice happen only when the helper reports a difference for the
				// first 19 characters. A longer value is cut to 19, and null is stored as null,
				// unlike the SetText properties, which turn null into an empty string.
				if (Tools.LimitedStringDiffers(value, clubName, 19))
				{
					clubName = value != null && value.Length > 19 ? value.Substring(0, 19) : value;

					OnPropertyChanged("ClubName");
				}
			}
		}
		public string StadiumName
		{
			get { return stadiumName; }
			set
			{
				// Same scheme as ClubName with a limit of 28: a 30-character name is stored as its
				// first 28 characters.
				if (Tools.LimitedStringDiffers(value, stadiumName, 28))
				{
					stadiumName = value != null && value.Length > 28 ? value.Substring(0, 28) : value;

					OnPropertyChanged("StadiumName");
				}
			}
		}

		public ClubEnums.DisplayUnit DisplayUnit
		{
			get { return displayUnit; }
			// The Setter overload is picked by the enum type. With the default arguments, it
			// stores the value and raises "DisplayUnit" and nothing else.
			set { Setter(value); }
		}

		public ClubEnums.FieldCondition FieldCondition
		{
			get { return fieldCondition; }
			set { Setter(value); }
		}

		public bool HasGrassHeating
		{
			get { return grassHeating; }
			set { grassHeating = value; }
		}

		public bool HasFloodLight
		{
			get { return floodLight; }
			set { floodLight = value; }
		}

		public bool HasRunningTrack
		{
			get { return runningTrack; }
			set
			{
				runningTrack = value;
				OnPropertyChanged("HasRunningTrack");
			}
		}

		public bool HasUpperSeats
		{
			get { return upperSeats; }
			set
			{
				upperSeats = value;
				OnPropertyChanged("HasUpperSeats");
			}
		}
		public int GrantPot
		{
			get { return grantPot; }
			set
			{
				grantPot = value;
				OnPropertyChanged("GrantPot");
			}
		}
		public short GrantRate
		{
			get { return grantRate; }
			set
			{
				grantRate = value;
				OnPropertyChanged("GrantRate");
			}
		}

		/// <summary>
		/// Writing Roof directly raises only "Roof", whereas the per-block IsBlockXRoof setters
		/// also raise their own names.
		/// </summary>
		public ClubEnums.Roof Roof
		{
			get { return roof; }
			set { Setter(value); }
		}

		public byte BlockAWeeks
		{
			get { return blockAWeeks; }
			set
			{
				blockAWeeks = value;
				OnPropertyChanged("BlockAWeeks");
			}
		}
		public byte BlockBWeeks
		{
			get { return blockBWeeks; }
			set
			{
				blockBWeeks = value;
				OnPropertyChanged("BlockBWeeks");
			}
		}
		public byte BlockCWeeks
		{
			get { return blockCWeeks; }
			set
			{
				blockCWeeks = value;
				OnPropertyChanged("BlockCWeeks");
			}
		}
		public byte BlockDWeeks
		{
			get { return blockDWeeks; }
			set
			{
				blockDWeeks = value;
				OnPropertyChanged("BlockDWeeks");
			}
		}
		public byte BlockEWeeks
		{
			get { return blockEWeeks; }
			set
			{
				blockEWeeks = value;
				OnPropertyChanged("BlockEWeeks");
			}
		}
		public byte BlockFWeeks
		{
			get { return blockFWeeks; }
			set
			{
				blockFWeeks = value;
				OnPropertyChanged("BlockFWeeks");
			}
		}
		public byte BlockGWeeks
		{
			get { return blockGWeeks; }
			set
			{
				blockGWeeks = value;
				OnPropertyChanged("BlockGWeeks");
			}
		}
		public byte BlockHWeeks
		{
			get { return blockHWeeks; }
			set
			{
				blockHWeeks = value;
				OnPropertyChanged("BlockHWeeks");
			}
		}
		public byte BlockIWeeks
		{
			get { return blockIWeeks; }
			set
			{
				blockIWeeks = value;
				OnPropertyChanged("BlockIWeeks");
			}
		}
		public byte BlockJWeeks
		{
			get { return blockJWeeks; }
			set
			{
				blockJWeeks = value;
				OnPropertyChanged("BlockJWeeks");
			}
		}
		public byte BlockKWeeks
		{
			get { return blockKWeeks; }
			set
			{
				blockKWeeks = value;
				OnPropertyChanged("BlockKWeeks");
			}
		}
		public byte BlockLWeeks
		{
			get { return blockLWeeks; }
			set
			{
				blockLWeeks = value;
				OnPropertyChanged("BlockLWeeks");
			}
		}
		public short BlockAStandings
		{
			get { return blockAStandings; }
			set
			{
				blockAStandings = value;
				OnPropertyChanged("BlockAStandings");
			}
		}
		public short BlockBStandings
		{
			get { return blockBStandings; }
			set
			{
				blockBStandings = value;
				OnPropertyChanged("BlockBStandings");
			}
		}
		public short BlockCStandings
		{
			get { return blockCStandings; }
			set
			{
				blockCStandings = value;
				OnPropertyChanged("BlockCStandings");
			}
		}
		public short BlockDStandings
		{
			get { return blockDStandings; }
			set
			{
				blockDStandings = value;
				OnPropertyChanged("BlockDStandings");
			}
		}
		public short BlockEStandings
		{
			get { return blockEStandings; }
			set
			{
				blockEStandings = value;
				OnPropertyChanged("BlockEStandings");
			}
		}
		public short BlockFStandings
		{
			get { return blockFStandings; }
			set
			{
				blockFStandings = value;
				OnPropertyChanged("BlockFStandings");
			}
		}
		public short BlockGStandings
		{
			get { return blockGStandings; }
			set
			{
				blockGStandings = value;
				OnPropertyChanged("BlockGStandings");
			}
		}
		public short BlockHStandings
		{
			get { return blockHStandings; }
			set
			{
				blockHStandings = value;
				OnPropertyChanged("BlockHStandings");
			}
		}
		public short BlockIStandings
		{
			get { return blockIStandings; }
			set
			{
				blockIStandings = value;
				OnPropertyChanged("BlockIStandings");
			}
		}
		public short BlockJStandings
		{
			get { return blockJStandings; }
			set
			{
				blockJStandings = value;
				OnPropertyChanged("BlockJStandings");
			}
		}
		public short BlockKStandings
		{
			get { return blockKStandings; }
			set
			{
				blockKStandings = value;
				OnPropertyChanged("BlockKStandings");
			}
		}
		public short BlockLStandings
		{
			get { return blockLStandings; }
			set
			{
				blockLStandings = value;
				OnPropertyChanged("BlockLStandings");
			}
		}
		public short BlockASeats
		{
			get { return blockASeats; }
			set
			{
				blockASeats = value;
				OnPropertyChanged("BlockASeats");
			}
		}
		public short BlockBSeats
		{
			get { return blockBSeats; }
			set
			{
				blockBSeats = value;
				OnPropertyChanged("BlockBSeats");
			}
		}
		public short BlockCSeats
		{
			get { return blockCSeats; }
			set
			{
				blockCSeats = value;
				OnPropertyChanged("BlockCSeats");
			}
		}
		public short BlockDSeats
		{
			get { return blockDSeats; }
			set
			{
				blockDSeats = value;
				OnPropertyChanged("BlockDSeats");
			}
		}
		public short BlockESeats
		{
			get { return blockESeats; }
			set
			{
				blockESeats = value;
				OnPropertyChanged("BlockESeats");
			}
		}
		public short BlockFSeats
		{
			get { return blockFSeats; }
			set
			{
				blockFSeats = value;
				OnPropertyChanged("BlockFSeats");
			}
		}
		public short BlockGSeats
		{
			get { return blockGSeats; }
			set
			{
				blockGSeats = value;
				OnPropertyChanged("BlockGSeats");
			}
		}
		public short BlockHSeats
		{
			get { return blockHSeats; }
			set
			{
				blockHSeats = value;
				OnPropertyChanged("BlockHSeats");
			}
		}
		public short BlockISeats
		{
			get { return blockISeats; }
			set
			{
				blockISeats = value;
				OnPropertyChanged("BlockISeats");
			}
		}
		public short BlockJSeats
		{
			get { return blockJSeats; }
			set
			{
				blockJSeats = value;
				OnPropertyChanged("BlockJSeats");
			}
		}
		public short BlockKSeats
		{
			get { return blockKSeats; }
			set
			{
				blockKSeats = value;
				OnPropertyChanged("BlockKSeats");
			}
		}
		public short BlockLSeats
		{
			get { return blockLSeats; }
			set
			{
				blockLSeats = value;
				OnPropertyChanged("BlockLSeats");
			}
		}

		/// <summary>
		/// Stored as given. Nothing in this class recomputes it from the block seats and standings.
		/// </summary>
		public int Capacity
		{
			get { return capacity; }
			set
			{
				capacity = value;
				OnPropertyChanged("Capacity");
			}
		}

		/// <summary>
		/// Sums standings plus seats over the blocks whose weeks counter is 0. Example: block A has
		/// weeks 0, 1000 standings and 500 seats, and block B has weeks 3; only A's 1500 places are
		/// counted.
		/// </summary>
		public int OpenCapacity()
		{
			int result = 0;
			for (int i = 0; i < BlockCount; i++)
			{
				// Each Get call resolves its property by reflection, so one loop makes up to 36
				// reflective lookups.
				if (GetWeeks(i) == 0) result += GetStandings(i) + GetSeats(i);
			}
			return result;
		}

		/// <summary>
		/// Builds a property name from the block letter and the field, for example block 2 with
		/// "Seats" gives "BlockCSeats". A block outside 0 to 11 throws when BlockLetters is
		/// indexed. An unknown field name makes GetProperty return null, which then fails on
		/// GetValue or SetValue.
		/// </summary>
		private static System.Reflection.PropertyInfo BlockProperty(int block, string field) =>
			typeof(Club).GetProperty($"Block{BlockLetters[block]}{field}");

		/// <summary>
		/// The boxed value is unboxed to short, which works because BlockXStandings are short.
		/// Changing their type would make this cast throw.
		/// </summary>
		public short GetStandings(int block) =>
			(short)BlockProperty(block, "Standings").GetValue(this, null);

		/// <summary>
		/// Goes through the property setter, so the per-block change notice is raised just as with
		/// a direct assignment. The boxed value must be a short to match the property.
		/// </summary>
		public void SetStandings(int block, short value) =>
			BlockProperty(block, "Standings").SetValue(this, value, null);

		public short GetSeats(int block) =>
			(short)BlockProperty(block, "Seats").GetValue(this, null);

		public void SetSeats(int block, short value) =>
			BlockProperty(block, "Seats").SetValue(this, value, null);

		/// <summary>
		/// Unboxes to byte to match the BlockXWeeks type; OpenCapacity treats a result of 0 as an
		/// open block.
		/// </summary>
		public byte GetWeeks(int block) =>
			(byte)BlockProperty(block, "Weeks").GetValue(this, null);

		public void SetWeeks(int block, byte value) =>
			BlockProperty(block, "Weeks").SetValue(this, value, null);

		/// <summary>
		/// Tests bit number block of Roof's numeric value directly, not a named flag. Block 0
		/// checks value 1 and block 11 checks value 2048.
		/// </summary>
		public bool HasRoof(int block) => ((ushort)Roof & (1 << block)) != 0;

		/// <summary>
		/// Writes through the IsBlock{letter}Roof property, so the change goes through SetRoofFlag
		/// and raises both "Roof" and the per-block name.
		/// </summary>
		public void SetRoof(int block, bool value) =>
			typeof(Club).GetProperty($"IsBlock{BlockLetters[block]}Roof").SetValue(this, value, null);

		public int Wealth
		{
			get { return wealth; }
			set
			{
				wealth = value;
				OnPropertyChanged("Wealth");
			}
		}
		public int SponsorCash
		{
			get { return sponsorCash; }
			set
			{
				sponsorCash = value;
				OnPropertyChanged("SponsorCash");
			}
		}
		public byte SponsorPeriod
		{
			get { return sponsorPeriod; }
			set
			{
				sponsorPeriod = value;
				OnPropertyChanged("SponsorPeriod");
			}
		}
		public int EarningsAds
		{
			get { return earningsAds; }
			set
			{
				earningsAds = value;
				OnPropertyChanged("EarningsAds");
			}
		}
		public int EarningsFriendlyGames
		{
			get { return earningsFriendlyGames; }
			set
			{
				earningsFriendlyGames = value;
				OnPropertyChanged("EarningsFriendlyGames");
			}
		}
		public int EarningsLeagueGames
		{
			get { return earningsLeagueGames; }
			set
			{
				earningsLeagueGames = value;
				OnPropertyChanged("EarningsLeagueGames");
			}
		}
		public ushort PlayerCount
		{
			get { return playerCount; }
			set
			{
				// Unlike most setters here, this one raises its notice only when the count
				// actually changes.
				if (value != playerCount)
				{
					playerCount = value;
					OnPropertyChanged("PlayerCount");
				}
			}
		}
		public byte AmateurPlayerCount
		{
			get { return amateurPlayerCount; }
			set
			{
				amateurPlayerCount = value;
				OnPropertyChanged("AmateurPlayerCount");
			}
		}
		public byte TraineeACount
		{
			get { return traineeACount; }
			set
			{
				traineeACount = value;
				OnPropertyChanged("TraineeACount");
			}
		}
		public byte TraineeBCount
		{
			get { return traineeBCount; }
			set
			{
				traineeBCount = value;
				OnPropertyChanged("TraineeBCount");
			}
		}
		public byte TraineeCCount
		{
			get { return traineeCCount; }
			set
			{
				traineeCCount = value;
				OnPropertyChanged("TraineeCCount");
			}
		}
		public ushort FreeTickets
		{
			get { return freeTickets; }
			set
			{
				freeTickets = value;
				OnPropertyChanged("FreeTickets");
			}
		}
		public ushort RoadGameSupport
		{
			get { return roadGameSupport; }
			set
			{
				roadGameSupport = value;
				OnPropertyChanged("RoadGameSupport");
			}
		}
		public byte Respect
		{
			get { return respect; }
			set
			{
				respect = value;
				OnPropertyChanged("Respect");
			}
		}
		public byte Spirit
		{
			get { return spirit; }
			set
			{
				spirit = value;
				OnPropertyChanged("Spirit");
			}
		}
		public byte Will2Win
		{
			get { return will2Win; }
			set
			{
				will2Win = value;
				OnPropertyChanged("Will2Win");
			}
		}
		public byte TeamCohesion
		{
			get { return teamCohesion; }
			set
			{
				teamCohesion = value;
				OnPropertyChanged("TeamCohesion");
			}
		}
		public byte OffsideTrap
		{
			get { return offsideTrap; }
			set
			{
				offsideTrap = value;
				OnPropertyChanged("OffsideTrap");
			}
		}
		public byte AntiOffsideTrap
		{
			get { return antiOffsideTrap; }
			set
			{
				antiOffsideTrap = value;
				OnPropertyChanged("AntiOffsideTrap");
			}
		}
		public byte Pressing
		{
			get { return pressing; }
			set
			{
				pressing = value;
				OnPropertyChanged("Pressing");
			}
		}
		public ushort TeamSkills
		{
			get { return teamSkills; }
			set
			{
				// The four skill properties are sliced out of this word, so each of their names is
				// raised as well, to refresh anything bound to them.
				teamSkills = value;
				OnPropertyChanged("TeamSkills");
				// derived
				OnPropertyChanged("FreeKicks");
				OnPropertyChanged("Corners");
				OnPropertyChanged("ThrowIns");
				OnPropertyChanged("DirtyTricks");
			}
		}
		/// <summary>
		/// Layout of teamSkills: free kicks in bits 0-2, corners in 3-5, throw-ins in 6-8, dirty
		/// tricks in 12-14. No named skill here uses bits 9-11 or bit 15.
		/// </summary>
		public const byte MaxTeamSkill = 5;
		public byte FreeKicks
		{
			get { return Skill(0); }
			set { SetSkill(0, value, "FreeKicks"); }
		}
		public byte Corners
		{
			get { return Skill(3); }
			set { SetSkill(3, value, "Corners"); }
		}
		public byte ThrowIns
		{
			get { return Skill(6); }
			set { SetSkill(6, value, "ThrowIns"); }
		}
		public byte DirtyTricks
		{
			get { return Skill(12); }
			set { SetSkill(12, value, "DirtyTricks"); }
		}

		// An unsigned 3-bit integer, ranging from 0 to MaxTeamSkill.
		private byte Skill(int shift) => (byte)((teamSkills >> shift) & 0x7);

		/// <summary>
		/// Clears the three bits at shift, then ORs in the clamped value. Example: teamSkills 0,
		/// Corners set to 7: Math.Min gives 5, and 5 shifted by 3 is 40, so teamSkills becomes 40
		/// while FreeKicks still reads 0.
		/// </summary>
		private void SetSkill(int shift, byte value, string name)
		{
			// Writes the field rather than the TeamSkills property, so only the skill's own name
			// is raised, not "TeamSkills".
			teamSkills = (ushort)((teamSkills & ~(0x7 << shift)) | Math.Min(value, (byte)MaxTeamSkill) << shift);
			OnPropertyChanged(name);
		}

		/// <summary>
		/// Co trainer id
		/// </summary>
		public ushort CoTrainerId
		{
			get { return coTrainerId; }
			set
			{
				// An id of 0 is what HasCoTrainer reads as no co-trainer, so both names are raised
				// on every write.
				coTrainerId = value;
				OnPropertyChanged("CoTrainerId");
				OnPropertyChanged("HasCoTrainer");
			}
		}
		public bool HasCoTrainer => coTrainerId != 0;

		public string CoTrainerFirstname
		{
			get { return coTrainerFirstname; }
			set
			{
				coTrainerFirstname = value;
				OnPropertyChanged("CoTrainerFirstname");
			}
		}
		public string CoTrainerLastname
		{
			get { return coTrainerLastname; }
			set
			{
				coTrainerLastname = value;
				OnPropertyChanged("CoTrainerLastname");
			}
		}
		public byte CoTrainerCompetence
		{
			get { return coTrainerCompetence; }
			set
			{
				coTrainerCompetence = value;
				OnPropertyChanged("CoTrainerCompetence");
			}
		}
		public byte CoTrainerContract
		{
			get { return coTrainerContract; }
			set
			{
				coTrainerContract = value;
				OnPropertyChanged("CoTrainerContract");
			}
		}
		public int CoTrainerSalary
		{
			get { return coTrainerSalary; }
			set
			{
				coTrainerSalary = value;
				OnPropertyChanged("CoTrainerSalary");
			}
		}
		/// <summary>
		/// Goalkeeper coach id
		/// </summary>
		public ushort GoalkeeperCoachId
		{
			get { return goalkeeperCoachId; }
			set
			{
				// As with the co-trainer, an id of 0 means HasGoalkeeperCoach is false, and both
				// names are raised.
				goalkeeperCoachId = value;
				OnPropertyChanged("GoalkeeperCoachId");
				OnPropertyChanged("HasGoalkeeperCoach");
			}
		}
		public bool HasGoalkeeperCoach => goalkeeperCoachId != 0;

		public string GoalkeeperCoachFirstname
		{
			get { return goalkeeperCoachFirstname; }
			set
			{
				goalkeeperCoachFirstname = value;
				OnPropertyChanged("GoalkeeperCoachFirstname");
			}
		}
		public string GoalkeeperCoachLastname
		{
			get { return goalkeeperCoachLastname; }
			set
			{
				goalkeeperCoachLastname = value;
				OnPropertyChanged("GoalkeeperCoachLastname");
			}
		}
		public byte GoalkeeperCoachCompetence
		{
			get { return goalkeeperCoachCompetence; }
			set
			{
				goalkeeperCoachCompetence = value;
				OnPropertyChanged("GoalkeeperCoachCompetence");
			}
		}
		public byte GoalkeeperCoachContract
		{
			get { return goalkeeperCoachContract; }
			set
			{
				goalkeeperCoachContract = value;
				OnPropertyChanged("GoalkeeperCoachContract");
			}
		}
		public int GoalkeeperCoachSalary
		{
			get { return goalkeeperCoachSalary; }
			set
			{
				goalkeeperCoachSalary = value;
				OnPropertyChanged("GoalkeeperCoachSalary");
			}
		}

		/// <summary>
		/// Get-only: the list instance stays for the life of the club, and callers add or remove
		/// items on it. Investments below works the same way.
		/// </summary>
		public BindingList<ClubLoan> Loans { get; } = new BindingList<ClubLoan>();

		/// <summary>
		/// Sized to one slot per entry in ClubInvestment.KindNames. The whole array can be
		/// replaced, and neither that nor an element write raises a notice.
		/// </summary>
		public int[] InvestmentIndices { get; set; } = new int[ClubInvestment.KindNames.Length];

		public BindingList<ClubInvestment> Investments { get; } = new BindingList<ClubInvestment>();

		public bool HasRecord
		{
			get => hasRecord;
			set
			{
				hasRecord = value;
				OnPropertyChanged(nameof(HasRecord));
			}
		}

		// Administration
		public string ShortName
		{
			get { return shortName; }
			// Cut to ShortNameLength: "ABCD" is stored as "ABC", and null becomes an empty string.
			set { SetText(ref shortName, value, ShortNameLength, "ShortName"); }
		}
		public string Chant
		{
			get { return chant; }
			set { SetText(ref chant, value, FanTextLength, "Chant"); }
		}
		public string FanName
		{
			get { return fanName; }
			set { SetText(ref fanName, value, FanTextLength, "FanName"); }
		}
		public string Town
		{
			get { return town; }
			set { SetText(ref town, value, TownLength, "Town"); }
		}
		public ClubEnums.Article Article
		{
			get { return article; }
			set
			{
				article = value;
				OnPropertyChanged(nameof(Article));
			}
		}
		public ClubEnums.Preposition Preposition
		{
			get { return preposition; }
			set
			{
				preposition = value;
				OnPropertyChanged(nameof(Preposition));
			}
		}
		public ClubEnums.FanTurnout FanTurnout
		{
			get { return fanTurnout; }
			set
			{
				fanTurnout = value;
				OnPropertyChanged(nameof(FanTurnout));
			}
		}
		public ClubEnums.FanType FanType
		{
			get { return fanType; }
			set
			{
				fanType = value;
				OnPropertyChanged(nameof(FanType));
			}
		}
		public ClubEnums.Board Board
		{
			get { return board; }
			set
			{
				board = value;
				OnPropertyChanged(nameof(Board));
			}
		}
		public short StandingPrice
		{
			get { return standingPrice; }
			set
			{
				standingPrice = value;
				OnPropertyChanged(nameof(StandingPrice));
			}
		}
		public short SeatPrice
		{
			get { return seatPrice; }
			set
			{
				seatPrice = value;
				OnPropertyChanged(nameof(SeatPrice));
			}
		}
		public byte SeasonTicketDiscount
		{
			get { return seasonTicketDiscount; }
			set
			{
				seasonTicketDiscount = value;
				OnPropertyChanged(nameof(SeasonTicketDiscount));
			}
		}
		public byte SeasonTicketQuota
		{
			get { return seasonTicketQuota; }
			set
			{
				seasonTicketQuota = value;
				OnPropertyChanged(nameof(SeasonTicketQuota));
			}
		}
		public short Security
		{
			get { return security; }
			set
			{
				security = value;
				OnPropertyChanged(nameof(Security));
			}
		}
		public byte LawFirm
		{
			get { return lawFirm; }
			set
			{
				lawFirm = value;
				OnPropertyChanged(nameof(LawFirm));
			}
		}
		public byte StatisticsDepartment
		{
			get { return statisticsDepartment; }
			set
			{
				statisticsDepartment = value;
				OnPropertyChanged(nameof(StatisticsDepartment));
			}
		}
		public bool HasComputerDepartment
		{
			get { return hasComputerDepartment; }
			set
			{
				hasComputerDepartment = value;
				OnPropertyChanged(nameof(HasComputerDepartment));
			}
		}
		public int SlushFund
		{
			get { return slushFund; }
			set
			{
				slushFund = value;
				OnPropertyChanged(nameof(SlushFund));
			}
		}
		public short SlushFundRate
		{
			get { return slushFundRate; }
			set
			{
				slushFundRate = value;
				OnPropertyChanged(nameof(SlushFundRate));
			}
		}
		public int LegalCosts
		{
			get { return legalCosts; }
			set
			{
				legalCosts = value;
				OnPropertyChanged(nameof(LegalCosts));
			}
		}
		public short OverdraftLimit
		{
			get { return overdraftLimit; }
			set
			{
				overdraftLimit = value;
				OnPropertyChanged(nameof(OverdraftLimit));
			}
		}

		public bool IsListed
		{
			get { return isListed; }
			set
			{
				isListed = value;
				OnPropertyChanged(nameof(IsListed));
			}
		}
		public short SharePrice
		{
			get { return sharePrice; }
			set
			{
				sharePrice = value;
				OnPropertyChanged(nameof(SharePrice));
			}
		}
		public int IssuedShares
		{
			get { return issuedShares; }
			set
			{
				issuedShares = value;
				OnPropertyChanged(nameof(IssuedShares));
			}
		}

		// Association
		public byte Association
		{
			get { return association; }
			set
			{
				association = value;
				OnPropertyChanged(nameof(Association));
				// derived
				OnPropertyChanged(nameof(AssociationImage));
			}
		}
		/// <summary>
		/// Indexed by the byte value of an AssociationImage stage. Each entry is a count that the
		/// AssociationImage getter maps back to the same stage: 23 gives 1, 9 gives 2, 5 gives 3, 2
		/// gives 4 and 0 gives 5. Index 0 also writes 0, which reads back as stage 5.
		/// </summary>
		private static readonly byte[] AssociationStageCounts = { 00, 23, 09, 05, 02,  0 };

		// Licence
		public byte Licence
		{
			get { return licence; }
			set
			{
				// All three properties that decode this byte are raised with it, so any of their
				// setters, which write through Licence, refreshes all of them.
				licence = value;
				OnPropertyChanged(nameof(Licence));
				OnPropertyChanged(nameof(LicenceRefused));
				OnPropertyChanged(nameof(PointDeduction));
				OnPropertyChanged(nameof(NextSeasonPointDeduction));
			}
		}

		/// <summary>
		/// Converts a deduction step to points at 3 points per step: step 2 gives 6 points, and
		/// MaxDeductionStep gives 9.
		/// </summary>
		public static int DeductionPoints(int step) => step * 3;

		public int PointDeduction
		{
			// Bits 0 and 1 of licence, so a value from 0 to 3.
			get { return licence & 3; }
			// Clamps to 0 through MaxDeductionStep and keeps every other bit. Example: licence
			// 0x84 with PointDeduction set to 5 is clamped to 3, giving 0x87; setting -2 gives
			// 0x84.
			set { Licence = (byte)((licence & ~3) | (Math.Max(0, Math.Min(MaxDeductionStep, value)) & 3)); }
		}

		public int NextSeasonPointDeduction
		{
			// Bits 2 and 3 of licence, shifted down to the range 0 to 3.
			get { return (licence >> 2) & 3; }
			// Clamps the same way, then shifts into bits 2 and 3. Setting 3 ORs in 12, and setting
			// 0 clears those bits while keeping the rest.
			set { Licence = (byte)((licence & ~12) | ((Math.Max(0, Math.Min(MaxDeductionStep, value)) & 3) << 2)); }
		}

		public bool LicenceRefused
		{
			// The refused flag is read from bit 7, the top bit of the byte.
			get { return (licence & (1 << 7)) != 0; }
			set { Licence = (byte)(value ? licence | 1 << 7 : licence & ~(1 << 7)); }
		}

		public byte Requirements
		{
			get { return requirements; }
			set
			{
				requirements = value;
				OnPropertyChanged(nameof(Requirements));
			}
		}

		/// <summary>
		/// True if any bit of the given requirement value is set in requirements.
		/// </summary>
		public bool HasRequirement(ClubEnums.Requirement requirement)
			=>  (requirements & (byte)requirement) != 0;
		/// <summary>
		/// Sets or clears the requirement bits, then writes through Requirements so the notice is
		/// raised.
		/// </summary>
		public void SetRequirement(ClubEnums.Requirement requirement, bool on)
		{
			var value = (byte)(on ? requirements | (byte)requirement : requirements & ~(byte)requirement);
			// TransferSurplus and TransferLimit exclude each other: switching one on clears the
			// other. Switching one off leaves the other as it was.
			if (on && requirement == ClubEnums.Requirement.TransferSurplus)
				value = (byte)(value & ~(byte)ClubEnums.Requirement.TransferLimit);
			if (on && requirement == ClubEnums.Requirement.TransferLimit)
				value = (byte)(value & ~(byte)ClubEnums.Requirement.TransferSurplus);
			Requirements = value;
		}

		public byte DebtLimit
		{
			get { return debtLimit; }
			set
			{
				debtLimit = value;
				OnPropertyChanged(nameof(DebtLimit));
			}
		}
		public byte SpectatorLimit
		{
			get { return spectatorLimit; }
			set
			{
				spectatorLimit = value;
				OnPropertyChanged(nameof(SpectatorLimit));
			}
		}
		public ushort SalaryLimit
		{
			get { return salaryLimit; }
			set
			{
				salaryLimit = value;
				OnPropertyChanged(nameof(SalaryLimit));
			}
		}
		public short TransferLimit
		{
			get { return transferLimit; }
			set
			{
				transferLimit = value;
				OnPropertyChanged(nameof(TransferLimit));
			}
		}
		public byte Bribery
		{
			get { return bribery; }
			set
			{
				bribery = value;
				OnPropertyChanged(nameof(Bribery));
			}
		}

		public uint ShortCamp
		{
			get { return shortCamp; }
			set
			{
				shortCamp = value;
				OnPropertyChanged(nameof(ShortCamp));
				// derived
				OnPropertyChanged(nameof(ShortCampsThisSeason));
			}
		}

		public byte ShortCampsThisSeason
		{
			// Bits 8 and 9 of shortCamp. Example: 0x105 gives 1, while bits 0 to 7 are left for
			// the other parts of the word.
			get { return (byte)(shortCamp >> 8 & 3); }
			// Clamps to 2 and rewrites only bits 8 and 9. Setting 3 stores 2 << 8, that is 0x200,
			// and goes through ShortCamp so both names are raised.
			set { ShortCamp = shortCamp & ~(3u << 8) | (uint)Math.Min(value, (byte)2) << 8; }
		}

		public byte SponsorRequests
		{
			get { return sponsorRequests; }
			set
			{
				sponsorRequests = value;
				OnPropertyChanged(nameof(SponsorRequests));
			}
		}

		public int ScoutSpending
		{
			get { return scoutSpending; }
			set
			{
				scoutSpending = value;
				OnPropertyChanged(nameof(ScoutSpending));
			}
		}

		public byte PublicImage
		{
			get { return publicImage; }
			set
			{
				publicImage = value;
				OnPropertyChanged(nameof(PublicImage));
				// derived
				OnPropertyChanged(nameof(PublicImageStage));
			}
		}
		/// <summary>
		/// Indexed by the byte value of a PublicImage stage in PublicImageStageValues. The getter
		/// maps these values as follows: 0 and 10 to VollkommenVerhasst, 20 to WenigAngesehen, 30
		/// to Neutral, 40 to RechtAngesehen and 50 to SehrBeliebt.
		/// </summary>
		private static readonly byte[] PublicImageStageValues = { 00, 10, 20, 30, 40, 50 };

		public ClubEnums.PublicImage PublicImageStage
		{
			get
			{
				// Bands: up to 14 is VollkommenVerhasst, 15 to 24 WenigAngesehen, 25 to 34
				// Neutral, 35 to 44 RechtAngesehen, and 45 or more SehrBeliebt. Example: 30 passes
				// the tests against 44 and 34, fails the one against 24, and so yields Neutral.
				return
					publicImage <= 44 ?
					publicImage <= 34 ?
					publicImage <= 24 ?
					publicImage <= 14 ? ClubEnums.PublicImage.VollkommenVerhasst :
					ClubEnums.PublicImage.WenigAngesehen :
					ClubEnums.PublicImage.Neutral :
					ClubEnums.PublicImage.RechtAngesehen :
					ClubEnums.PublicImage.SehrBeliebt;
			}
			// Writes through PublicImage, so both names are raised. An enum whose byte value is 3
			// stores 30, which the getter reads back as Neutral. A byte value above 5 throws on
			// the table index.
			set { PublicImage = PublicImageStageValues[(byte)value]; }
		}

		public ClubEnums.AssociationImage AssociationImage
		{
			get
			{
				// The low five bits hold the count, from 0 to 31; bits 5 to 7 are handled
				// separately.
				var count = association & 31;
				// Lower counts give higher stage numbers: below 2 is 5, 2 to 4 is 4, 5 to 8 is 3,
				// 9 to 22 is 2, and 23 or more is 1. Example: a count of 10 gives stage 2.
				var stage = count < 2 ? 5 : count < 5 ? 4 : count < 9 ? 3 : count < 23 ? 2 : 1;
				// If bit 5 or bit 6 is set, the stage moves one step toward 1 but never below 1.
				// Example: a count of 10 with bit 5 set gives stage 1 instead of 2.
				if ((association & (1 << 5 | 1 << 6)) != 0 && stage > 1)
					--stage;
				return (ClubEnums.AssociationImage)(byte)stage;
			}
			// Keeps only bit 7, clears bits 5 and 6, and writes the count from
			// AssociationStageCounts. Example: association 0xA3 set to stage 3 becomes 0x80 | 5 =
			// 0x85, which reads back as stage 3.
			set { Association = (byte)(association & 0x80 | AssociationStageCounts[(byte)value]); }
		}

		public byte ArchRivalId
		{
			get => archRivalId;
			set
			{
				archRivalId = value;
				OnPropertyChanged(nameof(ArchRivalId));
			}
		}
		public byte FanFriendshipId
		{
			get => fanFriendshipId;
			set
			{
				fanFriendshipId = value;
				OnPropertyChanged(nameof(FanFriendshipId));
			}
		}
		public short MapX
		{
			get => mapX;
			set
			{
				mapX = value;
				OnPropertyChanged(nameof(MapX));
			}
		}
		public short MapY
		{
			get => mapY;
			set
			{
				mapY = value;
				OnPropertyChanged(nameof(MapY));
			}
		}

		/// <summary>
		/// Two sets of three bytes each. Byte 0 of a set holds the shirt color in its low nibble
		/// and the pattern in its high nibble; byte 1 holds the shorts color and byte 2 the socks
		/// color.
		/// </summary>
		private byte[] jersey = new byte[JerseyLength];

		public byte[] Jersey
		{
			// Returns a copy, so changing the returned array does not change the club. Single
			// bytes must be changed through the Set… methods or by assigning a whole new array.
			get => (byte[])jersey.Clone();
			set
			{
				// Only arrays of exactly JerseyLength bytes are accepted; the stored array is a
				// copy of the one passed in.
				if (value == null || value.Length != JerseyLength)
					throw new ArgumentException($"A jersey has {JerseyLength} bytes.", nameof(value));

				jersey = (byte[])value.Clone();
				OnPropertyChanged(nameof(Jersey));
			}
		}

		/// <summary>
		/// The set index picks the first byte of a three-byte group, so only 0 and 1 fall inside
		/// the array. Set 2 would index byte 6 and throw.
		/// </summary>
		public ClubEnums.JerseyColor GetShirtColor(int set) =>
			(ClubEnums.JerseyColor)(byte)(jersey[set * 3] & 0xf);

		/// <summary>
		/// The pattern is the high nibble. Example: byte 0x3A gives pattern 3 and, through
		/// GetShirtColor, color 10.
		/// </summary>
		public ClubEnums.ShirtPattern GetShirtPattern(int set) =>
			(ClubEnums.ShirtPattern)(byte)(jersey[set * 3] >> 4);

		public ClubEnums.JerseyColor GetShortsColor(int set) =>
			(ClubEnums.JerseyColor)jersey[set * 3 + 1];

		public ClubEnums.JerseyColor GetSocksColor(int set) =>
			(ClubEnums.JerseyColor)jersey[set * 3 + 2];

		/// <summary>
		/// Keeps the pattern nibble and replaces the color nibble. Example: 0x3A with color 5
		/// becomes 0x35; color bits above the low four are dropped.
		/// </summary>
		public void SetShirtColor(int set, ClubEnums.JerseyColor color) =>
			SetJerseyByte(set * 3, (byte)((jersey[set * 3] & 0xf0) | ((byte)color & 0xf)));

		/// <summary>
		/// Keeps the color nibble and puts the pattern in the high nibble; the cast to byte drops
		/// pattern bits beyond the fourth.
		/// </summary>
		public void SetShirtPattern(int set, ClubEnums.ShirtPattern pattern) =>
			SetJerseyByte(set * 3, (byte)((jersey[set * 3] & 0xf) | (byte)pattern << 4));

		public void SetShortsColor(int set, ClubEnums.JerseyColor color) =>
			SetJerseyByte(set * 3 + 1, (byte)color);

		public void SetSocksColor(int set, ClubEnums.JerseyColor color) =>
			SetJerseyByte(set * 3 + 2, (byte)color);

		/// <summary>
		/// Writes the private array in place and raises "Jersey", so bound readers fetch a fresh
		/// copy through the getter.
		/// </summary>
		private void SetJerseyByte(int index, byte value)
		{
			jersey[index] = value;
			OnPropertyChanged(nameof(Jersey));
		}

		/// <summary>
		/// Turns null into an empty string and cuts the value to maxLength. Example: a 20-character
		/// Town is stored as its first 16 characters.
		/// </summary>
		private void SetText(ref string field, string value, int maxLength, string name)
		{
			string text = value == null ? string.Empty : value.Length > maxLength ? value.Substring(0, maxLength) : value;
			// The comparison is made after truncation, so a longer value whose first maxLength
			// characters match the stored text raises no notice.
			if (text == field)
				return;
			field = text;
			OnPropertyChanged(name);
		}

		public string SquadAddress
		{
			get { return squadAddress; }
			set
			{
				squadAddress = value;
				OnPropertyChanged("SquadAddress");
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// When enabled is false, the value is neither stored nor announced, and only the helper
		/// name, if given, is raised. The property setters here always call with the defaults.
		/// </summary>
		private void Setter(ClubEnums.DisplayUnit displayUnit, bool enabled = true, string helper = null)
		{
			if (enabled)
			{
				this.displayUnit = displayUnit;
				OnPropertyChanged("DisplayUnit");
			}
			if (helper != null) OnPropertyChanged(helper);
		}

		private void Setter(ClubEnums.FieldCondition fieldCondition, bool enabled = true, string helper = null)
		{
			if (enabled)
			{
				this.fieldCondition = fieldCondition;
				OnPropertyChanged("FieldCondition");
			}
			if (helper != null) OnPropertyChanged(helper);
		}

		private void Setter(ClubEnums.Roof roof, bool enabled = true, string helper = null)
		{
			if (enabled)
			{
				this.roof = roof;
				OnPropertyChanged("Roof");
			}
			if (helper != null) OnPropertyChanged(helper);
		}

		/// <summary>
		/// Sets or clears the given flag bits in roof. Clearing masks through ushort: roof 0b0101
		/// with flag 0b0001 cleared becomes 0b0100.
		/// </summary>
		private void SetRoofFlag(ClubEnums.Roof roof, bool enabled, string helper)
		{
			if (enabled)
				this.roof |= roof;
			else
				this.roof = (ClubEnums.Roof)((ushort)this.roof & ~(ushort)roof);

			// Raised on every call, even when the flag was already in the requested state.
			OnPropertyChanged("Roof");
			if (helper != null)
				OnPropertyChanged(helper);
		}

		/// <summary>
		/// False for a null player. Otherwise both the player's club country and club id must equal
		/// this club's Country and Id.
		/// </summary>
		public bool IsClubMember(Player player) =>
			player != null && player.ClubCountry == Country && player.ClubId == Id;
		#endregion
	}
}
