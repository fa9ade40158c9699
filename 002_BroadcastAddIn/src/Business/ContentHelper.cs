#pragma warning disable 1591

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Converter;

namespace Broadcast.AddIn.Business
{
   internal static class ContentHelper
   {
      public static Boolean IsDelayed(this AESpcNET.QuoteServiceLevel serviceLevel)
      {
         switch (serviceLevel)
         {
            // RealTime and Snapshot are matched exactly and never reported as delayed.
            case AESpcNET.QuoteServiceLevel.RealTime:
            case AESpcNET.QuoteServiceLevel.Snapshot:
               return false;
            default:
               // Values combining Delayed with other bits still count as delayed, since HasFlag
               // tests only the Delayed bit.
               return serviceLevel.HasFlag(AESpcNET.QuoteServiceLevel.Delayed);
         }
      }

      /// <summary>
      /// Item of the server-configuration request to the quote server.
      /// </summary>
      public static String ServerConfigurationName
      {
         get { return "ServerConfiguration"; }
      }

      /// <summary>
      /// Hidden strings under resource-like names (see DEVELOPERS.md): declared, not decoded.
      /// </summary>
      public static String _0__0_quote_is_free_RTQR__BCP_will_not_subscribe
      {
         get { return null; }
      }

      public static String _0__0_status_or_merit_cannot_be_verified__initiating_subscription_on_best_effort_basis_
      {
         get { return null; }
      }

      /// <summary>
      /// Joins the values with the separator; a separator or escape inside a value is preceded by
      /// the escape, so the key can be split back. Null values count as empty.
      /// </summary>
      public static String EncodeString(String[] values, Char separator, Char escape)
      {
         String escapeText = escape.ToString();
         return String.Join(separator.ToString(), values.Select(value => (value ?? String.Empty)
            .Replace(escapeText, escapeText + escape)
            .Replace(separator.ToString(), escapeText + separator)));
      }

      /// <summary>
      /// Text of the file without its blank lines.
      /// </summary>
      public static String RemoveEmptyLines(String filePath)
      {
         return String.Join(Environment.NewLine, File.ReadAllLines(filePath).Where(line => !String.IsNullOrWhiteSpace(line)));
      }

      /// <summary>
      /// Hidden string (see DEVELOPERS.md): declared, not decoded.
      /// </summary>
      internal static String Ⴐ(int a, int b, long c, int d)
      {
         return null;
      }

      /// <summary>
      /// Hidden setter (see DEVELOPERS.md): which property it sets is not known, so it does
      /// nothing.
      /// </summary>
      internal static void ႠႼ<T1, T2>(T2 target, T1 value, char a, int b)
      {
      }
   }
}
