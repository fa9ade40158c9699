/*
 * Rewrites a formula that calls a BCRTD or BCDDE Communicator macro into an IEXCEL call built from
 * its IDs value. TryConvert leaves result empty and returns false at any failed step.
 */
using System;
using System.Text.RegularExpressions;

namespace Broadcast.AddIn.Converter
{
  public class DDEMacroConverter : IMacroConverter
  {
    private const string FORMULABASE = "BC|";

    public string FormulaBase
    {
      get
      {
        return "BC|";
      }
    }

    public bool TryConvert(string formula, out string result)
    {
      result = string.Empty;
      if (string.IsNullOrEmpty(formula))
        return false;
      // Group 2 lazily captures the text between the macro name and its first "("; the whole
      // match, that "(" included, is what gets replaced later.
      Match match1 = Regex.Match(formula, "(BCRTD.Communicator|BCDDE.Communicator)(.*?)\\(", RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);
      if (!match1.Success)
        return false;
      string macro = match1.Value;
      string arguments = match1.Groups["2"].Value;
      if (string.IsNullOrEmpty(macro))
        return false;
      if (string.IsNullOrEmpty(arguments))
        return false;
      // Group 1 is the text after ",IDs=" up to the first ")".
      Match match2 = Regex.Match(arguments, ",IDs\\s*=(.*?)\\)", RegexOptions.IgnoreCase);
      if (!match2.Success)
        return false;
      string topic = match2.Groups["1"].Value;
      if (string.IsNullOrEmpty(topic))
        return false;
      // E.g. "A;B" becomes "{A,B}"; a value containing "=" is kept as it is.
      if (topic.IndexOf("=", StringComparison.OrdinalIgnoreCase) == -1)
      {
        topic = topic.Replace(";", ",");
        topic = string.Concat("{", topic, "}");
      }
      string ids = match2.Groups["1"].Value;
      if (string.IsNullOrWhiteSpace(ids))
        return false;
      if (ids.IndexOf(";", StringComparison.OrdinalIgnoreCase) > -1)
        ids = ids.Replace(";", ",");
      ids = "{\"" + ids + "\"}";
      // Replaces every copy of the matched text. With IDs "A;B" it inserts IEXCEL("{A,B}",{"A,B"},
      // and the formula's remaining text follows.
      formula = formula.Replace(macro, string.Format("IEXCEL(\"{0}\",{1}", topic, ids));
      result = formula;
      return true;
    }

    /// <summary>
    /// Module initialisation call of the hidden code (see DEVELOPERS.md); it has no work here.
    /// </summary>
    internal static void ConvertCells()
    {
    }

    /// <summary>
    /// Same as ConvertCells, under its hidden name.
    /// </summary>
    internal static void Ⴗ()
    {
    }
  }
}
