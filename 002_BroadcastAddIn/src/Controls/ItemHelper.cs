using System.Collections.Generic;
using System.Linq;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Controls;

/// <summary>
/// Provides several methods to perform a conversion from <see cref="AESpcNET.ContentProxyLine"/>
/// and <see cref="AESpcNET.ContentProxyTable"/> to Excel items.
/// </summary>
public static class ItemHelper
{
  /// <summary>
  /// Converts all lines of the <paramref name="quoteManager"/> to Excel items.
  /// </summary>
  /// <param name="quoteManager">The quote manager to convert its lines to Excel items.</param>
  /// <returns>
  /// All lines of the <paramref name="quoteManager"/> to Excel items.
  /// </returns>
  public static IEnumerable<Item> GetSymbols(this AESpcNET.QuoteManager quoteManager)
  {
    // A manager with no data yields a fresh empty list rather than touching its table.
    if (!quoteManager.NoDataAvail)
      return quoteManager.Table.Lines
                         .Select(line => new Item
                         {
                           Key = line[Resources.Symbol].Value,
                           Description = line[Resources.SymbolName].Value,
                         });

    return new List<Item>();
  }

  /// <summary>
  /// Converts all rows of the <paramref name="table"/> to Excel items.
  /// </summary>
  /// <param name="table">Identifies the <see cref="AESpcNET.ContentProxyTable"/> to convert.</param>
  /// <returns>
  /// All rows of the <paramref name="table"/> to Excel items.
  /// </returns>
  public static IEnumerable<Item> TableToItems(this AESpcNET.ContentProxyTable table)
  {
    // The property pattern also rejects a null table, so a null argument returns an empty sequence
    // instead of throwing.
    if (table is { IsValid: true, NoDataAvail: false })
      return table.Lines
                  .Select(line => new Item
                  {
                    Key = line[Resources.Symbol].Value,
                    Description = line[Resources.SymbolName].Value,
                  });

    return Enumerable.Empty<Item>();
  }
}
