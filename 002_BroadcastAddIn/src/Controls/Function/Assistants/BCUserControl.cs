/*
 * Builds formulas from a chosen symbol and selected quote fields. On load it fills the field
 * selector with the quote manager's fields sorted by abbreviation, then sets up symbol lookup as
 * either an async search or a preloaded list. Any change to the symbol or the field selection runs
 * RefreshOutput, which sends the formulas to the parent or clears them. OnLoad reads quoteManager,
 * which only the one-argument constructor sets.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Controls.Function.Assistants
{
    public partial class BCUserControl : AssistantBase
    {
        private AESpcNET.QuoteManager quoteManager;

        public BCUserControl()
        {
            this.InitializeComponent();
        }

        public BCUserControl(AESpcNET.QuoteManager quoteManager)
            : this()
        {
            this.quoteManager = quoteManager;
        }

        protected override void OnPrepared()
        {
            base.OnPrepared();

            this.multiFieldListSelector.SelectedItemsChanged += (sender, e) => this.RefreshOutput();
            this.autoComplete.ValueChanged += (sender, e) => this.RefreshOutput();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            var qfields = this.quoteManager.GetQuoteFields();

            this.multiFieldListSelector.Items = (qfields as IEnumerable<AESpcNET.QuoteFieldInfo>)
                .Select(x => new MultiFieldListSelector.Item { Key = x.Abbreviation, Description = x.Description })
                .OrderBy(x => x.Key);

            if (this.quoteManager.SupportsSymbolSearch)
            {
                // The provider receives the typed text and a callback, and search results come
                // back as a table that is turned into items before the callback gets them.
                this.autoComplete.AsyncSearchProvider = (s, f) =>
                    {
                        this.quoteManager.SearchSymbols(s, false, t => f(ItemHelper.TableToItems(t)));
                    };
            }
            else
            {
                var items = ItemHelper.GetSymbols(this.quoteManager);
                this.autoComplete.SetItems(items);
            }
            this.autoComplete.SetToolTip(Resources.AutoComOut);
            // These settings replace the designer values of AutoSize and 150.
            this.autoComplete.DropDownSizeMode = AutoComplete.DropDownSizeModes.Mixed;
            this.autoComplete.DropDownWidth = 700;
            this.SwapAsync(() => this.autoComplete.Focus());
        }

        internal override string GetHelpTopicId()
        {
            return "QuoteDataVieww.htm";
        }

        internal override string GetTitle()
        {
            return Resources.QlinkTitle;
        }

        private void RefreshOutput()
        {
            var symbol = this.autoComplete.Value;

            // Formulas need both a non-empty symbol and at least one field. For example, symbol X
            // with fields A and B gives two builders, each holding FnBC_O, then X, then the field
            // key.
            if (!string.IsNullOrEmpty(symbol) && this.multiFieldListSelector.HasSelectedItems)
            {
                this.GetParent().SetFormula(
                    this.multiFieldListSelector.GetSelectedItems()
                    .Select(item => new FormulaBuilder(Resources.FnBC_O).AppendText(symbol).AppendText(item.Key)));
                return;
            }
            this.GetParent().ClearFormula();
        }
    }
}
