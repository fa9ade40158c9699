/*
 * Lets the user compose a function formula from a symbol, a set of quote fields, a begin and end
 * date, a period and output options, and hands the result to the parent assistant. Field lists
 * come from two predefined name sets, filtered against the quote manager's known fields, and a
 * checkbox switches the selector between the shorter and the larger list. Most change handlers end
 * in RefreshOutput, which rebuilds the whole formula through BuildFormula and then sets or clears
 * it on the parent. The date handler also marks invalid ranges with an error provider, and the
 * selected-field handler rebuilds the sort field dropdown. Handlers are wired only in OnPrepared,
 * so control changes made before that run no refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Entities;
using AESpcNET;
using Broadcast.AddIn.Business;
using MultiFieldListSelector = Broadcast.AddIn.Controls.MultiFieldListSelector;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Properties;


namespace Broadcast.AddIn.Controls.Function.Assistants
{
    public partial class BCHUserControl : AssistantBase
    {
        /// <summary>
        /// Source of quote field metadata and symbol search. It is null when the parameterless
        /// constructor is used, and then OnLoad skips field building and symbol setup.
        /// </summary>
        private readonly QuoteManager quoteManager;
        /// <summary>
        /// Field names for the default list. A name is only offered if the quote manager knows it
        /// (see BuildFields).
        /// </summary>
        private readonly HashSet<string> predefinedCommomFields;
        /// <summary>
        /// Larger set, shown when the company-data checkbox is checked. It repeats many of the
        /// common names, and BuildFields merges the two.
        /// </summary>
        private readonly HashSet<string> predefinedCompanyFields;

        /// <summary>
        /// Both lists start empty so the selector never gets null before fields are built or
        /// loaded.
        /// </summary>
        private IEnumerable<MultiFieldListSelector.Item> commonFields = new List<MultiFieldListSelector.Item>();
        private IEnumerable<MultiFieldListSelector.Item> companyFields = new List<MultiFieldListSelector.Item>();

        /// <summary>
        /// Owns the error provider and the tool tip, so Dispose releases them.
        /// </summary>
        private IContainer components;
        private MultiFieldListSelector multiFieldListSelector;
        private AutoComplete symbolComboBox;
        private Label label2;
        private DateSelector beginDateSelector;
        private CheckBox dadosDeCompanhiaCheckBox;
        private RadioButton ascSortOrderRadio;
        private Label label6;
        private Label label5;
        private ComboBox periodComboBox;
        private CheckBox sortCheckBox;
        private ToolTip toolTip;
        private NumericUpDown intradayPeriodUpDown;


        /// <summary>
        /// Fills the two name sets before the designer layout is built. The sets are read later by
        /// BuildFields, not by InitializeComponent.
        /// </summary>
        public BCHUserControl()
        {
            predefinedCommomFields = new HashSet<string>
                                         {
                                             BcDefinedFields.Ask,
                                             BcDefinedFields.AskExchange,
                                             BcDefinedFields.AskSize,
                                             BcDefinedFields.AssetClass,
                                             BcDefinedFields.Bid,
                                             BcDefinedFields.BidExchange,
                                             BcDefinedFields.BidSize,
                                             BcDefinedFields.BroadcastPV,
                                             BcDefinedFields.BroadcastSV,
                                             BcDefinedFields.BroadcastTime,
                                             BcDefinedFields.CompanyName,
                                             BcDefinedFields.Currency,
                                             BcDefinedFields.Exchange,
                                             BcDefinedFields.Group,
                                             BcDefinedFields.Ignore,
                                             BcDefinedFields.LocalSymbol,
                                             BcDefinedFields.PreviousClose,
                                             BcDefinedFields.Source,
                                             BcDefinedFields.Trade,
                                             BcDefinedFields.TradeExchange,
                                             BcDefinedFields.TradeSize,
                                             BcDefinedFields.VwAverage,
                                             BcDefinedFields.VwBid,
                                             BcDefinedFields.VwNaturalAsk,
                                             BcDefinedFields.VwNaturalBid,
                                             BcDefinedFields.VwPrice
                                         };

            predefinedCompanyFields = new HashSet<string>
                                          {
                                              BcDefinedFields.AbsoluteOpen,
                                              BcDefinedFields.AbsoluteOpenDate,
                                              BcDefinedFields.AbsoluteOpenTime,
                                              BcDefinedFields.Ask,
                                              BcDefinedFields.AskExchange,
                                              BcDefinedFields.AskSize,
                                              BcDefinedFields.AssetClass,
                                              BcDefinedFields.AverageVolume,
                                              BcDefinedFields.AverageVolume3Month,
                                              BcDefinedFields.AverageVolume5Day,
                                              BcDefinedFields.Bid,
                                              BcDefinedFields.BidExchange,
                                              BcDefinedFields.BidSize,
                                              BcDefinedFields.BroadcastPV,
                                              BcDefinedFields.BroadcastSV,
                                              BcDefinedFields.BroadcastTime,
                                              BcDefinedFields.CompanyName,
                                              BcDefinedFields.Country,
                                              BcDefinedFields.Currency,
                                              BcDefinedFields.Exchange,
                                              BcDefinedFields.Group,
                                              BcDefinedFields.Ignore,
                                              BcDefinedFields.Industry,
                                              BcDefinedFields.LocalSymbol,
                                              BcDefinedFields.LowPrice,
                                              BcDefinedFields.Market4WeekLow,
                                              BcDefinedFields.Market13WeekLow,
                                              BcDefinedFields.Market26WeekLow,
                                              BcDefinedFields.Market52WeekLow,
                                              BcDefinedFields.MarketCap,
                                              BcDefinedFields.MarketCloseDate,
                                              BcDefinedFields.MarketCloseTime,
                                              BcDefinedFields.MarketDayHigh,
                                              BcDefinedFields.MarketDayLow,
                                              BcDefinedFields.NAV,
                                              BcDefinedFields.NetAum,
                                              BcDefinedFields.NetAssetValue,
                                              BcDefinedFields.Nominal,
                                              BcDefinedFields.Percentage4Week,
                                              BcDefinedFields.Percentage13Week,
                                              BcDefinedFields.Percentage26Week,
                                              BcDefinedFields.Percentage52Week,
                                              BcDefinedFields.Percentage5Day,
                                              BcDefinedFields.PercentageMonth,
                                              BcDefinedFields.PercentageTotalReturn,
                                              BcDefinedFields.PercentageWeek,
                                              BcDefinedFields.PercentageQuarter,
                                              BcDefinedFields.PercentageYear,
                                              BcDefinedFields.PreviousClose,
                                              BcDefinedFields.PreviousCloseDate,
                                              BcDefinedFields.PreviousCloseTime,
                                              BcDefinedFields.PreviousClose5Day,
                                              BcDefinedFields.PreviousMarketClose,
                                              BcDefinedFields.PreviousMarketCloseDate,
                                              BcDefinedFields.PreviousMarketCloseTime,
                                              BcDefinedFields.PricingValidTime,
                                              BcDefinedFields.RelativeOpen,
                                              BcDefinedFields.RelativeOpenDate,
                                              BcDefinedFields.RelativeOpenTime,
                                              BcDefinedFields.Return,
                                              BcDefinedFields.ReturnMonth,
                                              BcDefinedFields.ReturnQuarter,
                                              BcDefinedFields.ReturnWeek,
                                              BcDefinedFields.ReturnYear,
                                              BcDefinedFields.Sector,
                                              BcDefinedFields.Source,
                                              BcDefinedFields.Trade,
                                              BcDefinedFields.TradeExchange,
                                              BcDefinedFields.TradeSize,
                                              BcDefinedFields.VolumeAvgDay,
                                              BcDefinedFields.VolumeCurrentDay,
                                              BcDefinedFields.VolumeCurrentDayLast,
                                              BcDefinedFields.VolumeLastTrade,
                                              BcDefinedFields.VolumeMonth,
                                              BcDefinedFields.VolumePreviousDay,
                                              BcDefinedFields.VwAverage,
                                              BcDefinedFields.VwBid,
                                              BcDefinedFields.VwNaturalAsk,
                                              BcDefinedFields.VwNaturalBid,
                                              BcDefinedFields.VwPrice
                                          };

            InitializeComponent();
        }

        /// <summary>
        /// Chaining to the parameterless constructor keeps the name sets and controls in place. The
        /// quote manager is only used from OnLoad on.
        /// </summary>
        public BCHUserControl(QuoteManager quoteManager) : this()
        {
            this.quoteManager = quoteManager;
        }

        /// <summary>
        /// Replaces both field lists and always shows the common one, whatever the company-data
        /// checkbox says. When a quote manager is present, OnLoad calls BuildFields and overwrites
        /// these lists, so values passed here before load are replaced then.
        /// </summary>
        public void LoadFields(IEnumerable<MultiFieldListSelector.Item> commoms, IEnumerable<MultiFieldListSelector.Item> companies)
        {
            commonFields = commoms;
            companyFields = companies;

            multiFieldListSelector.Items = commonFields;
        }

        #region Overrides

        protected override void OnLoad(EventArgs args)
        {
            base.OnLoad(args);

            if (quoteManager != null)
            {
                BuildFields();
                SetFieldsSource();

                // Servers that support symbol search get an asynchronous lookup while the user
                // types; otherwise the full symbol list is loaded into the box once.
                if (quoteManager.SupportsSymbolSearch)
                {
                    symbolComboBox.AsyncSearchProvider = SearchProviderCallback;
                }
                else
                {
                    IEnumerable<Item> items = ItemHelper.GetSymbols(quoteManager);
                    symbolComboBox.SetItems(items);
                }

                symbolComboBox.SetToolTip(Resources.AssistantBCHUserControlSymbolToolTip);

                // Switches from the designer's auto-size dropdown of width 150 to a mixed mode
                // with a wider list.
                symbolComboBox.DropDownSizeMode = AutoComplete.DropDownSizeModes.Mixed;
                symbolComboBox.DropDownWidth = 700;
            }

            // Replaces the four plain strings the designer put in the combo with key/description
            // items. SelectedItem is then an Item whose Key drives BuildFormula and
            // OnPeriodValueChanged.
            periodComboBox.DataSource = new List<MultiFieldListSelector.Item>
                                        {
                                                new MultiFieldListSelector.Item(Resources.AssistantBCHUserControlPeriodIntraday, Resources.ResourceValueIntraday),
                                                new MultiFieldListSelector.Item(Resources.AssistantBCHUserControlPeriodDaily, Resources.ResourceValueDaily),
                                                new MultiFieldListSelector.Item(Resources.AssistantBCHUserControlPeriodMonthly, Resources.ResourceValueMonth),
                                                new MultiFieldListSelector.Item(Resources.AssistantBCHUserControlPeriodQuarter, Resources.ResourceEquityFilterOptionQuarter)
                                        };

            periodComboBox.DisplayMember = "Description";
            periodComboBox.ValueMember = "Key";
            // Index 1 is the daily entry, which adds no period argument to the formula. The combo
            // stays disabled until BuildFormula first gets past its symbol and date checks.
            periodComboBox.SelectedIndex = 1;
            periodComboBox.Enabled = false;

            // The intraday count is hidden because daily is the starting period.
            intradayPeriodUpDown.Visible = false;
            intradayPeriodLabel.Visible = false;

            beginDateSelector.Today = false;

            // Sort stays off and disabled until fields are selected. RefreshSortControls enables
            // the checkbox, and OnSortCheckedChanged enables the rest.
            sortCheckBox.Checked = false;
            sortCheckBox.Enabled = false;
            ascSortOrderRadio.Enabled = false;
            descSortOrderRadio.Enabled = false;
            sortFieldComboBox.Enabled = false;

            // A single three-line tool tip is built once and shared by both date selectors.
            StringBuilder dateToolTip = new StringBuilder()
                .AppendLine(Resources.AssistantBCHUserControlDateToolTipLine1)
                .AppendLine(Resources.AssistantBCHUserControlDateToolTipLine2)
                .AppendLine(Resources.AssistantBCHUserControlDateToolTipLine3);

            beginDateSelector.SetToolTip(dateToolTip.ToString());
            endDateSelector.SetToolTip(dateToolTip.ToString());

            toolTip.SetToolTip(nominalValuesCheckBox, Resources.AssistantBCHUserControlValueRelativePriceAsquireCheckBoxToolTip);
        }


        /// <summary>
        /// Wires all change handlers here rather than in OnLoad, so the setup assignments made
        /// there trigger no refresh through these handlers.
        /// </summary>
        protected override void OnPrepared()
        {
            base.OnPrepared();

            multiFieldListSelector.SelectedItemsChanged += OnSelectedFieldsChanged;

            multiFieldListSelector.ItemsChanged += OnFieldsItemsChanged;

            endDateSelector.ValueChanged += OnDateValueChanged;

            beginDateSelector.ValueChanged += OnDateValueChanged;

            periodComboBox.SelectedValueChanged += OnPeriodValueChanged;

            intradayPeriodUpDown.ValueChanged += OnIntradayPeriodChanged;

            symbolComboBox.ValueChanged += OnSymbolValueChanged;

            sortCheckBox.CheckedChanged += OnSortCheckedChanged;

            // Title and nominal values share a handler that only refreshes; their states are read
            // in BuildFormula.
            titleCheckBox.CheckedChanged += OnTitleOrCurrencyChecked;
            nominalValuesCheckBox.CheckedChanged += OnTitleOrCurrencyChecked;
            numberLinesCheckBox.CheckedChanged += OnNumberLinesOutputChanged;

            descSortOrderRadio.CheckedChanged += OnOrderDirectionChecked;
            ascSortOrderRadio.CheckedChanged += OnOrderDirectionChecked;

            sortFieldComboBox.SelectedValueChanged += OnSortFieldChanged;

            // This is a second handler on the same event. It runs after the refresh added at 260:
            // when the box is unchecked it zeroes the line count, and if the count was not already
            // 0 that change refreshes again through numberLinesUpDown.
            numberLinesCheckBox.CheckedChanged += OnNumberLinesCheckedChanged;

            numberLinesUpDown.ValueChanged += OnNumberLinesOutputChanged;

            dadosDeCompanhiaCheckBox.CheckedChanged += OnShowMoreFieldsCheckedChanged;
        }
        #endregion

        internal override string GetHelpTopicId()
        {
            return Resources.AssistantBCHUserControlTopic;
        }

        internal override string GetTitle()
        {
            return Resources.AssistantBCHUserControlSideMenuTitle;
        }

        #region Events

        /// <summary>
        /// Adapter for the AutoComplete async search. It forwards the typed text to the quote
        /// manager and, in its callback, converts the returned table into items for the box.
        /// </summary>
        private void SearchProviderCallback(string searchText, Action<IEnumerable<Item>> callback)
        {
            quoteManager.SearchSymbols(searchText, true, (table) =>
            {
                callback(ItemHelper.TableToItems(table));
            });
        }

        /// <summary>
        /// Shows the intraday count controls only for the intraday key, then refreshes. Switching
        /// away hides them but keeps their value, which BuildFormula then ignores.
        /// </summary>
        private void OnPeriodValueChanged(object sender, EventArgs e)
        {
            MultiFieldListSelector.Item selection = periodComboBox.SelectedItem as MultiFieldListSelector.Item;

            intradayPeriodLabel.Visible = intradayPeriodUpDown.Visible = selection.Key.Equals(Periods.Intraday);

            RefreshOutput();
        }

        private void OnIntradayPeriodChanged(object sender, EventArgs e)
        {
            RefreshOutput();
        }

        /// <summary>
        /// Sets the message and moves the icon to the control's left side. ClearError passes an
        /// empty string, which ErrorProvider treats as no error.
        /// </summary>
        private void SetErrorOnLeft(Control control, string error)
        {
            errorProvider.SetError(control, error);
            errorProvider.SetIconAlignment(control, ErrorIconAlignment.MiddleLeft);
        }

        private void ClearError(Control control)
        {
            errorProvider.SetError(control, string.Empty);
        }

        /// <summary>
        /// Refreshes the formula first; BuildFormula does its own date checks, so this order does
        /// not change the formula. An error inside the changed selector marks it and stops.
        /// Otherwise the range is checked: with both dates, begin after end marks the end selector.
        /// With only an end date, the begin selector is marked, because BuildFormula drops the end
        /// date when there is no begin. Begin alone, or no dates at all, passes.
        /// </summary>
        private void OnDateValueChanged(object sender, DateSelector.ValueChangedEventArgs e)
        {
            RefreshOutput();

            var dateSelector = sender as DateSelector;

            if (dateSelector.HasError())
            {
                SetErrorOnLeft(dateSelector, "The informed period is wrong");
                return;
            }

            ClearError(dateSelector);
            var beginValue = beginDateSelector.CalculateDate();

            var endValue = endDateSelector.CalculateDate();

            if (beginValue.HasValue && endValue.HasValue)
            {
                // For example, a begin ten days after the end marks the end selector and leaves
                // the begin selector as it was.
                if (beginValue > endValue)
                {
                    SetErrorOnLeft(endDateSelector, "The informed period is wrong");
                    return;
                }
            }
            else if (endValue.HasValue)
            {
                SetErrorOnLeft(beginDateSelector, Resources.AssistantBCHUserControlPeriodSelectorMessage);
                return;
            }

            // Both selectors are cleared here, unless one holds a date in error, because an earlier
            // change may have left the error on the other selector.
            if (!beginDateSelector.HasError())
            {
                ClearError(beginDateSelector);
            }
            if (!endDateSelector.HasError())
            {
                ClearError(endDateSelector);
            }
        }

        /// <summary>
        /// Swapping the item list can change what is selected, so the sort choices are rebuilt
        /// before the refresh.
        /// </summary>
        private void OnFieldsItemsChanged(object sender, EventArgs e)
        {
            RefreshSortControls();
            RefreshOutput();
        }

        private void SetFieldsSource()
        {
            // Picks the list from the checkbox state; the same call serves OnLoad and the checkbox
            // handler.
            multiFieldListSelector.Items = dadosDeCompanhiaCheckBox.CheckState == CheckState.Checked ? companyFields : commonFields;
        }

        private void OnShowMoreFieldsCheckedChanged(object sender, EventArgs e)
        {
            SetFieldsSource();
            RefreshOutput();
        }

        /// <summary>
        /// Builds both selector lists from the predefined name sets, using the quote manager's
        /// field table for existence and descriptions.
        /// </summary>
        private void BuildFields()
        {
            var fields = quoteManager.QuoteFields;

            // Keeps only names present in QuoteFields, in the set's enumeration order, each paired
            // with its description. The query is deferred, so QuoteFields is read again, and new
            // Item objects are created, each time a list is enumerated.
            Func<IEnumerable<string>, IEnumerable<MultiFieldListSelector.Item>> convertToItem = (items) =>
            {
                return from item in items
                       where fields.ContainsKey(item)
                       select new MultiFieldListSelector.Item
                       {
                           Key = item,
                           Description = fields[item].Description
                       };
            };

            commonFields = convertToItem(predefinedCommomFields);
            // The company list is the company set plus the common list, with duplicates removed by
            // Item's equality, then ordered by key. The common list itself is not sorted.
            companyFields = convertToItem(predefinedCompanyFields).Union(commonFields).OrderBy((e) => e.Key);
        }

        /// <summary>
        /// Enables the count only while the box is checked. Unchecking resets the count to 0, so
        /// BuildFormula writes no line-count argument.
        /// </summary>
        private void OnNumberLinesCheckedChanged(object sender, EventArgs e)
        {
            numberLinesUpDown.Enabled = numberLinesCheckBox.CheckState == CheckState.Checked;

            if (!numberLinesUpDown.Enabled)
            {
                numberLinesUpDown.Value = 0;
            }
        }

        /// <summary>
        /// The field combo and both direction radios are enabled or disabled together.
        /// </summary>
        private void OnSortCheckedChanged(object sender, EventArgs e)
        {
            var enabled = sortCheckBox.CheckState == CheckState.Checked;
            sortFieldComboBox.Enabled = descSortOrderRadio.Enabled = ascSortOrderRadio.Enabled = enabled;

            RefreshOutput();
        }

        /// <summary>
        /// Keeps the sort controls in step with the selected fields. With no selection, sort is
        /// unchecked, and OnSortCheckedChanged then disables the radios and the field combo. The
        /// combo is refilled with the selected keys sorted alphabetically, and the first is chosen:
        /// keys B and A give A, B with A selected. The designer's placeholder items are cleared on
        /// the first call, and try/finally resumes layout even if filling fails.
        /// </summary>
        private void RefreshSortControls()
        {
            sortCheckBox.Enabled = multiFieldListSelector.HasSelectedItems;

            if (!sortCheckBox.Enabled)
            {
                sortCheckBox.Checked = false;
            }

            try
            {
                sortFieldComboBox.SuspendLayout();

                sortFieldComboBox.Items.Clear();

                IEnumerable<string> items = GetSelectedFields().Select(e => e.Key).OrderBy(e => e);

                if (items.Any())
                {
                    sortFieldComboBox.Items.AddRange(items.ToArray());
                    sortFieldComboBox.SelectedIndex = 0;
                }
            }
            finally
            {
                sortFieldComboBox.ResumeLayout();
            }
        }

        private void OnSelectedFieldsChanged(object sender, MultiFieldListSelector.ItemSelectedEventArgs e)
        {
            // OnlySort skips rebuilding the sort combo, so its current choice is kept. Any other
            // selection change rebuilds it before the refresh.
            if (e.OnlySort)
            {
                RefreshOutput();

                return;
            }

            RefreshSortControls();
            RefreshOutput();
        }

        private void OnOrderDirectionChecked(object sender, EventArgs e)
        {
            RefreshOutput();
        }

        private void OnSortFieldChanged(object sender, EventArgs e)
        {
            RefreshOutput();
        }

        private void OnNumberLinesOutputChanged(object sender, EventArgs e)
        {
            RefreshOutput();
        }

        private void OnTitleOrCurrencyChecked(object sender, EventArgs e)
        {
            RefreshOutput();
        }

        /// <summary>
        /// Builds the arguments in a fixed order: symbol, fields, begin date and end date by
        /// position, then optional keyed arguments for period, nominal values, sort, title and line
        /// count. A missing symbol, an error in either date selector, or a begin after the end
        /// returns FormulaBuilder.Empty instead of a partial formula.
        /// </summary>
        private FormulaBuilder BuildFormula()
        {
            var formula = new FormulaBuilder(Resources.AssistantBCHUserControlFunctionName);

            if (string.IsNullOrEmpty(GetSymbol())) return FormulaBuilder.Empty;

            formula.AppendText(GetSymbol());

            IEnumerable<MultiFieldListSelector.Item> selectedFields = GetSelectedFields();

            if (selectedFields.Any())
            {
                formula.AppendText(selectedFields.Select(e => e.Key));
            }
            else
            {
                // A placeholder keeps the date arguments in their positions when no field is
                // selected.
                formula.AppendEmpty();
            }

            if (beginDateSelector.HasError())
            {
                return FormulaBuilder.Empty;
            }

            if (endDateSelector.HasError())
            {
                return FormulaBuilder.Empty;
            }

            DateTime? from = beginDateSelector.CalculateDate();

            DateTime? to = endDateSelector.CalculateDate();

            // Begin set and end blank gives symbol, fields, begin, placeholder. Begin blank gives
            // a single placeholder, and the end date is left out even if it is set;
            // OnDateValueChanged flags that case on the begin selector.
            if (from != null)
            {
                FillWith(formula, beginDateSelector);

                if (to != null)
                {
                    if (from > to)
                    {
                        return FormulaBuilder.Empty;
                    }

                    FillWith(formula, endDateSelector);
                }
                else
                {
                    formula.AppendEmpty();
                }
            }
            else
            {
                formula.AppendEmpty();
            }

            string periodKey = (periodComboBox.SelectedItem as MultiFieldListSelector.Item).Key;

            // The period combo is first enabled here, once the symbol and dates have passed.
            periodComboBox.Enabled = true;

            // Daily is the default and writes nothing. Intraday writes the I-key argument with the
            // count formatted through a resource, and any other period writes the P-key argument
            // with its key.
            if (Periods.Intraday.Equals(periodKey))
            {
                formula.AppendText(Resources.AssistantBCHUserControlValueI, string.Format(Resources.AssistantBCHUserControlIntradayPeriodFormat, intradayPeriodUpDown.Value));
            }
            else if (periodKey != Periods.Daily)
            {
                formula.AppendText(Resources.AssistantBCHUserControlValueP, periodKey);
            }

            if (nominalValuesCheckBox.Checked)
            {
                formula.AppendText(Resources.AssistantBCHUserControlValueNominal, Resources.AssistantBCHUserControlValueYes);
            }

            if (sortCheckBox.Checked)
            {
                // A sort is written only when a field is chosen. The direction radio picks the up
                // or down key, and the field name is the value.
                if (sortFieldComboBox.SelectedItem != null)
                {

                formula.AppendText(ascSortOrderRadio.Checked ? Resources.AssistantBCHUserControlValueUp : Resources.AssistantBCHUserControlValueDown, sortFieldComboBox.SelectedItem.ToString());

                }
            }

            if (titleCheckBox.Checked)
            {
                formula.AppendText(Resources.AssistantBCHUserControlValueTitle, Resources.AssistantBCHUserControlCheckBoxTitleValue);
            }

            // A zero count writes nothing. The decimal is converted to int, within the 0 to 10000
            // range set in the designer.
            if (numberLinesCheckBox.Checked && numberLinesUpDown.Value > 0)
            {
                formula.AppendText(Resources.AssistantBCHUserControlValueQ, Convert.ToInt32(numberLinesUpDown.Value));
            }

            return formula;
        }

        /// <summary>
        /// Writes one date argument and returns the same builder it was given. A relative date
        /// writes the resource token, followed by the offset when it is nonzero (an offset of -5
        /// gives the token then -5), through Append rather than AppendText. A fixed date is
        /// formatted with the resource date format and written through AppendText.
        /// </summary>
        private FormulaBuilder FillWith(FormulaBuilder formulaBuilder, DateSelector dateSelector)
        {
            object value;

            if(dateSelector.Today)
            {
                value = Resources.ResourceAssistantDate;

                int offSet = dateSelector.GetOffSet();

                if (offSet != 0)
                {
                    value = string.Concat(value, offSet);
                }

                formulaBuilder.Append(value as string);
            }
            else
            {
                formulaBuilder.AppendText(dateSelector.GetDate().Value.ToString(Resources.AssistantBCHUserControlDateFormat));
            }

            return formulaBuilder;
        }

        private IEnumerable<MultiFieldListSelector.Item> GetSelectedFields()
        {
            return multiFieldListSelector.GetSelectedItems();
        }

        private string GetSymbol()
        {
            return symbolComboBox.Value;
        }

        /// <summary>
        /// Does nothing until the control has a parent assistant. It then rebuilds the whole
        /// formula from the current control state and sets or clears it on the parent, so no
        /// handler has to track partial changes.
        /// </summary>
        private void RefreshOutput()
        {
            if (!HasParent()) return;

            object formula = BuildFormula();

            if ((formula as FormulaBuilder).HasValue())
            {
                GetParent().SetFormula((FormulaBuilder)formula);
            }
            else
            {
                GetParent().ClearFormula();
            }
        }
        #endregion

        #region Designer Partial

        /// <summary>
        /// Releases the designer's components, the error provider and the tool tip, before the base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls. The begin date selector and the company checkbox sit
        /// on the control itself below the field list, while the end date and the other options sit
        /// in the group box. Values set here matter to BuildFormula: an intraday count of 1 to 240
        /// starting at 1, a line count of 0 to 10000 that starts disabled, ascending sort checked,
        /// and a default symbol from resources. The period and sort-field combo items added here
        /// are replaced in OnLoad and RefreshSortControls.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            multiFieldListSelector = new MultiFieldListSelector();
            label2 = new Label();
            label1 = new Label();
            label3 = new Label();
            groupBox1 = new GroupBox();
            intradayPeriodLabel = new Label();
            intradayPeriodUpDown = new NumericUpDown();
            ascSortOrderRadio = new RadioButton();
            numberLinesCheckBox = new CheckBox();
            descSortOrderRadio = new RadioButton();
            sortCheckBox = new CheckBox();
            endDateSelector = new DateSelector();
            numberLinesUpDown = new NumericUpDown();
            label6 = new Label();
            sortFieldComboBox = new ComboBox();
            nominalValuesCheckBox = new CheckBox();
            titleCheckBox = new CheckBox();
            label5 = new Label();
            periodComboBox = new ComboBox();
            label4 = new Label();
            beginDateSelector = new DateSelector();
            dadosDeCompanhiaCheckBox = new CheckBox();
            symbolComboBox = new AutoComplete();
            errorProvider = new ErrorProvider(components);
            toolTip = new ToolTip(components);
            groupBox1.SuspendLayout();
            ((ISupportInitialize)(intradayPeriodUpDown)).BeginInit();
            ((ISupportInitialize)(numberLinesUpDown)).BeginInit();
            ((ISupportInitialize)errorProvider).BeginInit();
            SuspendLayout();

            // multiFieldListSelector
            multiFieldListSelector.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            multiFieldListSelector.Items = null;
            multiFieldListSelector.Location = new System.Drawing.Point(16, 76);
            multiFieldListSelector.Margin = new System.Windows.Forms.Padding(0);
            multiFieldListSelector.MinimumSize = new System.Drawing.Size(694, 38);
            multiFieldListSelector.Name = "multiFieldListSelector";
            multiFieldListSelector.Size = new System.Drawing.Size(694, 154);
            multiFieldListSelector.TabIndex = 2;

            // label2
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(17, 62);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(204, 13);
            label2.TabIndex = 17;
            label2.Text = Resources.AssistantBCHUserControlFieldsLabel;

            // label1
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(16, 10);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(80, 13);
            label1.TabIndex = 16;
            label1.Text = Resources.AssistantBCHUserControlSymbolLabel;
            
            // label3
            label3.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(16, 255);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(179, 13);
            label3.TabIndex = 18;
            label3.Text = Resources.AssistantBCHUserControlEndDateLabel;

            // groupBox1
            groupBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(intradayPeriodLabel);
            groupBox1.Controls.Add(intradayPeriodUpDown);
            groupBox1.Controls.Add(ascSortOrderRadio);
            groupBox1.Controls.Add(numberLinesCheckBox);
            groupBox1.Controls.Add(descSortOrderRadio);
            groupBox1.Controls.Add(sortCheckBox);
            groupBox1.Controls.Add(endDateSelector);
            groupBox1.Controls.Add(numberLinesUpDown);
            groupBox1.Controls.Add(label6);
            groupBox1.Controls.Add(sortFieldComboBox);
            groupBox1.Controls.Add(nominalValuesCheckBox);
            groupBox1.Controls.Add(titleCheckBox);
            groupBox1.Controls.Add(label5);
            groupBox1.Controls.Add(periodComboBox);
            groupBox1.Controls.Add(label4);
            groupBox1.Location = new System.Drawing.Point(3, 278);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(713, 240);
            groupBox1.TabIndex = 19;
            groupBox1.TabStop = false;
            groupBox1.Text = Resources.AssistantBCHUserControlOptionsGroupBox;

            // intradayPeriodLabel
            intradayPeriodLabel.AutoSize = true;
            intradayPeriodLabel.Location = new System.Drawing.Point(302, 64);
            intradayPeriodLabel.Name = "intradayPeriodLabel";
            intradayPeriodLabel.Size = new System.Drawing.Size(27, 13);
            intradayPeriodLabel.TabIndex = 22;
            intradayPeriodLabel.Text = Resources.AssistantBCHUserControlIntradayPeriodLabel;

            // intradayPeriodUpDown
            intradayPeriodUpDown.Location = new System.Drawing.Point(338, 60);
            intradayPeriodUpDown.Maximum = new decimal(new int[] { 240, 0, 0, 0 });
            intradayPeriodUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            intradayPeriodUpDown.Name = "intradayPeriodUpDown";
            intradayPeriodUpDown.Size = new System.Drawing.Size(70, 20);
            intradayPeriodUpDown.TabIndex = 7;
            toolTip.SetToolTip(intradayPeriodUpDown, Resources.AssistantBCHUserControlIntradayPeriodToolTip);
            intradayPeriodUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });

            // ascSortOrderRadio
            ascSortOrderRadio.AutoSize = true;
            ascSortOrderRadio.Checked = true;
            ascSortOrderRadio.Location = new System.Drawing.Point(119, 97);
            ascSortOrderRadio.Name = "ascSortOrderRadio";
            ascSortOrderRadio.Size = new System.Drawing.Size(82, 17);
            ascSortOrderRadio.TabIndex = 9;
            ascSortOrderRadio.TabStop = true;
            ascSortOrderRadio.Text = Resources.AssistantBCHUserControlAscendingRadio;
            ascSortOrderRadio.UseVisualStyleBackColor = true;

            // numberLinesCheckBox
            numberLinesCheckBox.AutoSize = true;
            numberLinesCheckBox.Location = new System.Drawing.Point(10, 200);
            numberLinesCheckBox.Name = "numberLinesCheckBox";
            numberLinesCheckBox.Size = new System.Drawing.Size(167, 17);
            numberLinesCheckBox.TabIndex = 14;
            numberLinesCheckBox.Text = Resources.AssistantBCHUserControlNumberLinesCheckBox;
            numberLinesCheckBox.UseVisualStyleBackColor = true;

            // descSortOrderRadio
            descSortOrderRadio.AutoSize = true;
            descSortOrderRadio.Location = new System.Drawing.Point(220, 97);
            descSortOrderRadio.Name = "descSortOrderRadio";
            descSortOrderRadio.Size = new System.Drawing.Size(89, 17);
            descSortOrderRadio.TabIndex = 10;
            descSortOrderRadio.TabStop = true;
            descSortOrderRadio.Text = Resources.AssistantBCHUserControlDescendingRadio;
            descSortOrderRadio.UseVisualStyleBackColor = true;

            // sortCheckBox
            sortCheckBox.AutoSize = true;
            sortCheckBox.Location = new System.Drawing.Point(10, 98);
            sortCheckBox.Name = "sortCheckBox";
            sortCheckBox.Size = new System.Drawing.Size(64, 17);
            sortCheckBox.TabIndex = 8;
            sortCheckBox.Text = Resources.AssistantBCHUserControlSortCheckBox;
            sortCheckBox.UseVisualStyleBackColor = true;

            // endDateSelector
            endDateSelector.Location = new System.Drawing.Point(210, 20);
            endDateSelector.Name = "endDateSelector";
            endDateSelector.Size = new System.Drawing.Size(239, 27);
            endDateSelector.TabIndex = 5;
            endDateSelector.Today = false;

            // numberLinesUpDown
            numberLinesUpDown.Enabled = false;
            numberLinesUpDown.Location = new System.Drawing.Point(213, 198);
            numberLinesUpDown.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            numberLinesUpDown.Name = "numberLinesUpDown";
            numberLinesUpDown.Size = new System.Drawing.Size(100, 20);
            numberLinesUpDown.TabIndex = 15;

            // label6
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(356, 99);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(66, 13);
            label6.TabIndex = 23;
            label6.Text = Resources.AssistantBCHUserControlSortFieldLabel;

            // sortFieldComboBox
            sortFieldComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            sortFieldComboBox.FormattingEnabled = true;
            sortFieldComboBox.Items.AddRange(new object[] {
                Resources.AssistantBCHUserControlSortFieldItem1,
                Resources.AssistantBCHUserControlSortFieldItem2,
                Resources.AssistantBCHUserControlSortFieldItem3,
                Resources.AssistantBCHUserControlSortFieldItem4});
            sortFieldComboBox.Location = new System.Drawing.Point(428, 96);
            sortFieldComboBox.Name = "sortFieldComboBox";
            sortFieldComboBox.Size = new System.Drawing.Size(152, 21);
            sortFieldComboBox.TabIndex = 11;

            // nominalValuesCheckBox
            nominalValuesCheckBox.AutoSize = true;
            nominalValuesCheckBox.Location = new System.Drawing.Point(10, 132);
            nominalValuesCheckBox.Name = "nominalValuesCheckBox";
            nominalValuesCheckBox.Size = new System.Drawing.Size(105, 17);
            nominalValuesCheckBox.TabIndex = 12;
            nominalValuesCheckBox.Text = Resources.AssistantBCHUserControlNominalValuesCheckBox;
            nominalValuesCheckBox.UseVisualStyleBackColor = true;

            // titleCheckBox
            titleCheckBox.AutoSize = true;
            titleCheckBox.Location = new System.Drawing.Point(10, 167);
            titleCheckBox.Name = "titleCheckBox";
            titleCheckBox.Size = new System.Drawing.Size(147, 17);
            titleCheckBox.TabIndex = 13;
            titleCheckBox.Text = Resources.AssistantBCHUserControlTitleCheckBox;
            titleCheckBox.UseVisualStyleBackColor = true;

            // label5
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(14, 64);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(106, 13);
            label5.TabIndex = 21;
            label5.Text = Resources.AssistantBCHUserControlPeriodLabel;

            // periodComboBox
            periodComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            periodComboBox.FlatStyle = FlatStyle.Flat;
            periodComboBox.FormattingEnabled = true;
            periodComboBox.Items.AddRange(new object[] {
                Resources.AssistantBCHUserControlPeriodIntraday,
                Resources.AssistantBCHUserControlPeriodDaily,
                Resources.AssistantBCHUserControlPeriodMonthly,
                Resources.AssistantBCHUserControlPeriodQuarter});
            periodComboBox.Location = new System.Drawing.Point(213, 60);
            periodComboBox.Name = "periodComboBox";
            periodComboBox.Size = new System.Drawing.Size(84, 21);
            periodComboBox.TabIndex = 6;

            // label4
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(13, 27);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(104, 13);
            label4.TabIndex = 20;
            label4.Text = Resources.AssistantBCHUserControlDatesLabel;

            // beginDateSelector
            beginDateSelector.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            beginDateSelector.Location = new System.Drawing.Point(213, 248);
            beginDateSelector.Name = "beginDateSelector";
            beginDateSelector.Size = new System.Drawing.Size(239, 27);
            beginDateSelector.TabIndex = 4;
            beginDateSelector.Today = false;

            // dadosDeCompanhiaCheckBox
            dadosDeCompanhiaCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            dadosDeCompanhiaCheckBox.AutoSize = true;
            dadosDeCompanhiaCheckBox.Location = new System.Drawing.Point(19, 233);
            dadosDeCompanhiaCheckBox.Name = "dadosDeCompanhiaCheckBox";
            dadosDeCompanhiaCheckBox.Size = new System.Drawing.Size(115, 17);
            dadosDeCompanhiaCheckBox.TabIndex = 3;
            dadosDeCompanhiaCheckBox.Text = Resources.AssistantBCHUserControlDadosDeCompanhiaCheckBox;
            dadosDeCompanhiaCheckBox.UseVisualStyleBackColor = true;

            // symbolComboBox
            symbolComboBox.DropDownSizeMode = AutoComplete.DropDownSizeModes.AutoSize;
            symbolComboBox.DropDownWidth = 150;
            symbolComboBox.Location = new System.Drawing.Point(16, 26);
            symbolComboBox.Name = "symbolComboBox";
            symbolComboBox.Size = new System.Drawing.Size(167, 22);
            symbolComboBox.TabIndex = 1;
            symbolComboBox.Value = Resources.AssistantBCHUserControlSymbolDefault;

            // errorProvider
            errorProvider.ContainerControl = this;

            // BCHUserControl
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            Controls.Add(symbolComboBox);
            Controls.Add(dadosDeCompanhiaCheckBox);
            Controls.Add(groupBox1);
            Controls.Add(beginDateSelector);
            Controls.Add(label3);
            Controls.Add(multiFieldListSelector);
            Controls.Add(label2);
            Controls.Add(label1);
            Name = "BCHUserControl";
            Size = new System.Drawing.Size(716, 518);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((ISupportInitialize)(intradayPeriodUpDown)).EndInit();
            ((ISupportInitialize)(numberLinesUpDown)).EndInit();
            ((ISupportInitialize)errorProvider).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// A symbol change may turn an empty formula into a full one, or back, so the formula is
        /// rebuilt.
        /// </summary>
        private void OnSymbolValueChanged(object sender, EventArgs e)
        {
            RefreshOutput();
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Period keys compared with the selected period item's Key. Only these two get special
        /// handling in BuildFormula and OnPeriodValueChanged.
        /// </summary>
        private static class Periods
        {
            public const string Intraday = "I";
            public const string Daily = "D";
        }

        #endregion
    }
}
