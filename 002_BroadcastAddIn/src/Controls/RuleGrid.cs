/*
 * Builds the column layout of a WinForms grid that edits rule conditions, binding each column by
 * DataPropertyName to the Symbol, Field, ValueType, InitialComparer, InitialValue, Condition,
 * FinalComparer and FinalValue properties of the bound rows. The constructor adds nothing, so
 * InitializeComponent must run before the grid shows any columns; it calls one Create method per
 * column and appends all nine in left-to-right order, ending with the delete button column.
 * SymbolColumn, FieldColumn, ValueTypeColumn, InitialComparerColumn and InitialValueColumn are not
 * declared in this class, while the last four column properties are private here.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Properties;

#endregion

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// A grid to manage rule conditions.
    /// </summary>
    public class RuleGrid : DataGridViewBase
    {
        /// <summary>
        /// Gets or sets the condition column.
        /// </summary>
        /// <value>The condition column.</value>
        private DataGridViewComboBoxColumn ConditionColumn { get; set; }
        /// <summary>
        /// Gets or sets the final comparer column.
        /// </summary>
        /// <value>The final comparer column.</value>
        private DataGridViewComboBoxColumn FinalComparerColumn { get; set; }
        /// <summary>
        /// Gets or sets the final value column.
        /// </summary>
        /// <value>The final value column.</value>
        private DataGridViewTextBoxColumn FinalValueColumn { get; set; }
        /// <summary>
        /// Gets or sets the delete column.
        /// </summary>
        /// <value>The delete column.</value>
        private DataGridViewButtonDeleteColumn DeleteColumn { get; set; }

        /// <summary>
        /// Creates an empty grid; a second call to InitializeComponent would append another nine
        /// columns, so it should run once per instance.
        /// </summary>
        public RuleGrid()
            : base()
        {
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        public void InitializeComponent()
        {
            SymbolColumn = CreateSymbolColumn();

            FieldColumn = CreateFieldColumn();

            ValueTypeColumn = CreateValueTypeColumn();

            InitialComparerColumn = CreateInitialComparerColumn();

            InitialValueColumn = CreateInitialValueColumn();

            ConditionColumn = CreateConditionColumn();

            FinalComparerColumn = CreateFinalComparerColumn();

            FinalValueColumn = CreateFinalValueColumn();

            DeleteColumn = BcLinkGridUtils.CreateDeleteColumn();

            Columns.AddRange(
                new DataGridViewColumn[9]
                    {
                        SymbolColumn, FieldColumn, ValueTypeColumn, InitialComparerColumn, InitialValueColumn, ConditionColumn, FinalComparerColumn, FinalValueColumn, DeleteColumn
                    });
        }

        /// <summary>
        /// Creates the symbol column.
        /// </summary>
        private DataGridViewTextBoxColumn CreateSymbolColumn()
        {
            // Fill is set only on this column, so it absorbs the grid's spare width while the
            // others keep fixed widths.
            var column = new DataGridViewUpperCaseTextBoxColumn
                             {
                                 AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                                 Width = 100,
                                 HeaderText = Resources.RuleGrid_SymbolText,
                                 DataPropertyName = "Symbol"
                             };
            // NullValue is the text shown when the bound Symbol is null, so such rows display
            // blank rather than raising a formatting error.
            column.DefaultCellStyle.NullValue = string.Empty;
            // DataSourceNullValue is what gets written back when the user clears the cell, so
            // Symbol receives an empty string instead of DBNull.
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;
            // Typing stops at 18 characters; this limits only the editing control, so longer
            // values loaded from the source still display in full.
            column.MaxInputLength = 18;
            // Blocks header-click sorting so the condition rows keep their bound order.
            column.SortMode = DataGridViewColumnSortMode.NotSortable;

            return column;
        }

        /// <summary>
        /// Creates the field column.
        /// </summary>
        private DataGridViewTextBoxColumn CreateFieldColumn()
        {
            // Fixed at 70 pixels with no autosizing, unlike the symbol column.
            var column = new DataGridViewUpperCaseTextBoxColumn
                             {
                                 AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                                 Width = 70,
                                 HeaderText = Resources.RuleGrid_FieldText,
                                 DataPropertyName = "Field"
                             };
            // Same null handling as the symbol column: blank on display, empty string written
            // back.
            column.DefaultCellStyle.NullValue = string.Empty;
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;
            // At most 10 characters may be typed into a field name.
            column.MaxInputLength = 10;
            column.SortMode = DataGridViewColumnSortMode.NotSortable;

            return column;
        }

        /// <summary>
        /// Creates the value type column.
        /// </summary>
        private DataGridViewComboBoxColumn CreateValueTypeColumn()
        {
            // ValueType here is an enumeration offering None, Value and Percent, not
            // System.ValueType; without DisplayMember or ValueMember the items are the enum values
            // themselves, so a bound value outside this array raises the grid's DataError.
            var column = new DataGridViewComboBoxColumn
                             {
                                 HeaderText = Resources.RuleGrid_ValueTypeText,
                                 Width = 85,
                                 DataSource = new ValueType[]
                                                  {
                                                      ValueType.None,
                                                      ValueType.Value,
                                                      ValueType.Percent,
                                                  },
                                 DataPropertyName = "ValueType"
                             };
            // A null ValueType is displayed as the culture string ToStringCulture returns for
            // None.
            column.DefaultCellStyle.NullValue = ValueType.None.ToStringCulture();
            // Clearing the cell writes that same None string back to the bound property.
            column.DefaultCellStyle.DataSourceNullValue = ValueType.None.ToStringCulture();

            return column;
        }

        /// <summary>
        /// Creates the comparison operator column.
        /// </summary>
        private DataGridViewComboBoxColumn CreateInitialComparerColumn()
        {
            // The seven comparers listed here match those in CreateFinalComparerColumn, so both
            // sides of a rule offer the same operators.
            var column = new DataGridViewComboBoxColumn
                             {
                                 HeaderText = Resources.RuleGrid_InitalComparerText,
                                 Width = 95,
                                 DataSource = new ComparerType[]
                                                  {
                                                      ComparerType.None,
                                                      ComparerType.Equal,
                                                      ComparerType.Diff,
                                                      ComparerType.Greater,
                                                      ComparerType.GreaterEqual,
                                                      ComparerType.Lower,
                                                      ComparerType.LowerEqual,
                                                  },
                                 DataPropertyName = "InitialComparer"
                             };
            // Null comparers display as None, and cleared cells write None's string back.
            column.DefaultCellStyle.NullValue = ComparerType.None.ToStringCulture();
            column.DefaultCellStyle.DataSourceNullValue = ComparerType.None.ToStringCulture();

            return column;
        }

        /// <summary>
        /// Creates the content column.
        /// </summary>
        private DataGridViewTextBoxColumn CreateInitialValueColumn()
        {
            // The nested DefaultCellStyle initializer sets WrapMode on the column's existing style
            // object instead of assigning a new style, so the later style settings modify that
            // same object.
            var column = new DataGridViewUpperCaseTextBoxColumn
                             {
                                 DefaultCellStyle =
                                     {
                                         WrapMode =
                                             DataGridViewTriState
                                             .False
                                     },
                                 HeaderText = Resources.RuleGrid_InitialValueText,
                                 DataPropertyName = "InitialValue"
                             };
            column.DefaultCellStyle.NullValue = string.Empty;
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;
            // Initial values are capped at 10 typed characters, the same limit as the final value
            // column.
            column.MaxInputLength = 10;
            column.Width = 78;
            // Right alignment lines up the typed values by their last character, as numbers
            // usually are.
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

            return column;
        }

        /// <summary>
        /// Creates the condition column.
        /// </summary>
        private DataGridViewComboBoxColumn CreateConditionColumn()
        {
            // Condition sits between the initial and final comparison columns and offers None, Or
            // and And.
            var column = new DataGridViewComboBoxColumn
                             {
                                 HeaderText = Resources.RuleGrid_ConditionText,
                                 Width = 75,
                                 DataSource = new ConditionType[]
                                                  {
                                                      ConditionType.None,
                                                      ConditionType.Or,
                                                      ConditionType.And,
                                                  },
                                 DataPropertyName = "Condition"
                             };
            // A null Condition shows as None rather than an empty combo cell.
            column.DefaultCellStyle.NullValue = ConditionType.None.ToStringCulture();
            // Clearing the cell stores None's string in the bound Condition property.
            column.DefaultCellStyle.DataSourceNullValue = ConditionType.None.ToStringCulture();

            return column;
        }

        /// <summary>
        /// Creates the comparison operator column.
        /// </summary>
        private DataGridViewComboBoxColumn CreateFinalComparerColumn()
        {
            // Binds to FinalComparer; apart from the header and property name it is built the same
            // way as CreateInitialComparerColumn.
            var column = new DataGridViewComboBoxColumn
                             {
                                 HeaderText = Resources.RuleGrid_FinalComparerText,
                                 Width = 95,
                                 DataSource = new ComparerType[]
                                                  {
                                                      ComparerType.None,
                                                      ComparerType.Equal,
                                                      ComparerType.Diff,
                                                      ComparerType.Greater,
                                                      ComparerType.GreaterEqual,
                                                      ComparerType.Lower,
                                                      ComparerType.LowerEqual,
                                                  },
                                 DataPropertyName = "FinalComparer"
                             };
            // As with the initial comparer, null displays as None.
            column.DefaultCellStyle.NullValue = ComparerType.None.ToStringCulture();
            // A cleared cell writes None's string back to FinalComparer.
            column.DefaultCellStyle.DataSourceNullValue = ComparerType.None.ToStringCulture();

            return column;
        }

        /// <summary>
        /// Creates the content column.
        /// </summary>
        private DataGridViewTextBoxColumn CreateFinalValueColumn()
        {
            // Built the same way as the initial value column but bound to FinalValue, so edits to
            // one do not touch the other.
            var column = new DataGridViewUpperCaseTextBoxColumn
                             {
                                 DefaultCellStyle =
                                     {
                                         WrapMode =
                                             DataGridViewTriState
                                             .False
                                     },
                                 HeaderText = Resources.RuleGrid_FinalValueText,
                                 DataPropertyName = "FinalValue"
                             };
            // Null FinalValue shows blank.
            column.DefaultCellStyle.NullValue = string.Empty;
            // A cleared cell writes an empty string to FinalValue rather than DBNull.
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;
            // Final values are limited to 10 typed characters.
            column.MaxInputLength = 10;
            // Width is set after the initializer, giving 78 pixels, the same as the initial value
            // column.
            column.Width = 78;
            // Right-aligned to match the initial value column.
            column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

            return column;
        }
    }
}
