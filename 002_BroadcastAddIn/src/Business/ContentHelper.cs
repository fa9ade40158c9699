#pragma warning disable 1591

using System;
using System.Diagnostics.CodeAnalysis;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Enumerations;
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
   }
}
