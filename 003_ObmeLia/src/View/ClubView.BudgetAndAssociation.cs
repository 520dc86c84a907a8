/*
 * Builds the club editor's budget, bank and association tabs out of small layout helpers, binds
 * their inputs to the current club through bindingSource, and binds the rate and cost inputs to
 * the game's global settings. BuildBudgetTab must run before BindBudget, because the bindings
 * attach to the controls it creates. ShowBudget refreshes the loan and investment grids from the
 * club. When the game is running, ShowBudget also reads the interest rates and costs from Memory
 * into the interestRates and gameCosts fields. SaveRates writes those same objects back. The
 * association tab's checkboxes write straight into the club, but not while showingRequirements or
 * showingBlock is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObmeLia.Controller;
using ObmeLia.Model;

namespace ObmeLia.View
{
	public partial class ClubView : EntityView
	{
		private static Label AddLabel(Control box, string text, int x, int y)
		{
			// The label sits 3 pixels below the given y, so its text lines up with a 20-pixel-high
			// input placed at the same y.
			var label = new Label { AutoSize = true, Location = new Point(x, y + 3), Text = text };
			box.Controls.Add(label);
			return label;
		}

		/// <summary>
		/// Places a caption at labelX and a right-aligned text box at inputX, both on row y, and
		/// returns the box so the caller can store and bind it.
		/// </summary>
		private static TextBox AddInput(Control box, string label, int labelX, int inputX, int y, int width)
		{
			AddLabel(box, label, labelX, y);
			var input = new TextBox { Location = new Point(inputX, y), Size = new Size(width, 20), TextAlign = HorizontalAlignment.Right };
			box.Controls.Add(input);
			return input;
		}

		private static ComboBox AddChoice(Control box, string label, int y, string[] items)
		{
			AddLabel(box, label, 7, y);
			var input = new ComboBox
			{
				DropDownStyle = ComboBoxStyle.DropDownList,
				Location = new Point(110, y),
				Size = new Size(170, 21),
				DataSource = items.Select((text, value) => new { Value = (byte) value, Text = text}).ToList(),
				DisplayMember = "Text",
				ValueMember = "Value"
			};
			box.Controls.Add(input);
			return input;
		}

		/// <summary>
		/// Docked data grid for the tabular areas of the tabs. When a committed
		/// value overflows the column's type, the type's limit (signed by the
		/// entered text) is filled in instead of showing an error dialog.
		/// </summary>
		private static DataGridView AddGrid(Control box, bool autoColumns = true)
		{
			var grid = new DataGridView
			{
				Dock = DockStyle.Fill,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				RowHeadersVisible = false,
				AutoGenerateColumns = autoColumns,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
				BackgroundColor = SystemColors.Window
			};
			grid.DataError += (s, e) =>
			{
				// The grid's own error dialog is suppressed, and the edit is not held open, so
				// every data error ends in the cancelled edit below.
				e.ThrowException = false;
				e.Cancel = false;
				// The typed text is read before CancelEdit, because cancelling discards the
				// editing control's text that the sign check needs.
				var text = grid.EditingControl?.Text ?? "";
				// A leading minus, ignoring spaces, picks the lower limit. For example, "-40000"
				// in a short column gives -32768.
				object limit = OverflowLimit(grid.Columns[e.ColumnIndex].ValueType, text.TrimStart().StartsWith("-"));
				grid.CancelEdit();
				// Only a FormatException that wraps an OverflowException, in a column type that
				// OverflowLimit knows, replaces the value. Any other error just reverts the cell.
				// The row check skips errors raised outside a data row.
				if (e.Exception is FormatException && e.Exception.InnerException is OverflowException && limit != null && e.RowIndex >= 0)
				{
					grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = limit;
				}
			};
			box.Controls.Add(grid);
			return grid;
		}

		/// <summary>
		/// Returns the lower limit for a negative entry and the upper limit otherwise. For byte, a
		/// negative entry gives 0, since byte has no negative values. Types other than int, short,
		/// byte and decimal give null, which leaves the reverted value in place.
		/// </summary>
		internal static object OverflowLimit(Type valueType, bool negative)
		{
			if (valueType == typeof(int))
			{
				return negative ? int.MinValue : int.MaxValue;
			}
			if (valueType == typeof(short))
			{
				return negative ? short.MinValue : short.MaxValue;
			}
			if (valueType == typeof(byte))
			{
				return negative ? (byte) 0 : byte.MaxValue;
			}
			if (valueType == typeof(decimal))
			{
				return negative ? decimal.MinValue : decimal.MaxValue;
			}
			return null;
		}

		private void BuildBudgetTab()
		{
			budgetTab = new TabPage { Text = "Kalkulation", UseVisualStyleBackColor = true, AutoScroll = true, Padding = new Padding(3) };
			var calculationBox = new GroupBox { Text = "Kalkulation", Location = new Point(6, 6), Size = new Size(288, 262) };
			// All five inputs in this group share one column layout: captions at x 7 and 60-pixel
			// boxes at x 220, spaced 26 pixels apart.
			standingPriceInput = AddInput(calculationBox, "Stehplatz (DM)", 7, 220, 20, 60);
			seatPriceInput = AddInput(calculationBox, "Sitzplatz (DM)", 7, 220, 46, 60);
			seasonTicketDiscountInput = AddInput(calculationBox, "Dauerkarten-Rabatt (%)", 7, 220, 72, 60);
			seasonTicketQuotaInput = AddInput(calculationBox, "Dauerkarten-Kontingent (%)", 7, 220, 98, 60);
			securityInput = AddInput(calculationBox, "Sicherheit (%)", 7, 220, 124, 60);
			lawFirmInput = AddChoice(calculationBox, "Rechtsanwälte", 152, GameRates.LawFirmNames);
			legalCostsInput = AddInput(calculationBox, "Anwaltskosten der Saison (DM)", 7, 180, 180, 100);
			statisticsInput = AddChoice(calculationBox, "Statistikabteilung", 208, StatisticsNames);
			computerInput = new CheckBox { Text = "Computerabteilung (NORACSA)", Location = new Point(10, 236), AutoSize = true };
			calculationBox.Controls.Add(computerInput);

			var slushFundBox = new GroupBox { Text = "Schwarze Kasse", Location = new Point(6, 272), Size = new Size(288, 70) };
			slushFundInput = AddInput(slushFundBox, "Stand (DM)", 7, 180, 18, 100);
			slushFundRateInput = AddInput(slushFundBox, "Abzweigung (Promille)", 7, 237, 43, 43);

			// The costs box is kept in a field so that ShowBudget can disable it when no game
			// costs have been read.
			costsBox = new GroupBox { Text = "Kosten für alle Vereine (bis Spielneustart)", Location = new Point(300, 6), Size = new Size(280, 236) };
			var lawFirmFees = new Panel { Location = new Point(6, 18), Size = new Size(268, 132) };
			costsBox.Controls.Add(lawFirmFees);
			// This grid generates its columns from whatever ShowBudget assigns, here the LawFirms
			// list of the read costs.
			lawFirmFeesGrid = AddGrid(lawFirmFees);
			smallStatisticsCostInput = AddInput(costsBox, "Rentner mit PC (DM)", 7, 175, 156, 95);
			largeStatisticsCostInput = AddInput(costsBox, "Chefstatistiker (DM)", 7, 175, 182, 95);
			computerCostInput = AddInput(costsBox, "NORACSA (DM)", 7, 175, 208, 95);

			budgetTab.Controls.AddRange(new Control[] { calculationBox, slushFundBox, costsBox });
			ClubTabControl.Controls.Add(budgetTab);

			bankTab = new TabPage { Text = "Bank & Börse", UseVisualStyleBackColor = true, AutoScroll = true, Padding = new Padding(3) };

			// Credits and investments
			var loansBox = new GroupBox { Text = "Kredite", Location = new Point(6, 6), Size = new Size(288, 165) };
			var loansPanel = new Panel { Location = new Point(6, 18), Size = new Size(276, 112) };
			loansBox.Controls.Add(loansPanel);
			// The columns are defined by hand so that the loan term can be a combo box and each
			// column can have its own header and width.
			loansGrid = AddGrid(loansPanel, autoColumns: false);
			loansGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Betrag", DataPropertyName = nameof(ClubLoan.Amount), FillWeight = 130 });
			loansGrid.Columns.Add(new DataGridViewComboBoxColumn
			{
				HeaderText = "Laufzeit",
				DataPropertyName = nameof(ClubLoan.Term),
				DataSource = ClubLoan.TermYears.Select((years, term) => new { Value = (byte) term, Text = years == 1 ? "1 Jahr" : $"{years} Jahre" }).ToList(),
				DisplayMember = "Text",
				ValueMember = "Value",
				DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox
			});
			loansGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Zins (%)", DataPropertyName = nameof(ClubLoan.Rate), FillWeight = 70 });
			loansGrid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Kündbar", DataPropertyName = nameof(ClubLoan.Cancellable), FillWeight = 70 });
			addLoanButton = new Button { Text = "Neuer Kredit", Location = new Point(6, 135), Size = new Size(130, 23) };
			removeLoanButton = new Button { Text = "Kredit tilgen", Location = new Point(146, 135), Size = new Size(136, 23) };
			addLoanButton.Click += (s, e) => { AddLoan(); };
			removeLoanButton.Click += (s, e) => { RemoveLoan(); };
			loansBox.Controls.AddRange(new Control[] { addLoanButton, removeLoanButton });

			var investmentsBox = new GroupBox { Text = "Geldanlagen", Location = new Point(6, 175), Size = new Size(288, 167) };
			var investmentsPanel = new Panel { Location = new Point(6, 18), Size = new Size(276, 114) };
			investmentsBox.Controls.Add(investmentsPanel);
			investmentsGrid = AddGrid(investmentsPanel, autoColumns: false);
			investmentsGrid.Columns.Add(new DataGridViewComboBoxColumn
			{
				HeaderText = "Art",
				DataPropertyName = nameof(ClubInvestment.Kind),
				FillWeight = 140,
				DataSource = ClubInvestment.KindNames.Select((text, value) => new { Value = (byte) value, Text = text}).ToList(),
				DisplayMember = "Text",
				ValueMember = "Value",
				DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox
			});
			investmentsGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Einlage", DataPropertyName = nameof(ClubInvestment.Principal) });
			investmentsGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Wert", DataPropertyName = nameof(ClubInvestment.Value) });
			addInvestmentButton = new Button { Text = "Neue Anlage", Location = new Point(6, 137), Size = new Size(130, 23) };
			removeInvestmentButton = new Button { Text = "Anlage auflösen", Location = new Point(146, 137), Size = new Size(136, 23) };
			addInvestmentButton.Click += (s, e) => { AddInvestment(); };
			removeInvestmentButton.Click += (s, e) => { RemoveInvestment(); };
			investmentsBox.Controls.AddRange(new Control[] { addInvestmentButton, removeInvestmentButton });

			// Interest rates and bank parameters (global, like the other budget settings)
			ratesBox = new GroupBox { Text = "Zinssätze in % (alle Vereine)", Location = new Point(300, 6), Size = new Size(280, 99) };
			depositRateInput = AddInput(ratesBox, "Guthaben", 7, 85, 20, 45);
			overdraftRateInput = AddInput(ratesBox, "Dispo", 7, 85, 46, 45);
			overLimitRateInput = AddInput(ratesBox, "Überziehung", 7, 85, 72, 45);
			loanRateInput = AddInput(ratesBox, "Kredite", 140, 228, 20, 45);
			callMoneyRateInput = AddInput(ratesBox, "Tagesgeld", 140, 228, 46, 45);
			corporationTaxInput = AddInput(ratesBox, "Körperschaftst.", 140, 228, 72, 45);

			var indicesBox = new GroupBox { Text = "Anlage-Anbieter (alle Vereine)", Location = new Point(300, 109), Size = new Size(280, 140) };
			indicesGrid = AddGrid(indicesBox);

			stockBox = new GroupBox { Text = "Börse und Dispo", Location = new Point(300, 253), Size = new Size(280, 89) };
			sharePriceInput = AddInput(stockBox, "Aktienkurs (DM)", 7, 200, 18, 70);
			AddLabel(stockBox, "Ausgegebene Aktien", 7, 41);
			// A read-only label, not an input: ShowBudget fills it with the issued share count, or
			// "-" when the club is not listed.
			issuedSharesValue = new Label { AutoSize = false, TextAlign = ContentAlignment.MiddleRight, Location = new Point(150, 44), Size = new Size(120, 13), Text = "-" };
			stockBox.Controls.Add(issuedSharesValue);
			overdraftLimitInput = AddInput(stockBox, "Dispo (x 100.000 DM)", 7, 200, 62, 70);

			bankTab.Controls.AddRange(new Control[] { loansBox, investmentsBox, ratesBox, indicesBox, stockBox });
			ClubTabControl.Controls.Add(bankTab);

			// Inputs are grouped by the TextChanged handler they share. Each group also gets the
			// same numeric keypress filter.
			foreach (var input in new[] { standingPriceInput, seatPriceInput, securityInput, slushFundRateInput, sharePriceInput, overdraftLimitInput })
			{
				input.KeyPress += NumericOnly_KeyPress;
				input.TextChanged += Int16Range_TextChanged;
			}
			foreach (var input in new[] { seasonTicketDiscountInput, seasonTicketQuotaInput })
			{
				input.KeyPress += NumericOnly_KeyPress;
				input.TextChanged += ByteMax255_TextChanged;
			}
			foreach (var input in new[] { slushFundInput, legalCostsInput, smallStatisticsCostInput, largeStatisticsCostInput, computerCostInput })
			{
				input.KeyPress += NumericOnly_KeyPress;
				input.TextChanged += IntMaxNumber_TextChanged;
			}
		}

		private void BindBudget()
		{
			// Club fields are bound through bindingSource, so switching its current item switches
			// every field at once.
			standingPriceInput.DataBindings.Add("Text", bindingSource, "StandingPrice");
			seatPriceInput.DataBindings.Add("Text", bindingSource, "SeatPrice");
			seasonTicketDiscountInput.DataBindings.Add("Text", bindingSource, "SeasonTicketDiscount");
			seasonTicketQuotaInput.DataBindings.Add("Text", bindingSource, "SeasonTicketQuota");
			securityInput.DataBindings.Add("Text", bindingSource, "Security");
			lawFirmInput.DataBindings.Add("SelectedValue", bindingSource, "LawFirm");
			legalCostsInput.DataBindings.Add("Text", bindingSource, "LegalCosts");
			statisticsInput.DataBindings.Add("SelectedValue", bindingSource, "StatisticsDepartment");
			// OnPropertyChanged makes a change to the check box reach the club immediately,
			// instead of waiting until the control is validated as with the other bindings.
			computerInput.DataBindings.Add("Checked", bindingSource, "HasComputerDepartment", false, DataSourceUpdateMode.OnPropertyChanged);
			slushFundInput.DataBindings.Add("Text", bindingSource, "SlushFund");
			slushFundRateInput.DataBindings.Add("Text", bindingSource, "SlushFundRate");
			sharePriceInput.DataBindings.Add("Text", bindingSource, "SharePrice");
			// The share price can only be edited while the bound club reports IsListed.
			sharePriceInput.DataBindings.Add("Enabled", bindingSource, "IsListed");
			overdraftLimitInput.DataBindings.Add("Text", bindingSource, "OverdraftLimit");

			// Starting with the type as data source lets the bindings be created before any rates
			// have been read. ShowBudget later swaps in the read object, or restores the type when
			// there is none.
			ratesBindingSource = new BindingSource { DataSource = typeof(InterestRates) };
			depositRateInput.DataBindings.Add("Text", ratesBindingSource, "Deposit");
			overdraftRateInput.DataBindings.Add("Text", ratesBindingSource, "Overdraft");
			overLimitRateInput.DataBindings.Add("Text", ratesBindingSource, "OverLimit");
			loanRateInput.DataBindings.Add("Text", ratesBindingSource, "Loan");
			callMoneyRateInput.DataBindings.Add("Text", ratesBindingSource, "CallMoney");
			corporationTaxInput.DataBindings.Add("Text", ratesBindingSource, "CorporationTax");
			costsBindingSource = new BindingSource { DataSource = typeof(GameCosts) };
			smallStatisticsCostInput.DataBindings.Add("Text", costsBindingSource, "SmallStatistics");
			largeStatisticsCostInput.DataBindings.Add("Text", costsBindingSource, "LargeStatistics");
			computerCostInput.DataBindings.Add("Text", costsBindingSource, "Computer");

			// This makes the freshly bound controls show the current club and game state right
			// away.
			ShowBudget();
		}

		private void ShowBudget()
		{
			// With no club, both grids are given null and show no rows.
			loansGrid.DataSource = club?.Loans;
			investmentsGrid.DataSource = club?.Investments;
			issuedSharesValue.Text = club != null && club.IsListed ? club.IssuedShares.ToString("N0") : "-";
			// Before BindBudget has created the binding sources, only the club part above is
			// refreshed.
			if (ratesBindingSource == null)
			{
				return;
			}
			bool running = IsGameRunning(true);
			// The fixed addresses are resolved once and used for both the rates read and the costs
			// read.
			FixedAddresses fixedAddresses = running ? FixedAddresses.For(Memory) : null;
			interestRates = running ? GameRates.Read(Memory, fixedAddresses) : null;
			// The cast to object lets the null-coalescing operator fall back to the type. That
			// keeps the bindings attached while no game data exists.
			ratesBindingSource.DataSource = interestRates ?? (object) typeof(InterestRates);
			// ResetBindings(false) refreshes the values shown, without rebuilding the property
			// metadata, after the data source has been replaced.
			ratesBindingSource.ResetBindings(false);
			ratesBox.Enabled = interestRates != null;
			gameCosts = running ? GameRates.ReadCosts(Memory, fixedAddresses) : null;
			costsBindingSource.DataSource = gameCosts ?? (object) typeof(GameCosts);
			costsBindingSource.ResetBindings(false);
			lawFirmFeesGrid.DataSource = gameCosts?.LawFirms;
			indicesGrid.DataSource = gameCosts?.Indices;
			costsBox.Enabled = gameCosts != null;
		}

		private void AddLoan()
		{
			// Nothing is added once the club already holds Settings.ClubLoanSlots loans.
			if (club == null || club.Loans.Count >= Settings.ClubLoanSlots)
			{
				return;
			}
			// New loans: DM 1,000,000, first term, cancellable, at the loan rate in effect (800 otherwise)
			short rate = interestRates != null ? (short) Math.Round(interestRates.Loan * 100m) : (short) 800;
			club.Loans.Add(ClubLoan.New(1000000, 0, true, rate));
		}

		private void RemoveLoan()
		{
			// The loan removed is the item bound to the grid's current row. With no current row,
			// or with no club, nothing changes.
			if (club != null && loansGrid.CurrentRow?.DataBoundItem is ClubLoan selected)
			{
				club.Loans.Remove(selected);
			}
		}

		private void AddInvestment()
		{
			// This is capped at Settings.ClubInvestmentSlots, just as loans are capped in AddLoan.
			if (club == null || club.Investments.Count >= Settings.ClubInvestmentSlots)
			{
				return;
			}
			club.Investments.Add(ClubInvestment.New(0, 100000, club.InvestmentIndices));
		}

		private void RemoveInvestment()
		{
			// This removes the investment bound to the grid's current row, if there is one.
			if (club != null && investmentsGrid.CurrentRow?.DataBoundItem is ClubInvestment selected)
			{
				club.Investments.Remove(selected);
			}
		}

		private void SaveRates()
		{
			// Validate commits the value still being edited in the focused input into the bound
			// rates or costs object before those objects are written.
			Validate();
			FixedAddresses fixedAddresses = FixedAddresses.For(Memory);
			GameRates.Write(Memory, fixedAddresses, interestRates);
			GameRates.WriteCosts(Memory, fixedAddresses, gameCosts);
		}

		/// <summary>
		/// Builds a check box whose changes write through the setter. The getter is returned paired
		/// with the box, for code that loads the box from a club.
		/// </summary>
		private KeyValuePair<CheckBox, Func<Club, bool>> AddLockCheck(Control box, string text, int y, Func<Club, bool> get, Action<Club, bool> set)
		{
			var check = new CheckBox { Text = text, Location = new Point(10, y), AutoSize = true };
			check.CheckedChanged += (s, e) =>
			{
				// While either display flag is set, or when there is no club, a change to the box
				// does not write to the club.
				if (!showingRequirements && !showingBlock && club != null)
				{
					set(club, check.Checked);
				}
			};
			box.Controls.Add(check);
			return new KeyValuePair<CheckBox, Func<Club, bool>>(check, get);
		}

		internal static string[] DeductionChoices()
		{
			// Step 0 means no deduction. Steps 1 to 3 show the points from Club.DeductionPoints. A
			// combo box's SelectedIndex therefore equals the step that is stored.
			return Enumerable.Range(0, 4).Select(step => step == 0 ? "keiner" : $"{Club.DeductionPoints(step)} Punkte").ToArray();
		}

		private static ComboBox AddDeductionChoice(Control box, string text, int y)
		{
			box.Controls.Add(new Label { Text = text, Location = new Point(10, y + 3), AutoSize = true });
			// Items are added directly rather than bound, so the handlers in BuildAssociationTab
			// read SelectedIndex, not SelectedValue.
			var input = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(156, y), Size = new Size(72, 21) };
			input.Items.AddRange(DeductionChoices());
			box.Controls.Add(input);
			return input;
		}

		private void BuildAssociationTab()
		{
			associationTab = new TabPage { Text = "Verband", UseVisualStyleBackColor = true, AutoScroll = true, Padding = new Padding(3) };

			var requirementsBox = new GroupBox { Text = "Auflagen", Location = new Point(6, 6), Size = new Size(330, 210) };
			int y = 20;
			// One check box is created for each value of ClubEnums.Requirement, 26 pixels apart.
			// Each is tagged with its value and registered in requirementInputs, so
			// Requirement_CheckedChanged and other code can find it.
			foreach (ClubEnums.Requirement requirement in Enum.GetValues(typeof(ClubEnums.Requirement)).Cast<ClubEnums.Requirement>())
			{
				var check = new CheckBox { Text = ClubEnums.GetDescription(requirement), Location = new Point(10, y), AutoSize = true, Tag = requirement };
				check.CheckedChanged += Requirement_CheckedChanged;
				requirementsBox.Controls.Add(check);
				requirementInputs[requirement] = check;
				TextBox input = null;
				// Only these five requirements get a numeric field, placed to the right of their
				// check box. The handlers attached after the loop expect all five fields to have
				// been created.
				switch (requirement)
				{
					case ClubEnums.Requirement.SpectatorLimit: input = spectatorLimitInput = new TextBox(); break;
					case ClubEnums.Requirement.DebtLimit: input = debtLimitInput = new TextBox(); break;
					case ClubEnums.Requirement.TransferSurplus: input = transferSurplusInput = new TextBox(); break;
					case ClubEnums.Requirement.TransferLimit: input = transferLimitInput = new TextBox(); break;
					case ClubEnums.Requirement.SalaryLimit: input = salaryLimitInput = new TextBox(); break;
				}
				if (input != null)
				{
					input.Location = new Point(260, y - 2);
					input.Size = new Size(60, 20);
					input.TextAlign = HorizontalAlignment.Right;
					input.KeyPress += NumericOnly_KeyPress;
					requirementsBox.Controls.Add(input);
				}
				y += 26;
			}
			spectatorLimitInput.TextChanged += ByteMax255_TextChanged;
			debtLimitInput.TextChanged += ByteMax255_TextChanged;
			salaryLimitInput.TextChanged += UshortMaxNumber_TextChanged;
			transferSurplusInput.TextChanged += Int16Range_TextChanged;
			transferLimitInput.TextChanged += Int16Range_TextChanged;

			var licenceBox = new GroupBox { Text = "Lizenz", Location = new Point(342, 6), Size = new Size(238, 98) };
			licenceRefusedInput = new CheckBox { Text = "Lizenz verweigert", Location = new Point(10, 20), AutoSize = true };
			licenceRefusedInput.CheckedChanged += (s, e) =>
			{
				if (!showingRequirements && !showingBlock && club != null)
				{
					club.LicenceRefused = licenceRefusedInput.Checked;
				}
			};
			pointDeductionInput = AddDeductionChoice(licenceBox, "Punktabzug diese Saison", 44);
			pointDeductionInput.SelectedIndexChanged += (s, e) =>
			{
				// SelectedIndex is -1 when nothing is selected. That case is skipped so that a
				// cleared box does not write -1 into the club.
				if (!showingRequirements && !showingBlock && club != null && pointDeductionInput.SelectedIndex >= 0)
				{
					club.PointDeduction = pointDeductionInput.SelectedIndex;
				}
			};
			nextPointDeductionInput = AddDeductionChoice(licenceBox, "Punktabzug nächste Saison", 70);
			nextPointDeductionInput.SelectedIndexChanged += (s, e) =>
			{
				if (!showingRequirements && !showingBlock && club != null && nextPointDeductionInput.SelectedIndex >= 0)
				{
					club.NextSeasonPointDeduction = nextPointDeductionInput.SelectedIndex;
				}
			};
			licenceBox.Controls.Add(licenceRefusedInput);

			var locksBox = new GroupBox { Text = "Sperren", Location = new Point(342, 110), Size = new Size(238, 200) };
			// Each lock is a single bit. The getter tests the bit, and the setter sets or clears
			// it while keeping the other bits. For example, clearing 0x80 from a Bribery value of
			// 0x90 leaves 0x10.
			lockInputs.Add(AddLockCheck(locksBox, "Schiri-Bestechung versucht", 20, c => (c.Bribery & 0x80) != 0, (c, on) => { c.Bribery = (byte) (on ? c.Bribery | 0x80 : c.Bribery & ~0x80); }));
			lockInputs.Add(AddLockCheck(locksBox, "Gegner-Bestechung angefragt", 44, c => (c.Bribery & 0x20) != 0, (c, on) => { c.Bribery = (byte) (on ? c.Bribery | 0x20 : c.Bribery & ~0x20); }));
			lockInputs.Add(AddLockCheck(locksBox, "Gegner bezahlt", 68, c => (c.Bribery & 0x10) != 0, (c, on) => { c.Bribery = (byte) (on ? c.Bribery | 0x10 : c.Bribery & ~0x10); }));
			// ShortCamp uses its own bit, 0x800. The mask for clearing it is unsigned.
			lockInputs.Add(AddLockCheck(locksBox, "Kurztrainingslager gebucht", 92, c => (c.ShortCamp & 0x800) != 0, (c, on) => { c.ShortCamp = on ? c.ShortCamp | 0x800 : c.ShortCamp & ~0x800u; }));
			shortCampsInput = AddInput(locksBox, "Kurztrainingslager Saison", 7, 178, 118, 50);
			sponsorRequestsInput = AddInput(locksBox, "Bitten an den Sponsor", 7, 178, 144, 50);
			scoutSpendingInput = AddInput(locksBox, "Spielerbeobachter (DM)", 7, 138, 170, 90);
			shortCampsInput.KeyPress += NumericOnly_KeyPress;
			shortCampsInput.TextChanged += ByteMax255_TextChanged;
			sponsorRequestsInput.KeyPress += NumericOnly_KeyPress;
			sponsorRequestsInput.TextChanged += ByteMax255_TextChanged;
			scoutSpendingInput.KeyPress += NumericOnly_KeyPress;
			// These three inputs are not bound here. They only receive the same keypress filter
			// and range handlers as the budget inputs.
			scoutSpendingInput.TextChanged += IntMaxNumber_TextChanged;

			associationTab.Controls.AddRange(new Control[] { requirementsBox, licenceBox, locksBox });
			ClubTabControl.Controls.Add(associationTab);
		}
	}
}
