/*
 * Contract for a parent that takes one formula or a sequence of formulas, or clears them.
 */
using System.Collections.Generic;
using Broadcast.AddIn.Common;

namespace Broadcast.AddIn.Controls.Function
{
    public interface IFunctionParent
    {
        void SetFormula(FormulaBuilder formula);
        void SetFormula(IEnumerable<FormulaBuilder> formulas);
        void ClearFormula();
    }
}
