/*
 * Edits one club in a partial WinForms view derived from EntityView, linking text boxes, combo
 * boxes and check boxes to named properties of a Club object through a BindingSource. The
 * constructor builds the controls and the stadium, editor, budget, association, appointment and
 * live-match parts, then puts a ClubSelection over the country and club combo boxes and subscribes
 * ClubPicked to its Picked event. InitClubTabControl fills the enum and level combo boxes, creates
 * the binding source over whatever club refers to, attaches key and text handlers, and then adds
 * the bindings. Combo lists must be filled and the source created before any binding is added.
 */
namespace ObmeLia.View
{
    using ObmeLia.Model;
    using ObmeLia.Controller;
    using AnstossTrainer.Shared;
    using PlayerEnums = ObmeLia.Model.PlayerEnums;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using Appointment = ObmeLia.Controller.AppointmentPlan.Appointment;

    public partial class ClubView : EntityView
    {
        /// <summary>
        /// The Club instance that InitClubTabControl wraps in the binding source; every property
        /// name bound below is looked up on this object.
        /// </summary>
        private Club club;
        /// <summary>
        /// Links the country and club combo boxes; the constructor creates it and subscribes
        /// ClubPicked to its Picked event.
        /// </summary>
        private ClubSelection clubSelection;
        private ClubSquads.Entry chosenClub;
        /// <summary>
        /// One of several display-state flags kept next to the related controls; the
        /// showingRequirements, showingAppointments and showingLive fields below are of the same
        /// kind.
        /// </summary>
        private bool showingBlock;
        /// <summary>
        /// Holds one check box per requirement value, keyed by the enum, so each requirement has at
        /// most one check box.
        /// </summary>
        private readonly Dictionary<ClubEnums.Requirement, CheckBox> requirementInputs = new Dictionary<ClubEnums.Requirement, CheckBox>();
        /// <summary>
        /// Each check box is paired with a predicate over a Club. A list of pairs is used rather
        /// than a dictionary, so the same check box may appear more than once.
        /// </summary>
        private readonly List<KeyValuePair<CheckBox, Func<Club, bool>>> lockInputs = new List<KeyValuePair<CheckBox, Func<Club, bool>>>();
        private CoachController boardCoachController;
        /// <summary>
        /// Starts as an empty list, not null, so code can enumerate it before any appointments are
        /// loaded.
        /// </summary>
        private List<Appointment> appointments = new List<Appointment>();
        /// <summary>
        /// Nullable pair of a country and a byte; it stays null until something assigns it, so
        /// readers must check HasValue first.
        /// </summary>
        private KeyValuePair<PlayerEnums.Country, byte>? lastHumanClub = null;
        /// <summary>
        /// Has one combo box slot per bench place, sized by LiveMatch.BenchSize; each slot stays
        /// null until a combo box is stored there.
        /// </summary>
        private readonly ComboBox[] liveBenchInputs = new ComboBox[LiveMatch.BenchSize];
        /// <summary>
        /// A set, so marking the same control as changed twice leaves a single entry.
        /// </summary>
        private readonly HashSet<Control> liveChanged = new HashSet<Control>();
        private List<NationalSquads.Member> liveBenchMembers = new List<NationalSquads.Member>();

        /// <summary>
        /// The fields from here on are the controls and helpers of the form layout, plus the
        /// budget, association, appointment and live-match sections, each with its own state
        /// objects and flags.
        /// </summary>
        private IContainer components;
        private TabControl ClubTabControl;
        private TabPage GeneralTab;
        private TextBox ClubNameInput;
        private Label ClubNameLabel;
        private GroupBox ClubGeneralBox;
        private Label StadiumNameLabel;
        private TextBox StadiumNameInput;
        private GroupBox FinanceBox;
        private Label LeagueLabel;
        private TextBox LeagueInput;
        private Label FriendlyLabel;
        private TextBox FriendlyInput;
        private Label AdsLabel;
        private TextBox AdsInput;
        private ComboBox FieldCondition;
        private Label GardeningLabel;
        private CheckBox FloodlightCheckbox;
        private CheckBox HeatingCheckBox;
        private ComboBox DisplayUnit;
        private Label DisplayUnitLabel;
        private Button SaveBtn;
        private Button ReloadBtn;
        private TabPage StadiumTab;
        private StadiumPlan StadiumPlanView;
        private TabPage IdentityTab;
        private TabPage MapTab;
        private ClubMap ClubMapView;
        private TabPage JerseyTab;
        private JerseyView JerseyEditor;
        private Label FanTypeLabel;
        private ComboBox FanTypeInput;
        private Label ShortNameLabel;
        private TextBox ShortNameInput;
        private Label ChantLabel;
        private TextBox ChantInput;
        private Label FanNameLabel;
        private TextBox FanNameInput;
        private Label TownLabel;
        private TextBox TownInput;
        private Label ArticleLabel;
        private ComboBox ArticleInput;
        private Label PrepositionLabel;
        private ComboBox PrepositionInput;
        private GroupBox ClubIdentityBox;
        private Label FanTurnoutLabel;
        private ComboBox FanTurnoutInput;
        private Label BoardLabel;
        private ComboBox BoardInput;
        private GroupBox BoardBox;
        private Label AssociationLabel;
        private ComboBox AssociationInput;
        private Label PublicImageLabel;
        private ComboBox PublicImageInput;
        private Label ManagerLabel;
        private Label ManagerValue;
        private Label BoardTrustLabel;
        private TextBox BoardTrustInput;
        private Label ArchRivalLabel;
        private ComboBox ArchRivalInput;
        private Label FanFriendshipLabel;
        private ComboBox FanFriendshipInput;
        private GroupBox FansBox;
        private Label MapXLabel;
        private TextBox MapXInput;
        private Label MapYLabel;
        private TextBox MapYInput;
        private Panel MapLegendOwnSwatch;
        private Label MapLegendOwnLabel;
        private Panel MapLegendRivalSwatch;
        private Label MapLegendRivalLabel;
        private Panel MapLegendFriendSwatch;
        private Label MapLegendFriendLabel;
        private GroupBox MapLegendBox;
        private GroupBox BlockBox;
        private Label BlockStandingsLabel;
        private TextBox BlockStandingsInput;
        private Label BlockSeatsLabel;
        private TextBox BlockSeatsInput;
        private Label BlockWeeksLabel;
        private TextBox BlockWeeksInput;
        private CheckBox BlockRoofInput;
        private GroupBox LegendBox;
        private Panel LegendStandingOpenSwatch;
        private Label LegendStandingOpenLabel;
        private Label LegendStandingOpenValue;
        private Panel LegendStandingRoofedSwatch;
        private Label LegendStandingRoofedLabel;
        private Label LegendStandingRoofedValue;
        private Panel LegendSeatsOpenSwatch;
        private Label LegendSeatsOpenLabel;
        private Label LegendSeatsOpenValue;
        private Panel LegendSeatsRoofedSwatch;
        private Label LegendSeatsRoofedLabel;
        private Label LegendSeatsRoofedValue;
        private Panel LegendBoxesSwatch;
        private Label LegendBoxesLabel;
        private Label LegendBoxesValue;
        private Panel LegendNegativeSwatch;
        private Label LegendNegativeLabel;
        private Label CapacityLabel;
        private Label CapacityValue;
        private CheckBox RunningTrackCheckBox;
        private CheckBox UpperSeatsCheckBox;
        private GroupBox GrantBox;
        private Label GrantPotLabel;
        private TextBox GrantPotInput;
        private Label GrantRateLabel;
        private TextBox GrantRateInput;
        private ComboBox ClubCountryInput;
        private ComboBox ClubInput;
        private GroupBox TeamValuesBox;
        private Label SpiritLabel;
        private TextBox SpiritInput;
        private Label Will2WinLabel;
        private TextBox Will2WinInput;
        private Label RespectLabel;
        private TextBox RespectInput;
        private Label TeamCohesionLabel;
        private TextBox TeamCohesionInput;
        private Label WealthLabel;
        private TextBox WealthInput;
        private Label RoadGameSupportLabel;
        private TextBox RoadGameSupportInput;
        private Label FreeTicketsLabel;
        private TextBox FreeTicketsInput;
        private Label SponsorPeriodLabel;
        private TextBox SponsorPeriod;
        private Label SponsorLabel;
        private TextBox SponsorInput;
        private TabPage TacticsTab;
        private GroupBox TacticsBox;
        private Label OffsideTrapLabel;
        private TextBox OffsideTrapInput;
        private Label AntiOffsideTrapLabel;
        private ComboBox AntiOffsideTrapInput;
        private Label PressingLabel;
        private ComboBox PressingInput;
        private Label DirtyTricksLabel;
        private ComboBox DirtyTricksInput;
        private Label ThrowInsLabel;
        private ComboBox ThrowInsInput;
        private Label FreeKicksLabel;
        private ComboBox FreeKicksInput;
        private Label CornersLabel;
        private ComboBox CornersInput;
        private GroupBox StaffBox;
        private Label CoTrainerHeader;
        private Label GoalkeeperCoachHeader;
        private Label StaffNameLabel;
        private TextBox CoTrainerFirstnameInput;
        private TextBox GoalkeeperCoachFirstnameInput;
        private Label StaffLastnameLabel;
        private TextBox CoTrainerLastnameInput;
        private TextBox GoalkeeperCoachLastnameInput;
        private Label StaffCompetenceLabel;
        private ComboBox CoTrainerCompetenceInput;
        private ComboBox GoalkeeperCoachCompetenceInput;
        private Label StaffContractLabel;
        private TextBox CoTrainerContractInput;
        private TextBox GoalkeeperCoachContractInput;
        private Label StaffSalaryLabel;
        private TextBox CoTrainerSalaryInput;
        private TextBox GoalkeeperCoachSalaryInput;
        private TabPage budgetTab;
        private TabPage bankTab;
        private TextBox standingPriceInput;
        private TextBox seatPriceInput;
        private TextBox seasonTicketDiscountInput;
        private TextBox seasonTicketQuotaInput;
        private TextBox securityInput;
        private TextBox legalCostsInput;
        private ComboBox lawFirmInput;
        private ComboBox statisticsInput;
        private CheckBox computerInput;
        private TextBox slushFundInput;
        private TextBox slushFundRateInput;
        private GroupBox costsBox;
        private DataGridView lawFirmFeesGrid;
        private TextBox smallStatisticsCostInput;
        private TextBox largeStatisticsCostInput;
        private TextBox computerCostInput;
        private DataGridView loansGrid;
        private DataGridView investmentsGrid;
        private DataGridView indicesGrid;
        private Button addLoanButton;
        private Button removeLoanButton;
        private Button addInvestmentButton;
        private Button removeInvestmentButton;
        private GroupBox ratesBox;
        private GroupBox stockBox;
        private TextBox depositRateInput;
        private TextBox overdraftRateInput;
        private TextBox overLimitRateInput;
        private TextBox loanRateInput;
        private TextBox callMoneyRateInput;
        private TextBox corporationTaxInput;
        private TextBox sharePriceInput;
        private TextBox overdraftLimitInput;
        private Label issuedSharesValue;
        private BindingSource ratesBindingSource;
        private BindingSource costsBindingSource;
        /// <summary>
        /// Together with gameCosts below, this is a data object kept next to the ratesBindingSource
        /// and costsBindingSource fields declared just above.
        /// </summary>
        private InterestRates interestRates;
        private GameCosts gameCosts;
        private TabPage associationTab;
        private TextBox spectatorLimitInput;
        private TextBox debtLimitInput;
        private TextBox transferSurplusInput;
        private TextBox transferLimitInput;
        private TextBox salaryLimitInput;
        private CheckBox licenceRefusedInput;
        private ComboBox pointDeductionInput;
        private ComboBox nextPointDeductionInput;
        private TextBox shortCampsInput;
        private TextBox sponsorRequestsInput;
        private TextBox scoutSpendingInput;
        private bool showingRequirements;
        private TabPage appointmentTab;
        private ListView appointmentList;
        private GroupBox appointmentBox;
        private GroupBox newAppointmentBox;
        private Button appointmentCancelButton;
        private Button appointmentMoveButton;
        private Button appointmentAddButton;
        private ComboBox appointmentMoveInput;
        private ComboBox newKindInput;
        private ComboBox newDayInput;
        private ComboBox newCampKindInput;
        private ComboBox newCampLocationInput;
        private ComboBox newOpponentCountryInput;
        private ComboBox newOpponentInput;
        private ComboBox newVenueInput;
        private ClubSelection opponentSelection;
        private TextBox newFeeInput;
        private Label appointmentStatus;
        private Control[] campInputs;
        private Control[] testMatchInputs;
        private AppointmentPlan appointmentPlan;
        private GameCalendar appointmentCalendar;
        private bool showingAppointments;
        private TabPage liveTab;
        private Label liveStatusValue;
        private TextBox liveSubstitutionsInput;
        private ComboBox liveAttitudeInput;
        private ComboBox liveHardnessInput;
        private ComboBox liveEffortInput;
        private ComboBox liveFactorInput;
        private ComboBox liveOpponentFactorInput;
        private GroupBox liveTacticsBox;
        private GroupBox liveBenchBox;
        private GroupBox liveFactorBox;
        private LiveMatch liveMatch;
        private bool showingLive;

        /// <summary>
        /// Declared internal, so only code in the same assembly can subscribe; the event field is
        /// null while no handler is attached.
        /// </summary>
        internal event Action<ClubSquads.Entry> ClubChosen;

        /// <summary>
        /// The steps must run in this order. InitializeComponent creates every control, and the
        /// ClubSelection constructor receives ClubCountryInput and ClubInput, which are null before
        /// that call.
        /// </summary>
        public ClubView(ProcessMemory memory, ProcessController controller) : base(memory, controller)
        {
            // Creates the controls declared above, so it must come before anything that reads
            // them.
            InitializeComponent();
            // The stadium and editor setup and the four Build calls run once per view, right after
            // the controls exist and before the club selection is wired.
            InitStadium();
            InitEditorSettings();
            BuildBudgetTab();
            BuildAssociationTab();
            BuildAppointmentTab();
            BuildLiveMatchTab();
            // The club selection wraps the two combo boxes and raises Picked, which ClubPicked
            // handles.
            clubSelection = new ClubSelection(ClubCountryInput, ClubInput);
            clubSelection.Picked += ClubPicked;
            // The Board-trust handlers are attached here in the constructor instead of in
            // InitClubTabControl, so they are added once per view however often the tab is set up.
            BoardTrustInput.KeyPress += NumericOnly_KeyPress;
            BoardTrustInput.TextChanged += BoardTrustMax_TextChanged;
        }

        /// <summary>
        /// Calling this twice adds every handler a second time. WinForms also refuses a second
        /// binding to the same control property, so a repeat call throws at the first
        /// DataBindings.Add.
        /// </summary>
        internal void InitClubTabControl()
        {
            // Enum.GetValues returns the members sorted by underlying value, so the list follows
            // that order. Each item is an anonymous object whose Value and Text properties must
            // match the DisplayMember and ValueMember strings set just after; renaming either side
            // breaks the display.
            DisplayUnit.DataSource = Enum.GetValues(typeof(ClubEnums.DisplayUnit)).Cast<ClubEnums.DisplayUnit>().Select(c => new { Value = c, Text = ClubEnums.GetDescription(c) }).ToList();
            DisplayUnit.DisplayMember = "Text";
            DisplayUnit.ValueMember = "Value";
            // Same pattern as DisplayUnit. The list is assigned before the SelectedValue binding
            // is added below, so the bound value can be matched to an item.
            FieldCondition.DataSource = Enum.GetValues(typeof(ClubEnums.FieldCondition)).Cast<ClubEnums.FieldCondition>().Select(c => new { Value = c, Text = ClubEnums.GetDescription(c) }).ToList();
            FieldCondition.DisplayMember = "Text";
            FieldCondition.ValueMember = "Value";
            // binding
            bindingSource = new BindingSource { DataSource = club };
            // allow digits only
            WealthInput.KeyPress += NumericOnly_KeyPress;
            // The same handler is attached to each box listed here.
            AdsInput.KeyPress += NumericOnly_KeyPress;
            FriendlyInput.KeyPress += NumericOnly_KeyPress;
            LeagueInput.KeyPress += NumericOnly_KeyPress;
            SponsorInput.KeyPress += NumericOnly_KeyPress;
            SponsorPeriod.KeyPress += NumericOnly_KeyPress;
            RespectInput.KeyPress += NumericOnly_KeyPress;
            SpiritInput.KeyPress += NumericOnly_KeyPress;
            Will2WinInput.KeyPress += NumericOnly_KeyPress;
            TeamCohesionInput.KeyPress += NumericOnly_KeyPress;
            FreeTicketsInput.KeyPress += NumericOnly_KeyPress;
            RoadGameSupportInput.KeyPress += NumericOnly_KeyPress;
            GrantPotInput.KeyPress += NumericOnly_KeyPress;
            GrantRateInput.KeyPress += NumericOnly_KeyPress;
            // limit numeric fields
            WealthInput.TextChanged += IntMaxNumber_TextChanged;
            AdsInput.TextChanged += IntMaxNumber_TextChanged;
            LeagueInput.TextChanged += IntMaxNumber_TextChanged;
            FriendlyInput.TextChanged += IntMaxNumber_TextChanged;
            SponsorInput.TextChanged += IntMaxNumber_TextChanged;
            SponsorPeriod.TextChanged += ByteMax255_TextChanged;
            RespectInput.TextChanged += ByteMax255_TextChanged;
            SpiritInput.TextChanged += ByteMax255_TextChanged;
            Will2WinInput.TextChanged += ByteMax255_TextChanged;
            TeamCohesionInput.TextChanged += ByteMax255_TextChanged;
            FreeTicketsInput.TextChanged += UshortMaxNumber_TextChanged;
            RoadGameSupportInput.TextChanged += UshortMaxNumber_TextChanged;
            GrantPotInput.TextChanged += IntMaxNumber_TextChanged;
            // GrantRate is the only field here that uses the Int16 range handler.
            GrantRateInput.TextChanged += Int16Range_TextChanged;
            // bind
            ClubNameInput.DataBindings.Add("Text", bindingSource, "ClubName");
            StadiumNameInput.DataBindings.Add("Text", bindingSource, "StadiumName");
            // SelectedValue binding only works because DisplayUnit's list was filled above with
            // items whose Value holds the enum member.
            DisplayUnit.DataBindings.Add("SelectedValue", bindingSource, "DisplayUnit");
            FieldCondition.DataBindings.Add("SelectedValue", bindingSource, "FieldCondition");
            // The four Checked bindings link each check box to one boolean-style Club property.
            HeatingCheckBox.DataBindings.Add("Checked", bindingSource, "HasGrassHeating");
            FloodlightCheckbox.DataBindings.Add("Checked", bindingSource, "HasFloodLight");
            RunningTrackCheckBox.DataBindings.Add("Checked", bindingSource, "HasRunningTrack");
            UpperSeatsCheckBox.DataBindings.Add("Checked", bindingSource, "HasUpperSeats");
            WealthInput.DataBindings.Add("Text", bindingSource, "Wealth");
            LeagueInput.DataBindings.Add("Text", bindingSource, "EarningsLeagueGames");
            FriendlyInput.DataBindings.Add("Text", bindingSource, "EarningsFriendlyGames");
            AdsInput.DataBindings.Add("Text", bindingSource, "EarningsAds");
            SponsorInput.DataBindings.Add("Text", bindingSource, "SponsorCash");
            SponsorPeriod.DataBindings.Add("Text", bindingSource, "SponsorPeriod");
            GrantPotInput.DataBindings.Add("Text", bindingSource, "GrantPot");
            GrantRateInput.DataBindings.Add("Text", bindingSource, "GrantRate");
            RespectInput.DataBindings.Add("Text", bindingSource, "Respect");
            SpiritInput.DataBindings.Add("Text", bindingSource, "Spirit");
            Will2WinInput.DataBindings.Add("Text", bindingSource, "Will2Win");
            TeamCohesionInput.DataBindings.Add("Text", bindingSource, "TeamCohesion");
            // team
            OffsideTrapInput.KeyPress += NumericOnly_KeyPress;
            OffsideTrapInput.TextChanged += ByteMax255_TextChanged;
            OffsideTrapInput.DataBindings.Add("Text", bindingSource, "OffsideTrap");
            // Each call fills the combo with the allowed levels and then binds SelectedValue to
            // the named property.
            BindTeamSkill(AntiOffsideTrapInput, "AntiOffsideTrap");
            BindTeamSkill(PressingInput, "Pressing");
            BindTeamSkill(DirtyTricksInput, "DirtyTricks");
            BindTeamSkill(ThrowInsInput, "ThrowIns");
            BindTeamSkill(FreeKicksInput, "FreeKicks");
            BindTeamSkill(CornersInput, "Corners");
            // staff
            CoTrainerFirstnameInput.DataBindings.Add("Text", bindingSource, "CoTrainerFirstname");
            CoTrainerLastnameInput.DataBindings.Add("Text", bindingSource, "CoTrainerLastname");
            // Settings.MaxStaffCompetence sets how many levels the combo lists, from 0 to that
            // value inclusive.
            BindLevels(CoTrainerCompetenceInput, "CoTrainerCompetence", Settings.MaxStaffCompetence);
            BindStaffNumber(CoTrainerContractInput, "CoTrainerContract", ByteMax255_TextChanged);
            BindStaffNumber(CoTrainerSalaryInput, "CoTrainerSalary", IntMaxNumber_TextChanged);
            GoalkeeperCoachFirstnameInput.DataBindings.Add("Text", bindingSource, "GoalkeeperCoachFirstname");
            GoalkeeperCoachLastnameInput.DataBindings.Add("Text", bindingSource, "GoalkeeperCoachLastname");
            BindLevels(GoalkeeperCoachCompetenceInput, "GoalkeeperCoachCompetence", Settings.MaxStaffCompetence);
            BindStaffNumber(GoalkeeperCoachContractInput, "GoalkeeperCoachContract", ByteMax255_TextChanged);
            BindStaffNumber(GoalkeeperCoachSalaryInput, "GoalkeeperCoachSalary", IntMaxNumber_TextChanged);
            // Each of the five co-trainer inputs gets its own Enabled binding to HasCoTrainer, so
            // all of them switch on or off together when that property changes.
            foreach (Control input in new Control[] { CoTrainerFirstnameInput, CoTrainerLastnameInput, CoTrainerCompetenceInput, CoTrainerContractInput, CoTrainerSalaryInput })
            {
                input.DataBindings.Add("Enabled", bindingSource, "HasCoTrainer");
            }
            // The same rule applies to the goalkeeper coach: all five inputs follow
            // HasGoalkeeperCoach.
            foreach (Control input in new Control[] { GoalkeeperCoachFirstnameInput, GoalkeeperCoachLastnameInput, GoalkeeperCoachCompetenceInput, GoalkeeperCoachContractInput, GoalkeeperCoachSalaryInput })
            {
                input.DataBindings.Add("Enabled", bindingSource, "HasGoalkeeperCoach");
            }
            // fans
            FreeTicketsInput.DataBindings.Add("Text", bindingSource, "FreeTickets");
            RoadGameSupportInput.DataBindings.Add("Text", bindingSource, "RoadGameSupport");
            ShortNameInput.DataBindings.Add("Text", bindingSource, "ShortName");
            ChantInput.DataBindings.Add("Text", bindingSource, "Chant");
            FanNameInput.DataBindings.Add("Text", bindingSource, "FanName");
            TownInput.DataBindings.Add("Text", bindingSource, "Town");
            ArticleInput.DataBindings.Add("SelectedValue", bindingSource, "Article");
            PrepositionInput.DataBindings.Add("SelectedValue", bindingSource, "Preposition");
            FanTurnoutInput.DataBindings.Add("SelectedValue", bindingSource, "FanTurnout");
            FanTypeInput.DataBindings.Add("SelectedValue", bindingSource, "FanType");
            BoardInput.DataBindings.Add("SelectedValue", bindingSource, "Board");
            AssociationInput.DataBindings.Add("SelectedValue", bindingSource, "AssociationImage");
            PublicImageInput.DataBindings.Add("SelectedValue", bindingSource, "PublicImageStage");
            // These four calls run after the binding source exists and the main bindings are in
            // place.
            ShowStadium();
            ShowEditorSettings();
            BindBudget();
            BindAssociation();
        }

        /// <summary>
        /// A shortcut for BindLevels that uses Club.MaxTeamSkill as the highest level.
        /// </summary>
        private void BindTeamSkill(ComboBox input, string property)
        {
            BindLevels(input, property, Club.MaxTeamSkill);
        }

        /// <summary>
        /// Lists every level from 0 to max inclusive. max + 1 is computed as an int, so max 255
        /// gives 256 entries without wrapping. For example, max 3 gives items 0, 1, 2 and 3, shown
        /// as "0" to "3". Each value is cast back to byte, so SelectedValue has the same type as a
        /// byte property.
        /// </summary>
        private void BindLevels(ComboBox input, string property, byte max)
        {
            // The list must be in place before the binding below, or the bound value has no item
            // to select.
            input.DataSource = Enumerable.Range(0, max + 1).Select(i => new { Value = (byte)i, Text = i.ToString() }).ToList();
            input.DisplayMember = "Text";
            input.ValueMember = "Value";
            // Binds the selected level to the named property on the shared binding source, so
            // bindingSource must already be set when this is called.
            input.DataBindings.Add("SelectedValue", bindingSource, property);
        }

        /// <summary>
        /// The caller passes the TextChanged handler, so each staff field picks its own limit:
        /// contracts use the byte handler and salaries the int handler.
        /// </summary>
        private void BindStaffNumber(TextBox input, string property, EventHandler limit)
        {
            // Handlers are attached before the binding is added, matching the order used for the
            // other numeric fields.
            input.KeyPress += NumericOnly_KeyPress;
            input.TextChanged += limit;
            input.DataBindings.Add("Text", bindingSource, property);
        }
    }
}
