/*
 * Validates broadcast contributions from Excel and supports them with a status text per symbol and
 * a mapping of quote fields to numeric or text types. For numeric rules, GetQuoteForRule opens
 * quote-service subscriptions for the items a rule depends on. The two advise callbacks write each
 * parsed update into BcLink.Cache, keyed by item. AdviseCallback keeps its subscription open,
 * while AdviseSingleCallback disconnects after the first value it stores. The cache is shared
 * through BcLink and is also checked to skip subscribing to items that already hold a value.
 */
using System;
using System.Text;
using AESpcNET;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Contributor;
using Broadcast.AddIn.Properties;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Business
{
    public static class ContributorValidator
    {
        /// <summary>
        /// Returns an empty string when the arguments are usable and BroadcastError.Syntax
        /// otherwise. The symbol must pass IsValid, both arrays must be non-null and non-empty, and
        /// they must pair up one to one, so 3 fields with 2 values fail.
        /// </summary>
        public static string ValidateParameters(string symbol, object[] fields, object[] values)
        {
            if (symbol.IsValid() == false)
                return BroadcastError.Syntax;

            if (fields != null && values != null)
            {
                if (fields.Length > 0 && values.Length > 0)
                {
                    if (fields.Length != values.Length)
                        return BroadcastError.Syntax;
                }
                else
                {
                    return BroadcastError.Syntax;
                }
            }
            else
            {
                return BroadcastError.Syntax;
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds the status text from up to three formatted parts in a fixed order. The trading
        /// hours come first when HourManager has them for the symbol, then the snapshot interval
        /// when it is above zero minutes, then always the symbol, field and value line.
        /// </summary>
        public static string GetStatus(string symbol, string field, string formattedValue)
        {
            var builder = new StringBuilder();

            var bopen = TimeSpan.MinValue;
            var bclose = TimeSpan.MinValue;
            if (HourManager.TryGetHour(symbol, out bopen, out bclose))
                builder.AppendFormat(Resources.ContributorValidator_GetStatus_HourLabel, bopen, bclose);

            var interval = SnapshotManager.GetMinutes(symbol);
            if (interval > 0)
            {
                builder.AppendFormat(Resources.ContributorValidator_GetStatus_Interval, interval);                                
            }

            builder.AppendFormat(Resources.ContributorValidator_GetStatus_IntervalRTF, symbol, field, formattedValue);

            return builder.ToString();
        }

        /// <summary>
        /// Handles every update of a continuing subscription. Blank or non-numeric data is dropped,
        /// which leaves the cached value for the item unchanged.
        /// </summary>
        public static void AdviseCallback(string service, string topic, string item, string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return;

            var value = 0d;
            if (Service.SpcAsync.ParseToDouble(data, out value) == false) return;

            BcLink.Cache.AddOrUpdate(item, value);
        }

        /// <summary>
        /// Starts from Text, which is also the result when no quote service is available. Only
        /// error, signed byte and double fields become Numeric; every other listed type, and any
        /// unlisted one, stays Text.
        /// </summary>
        public static DataType GetDataType(string field)
        {
            var result = DataType.Text;

            var spc = Service.SpcAsync;

            if (spc != null)
            {
                var fi = spc.GetQuoteFieldInfo(field);
                switch (fi.DataType)
                {
                    case QuoteDataType.ariQuoteDataError:
                        result = DataType.Numeric;
                        break;
                    case QuoteDataType.ariQuoteDataInt32:
                        break;
                    case QuoteDataType.ariQuoteDataSByte:
                        result = DataType.Numeric;
                        break;
                    case QuoteDataType.ariQuoteDataSmallString:
                        break;
                    case QuoteDataType.ariQuoteDataBoolean:
                        break;
                    case QuoteDataType.ariQuoteDataDouble:
                        result = DataType.Numeric;
                        break;
                    case QuoteDataType.ariQuoteDataDateTime:
                        break;
                    case QuoteDataType.ariQuoteDataUInt32:
                        result = DataType.Text;
                        break;
                    case QuoteDataType.ariQuoteDataInt16:
                        break;
                    case QuoteDataType.ariQuoteDataCurrency:
                        result = DataType.Text;
                        break;
                    case QuoteDataType.ariQuoteDataBigString:
                        result = DataType.Text;
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Subscribes to the quote items a numeric rule needs. It does this only when rules are
        /// configured and a suffix is set, since the suffix goes into every item name it formats.
        /// Each subscription is skipped when the cache already holds a value for that item.
        /// </summary>
        public static void GetQuoteForRule(string symbol, string field, DataType dataType)
        {
            if (BcLink.ClientConfiguration.Rules.Count > 0)            
            if (string.IsNullOrWhiteSpace(BcLink.Suffix) == false)
            {

                if (dataType == DataType.Numeric)
                {
                    var rule = RuleManager.GetRule(symbol, field);
                    if (rule is Rule)
                    {
                        if ((rule as Rule).IsEmpty == false)
                        {
                            String message = string.Empty;
                            // Percent rules need a reference value from the dynamic item, which is
                            // read once through AdviseSingleCallback.
                            if (((Rule)rule).ValueType == ValueType.Percent)                            
                            {
                                message = string.Format(Resources.ContributorValidator_ValidateRule_InitialDynamic, symbol, BcLink.Suffix, field);

                                if (BcLink.Cache.Exists(message as object as string) == false)
                                {
                                    Service.SpcAsync.Connect(Resources.ContributorValidator_ValidateRule_Service, "BCLNK", message as string, AdviseSingleCallback, null);
                                }
                            }

                            var percentage = new Decimal(0);
                            message = string.Empty;
                            // A literal number as the initial value needs no subscription. Only a
                            // name the service accepts as a field is subscribed, and
                            // AdviseCallback keeps its value current. Text that is neither a
                            // number nor a valid field subscribes nothing.
                            if (DataParser.TryParseToDecimal(((Rule)rule).InitialValue, out percentage) == false)
                            {
                                if (Service.SpcAsync.IsValidField((rule as Rule).InitialValue) == true)
                                {
                                    message = string.Format(Resources.ContributorValidator_ValidateRule_InitialField, symbol, BcLink.Suffix, (rule as Rule).InitialValue);

                                    if (BcLink.Cache.Exists(message as object as string) == false)
                                    {
                                        Service.SpcAsync.Connect(Resources.ContributorValidator_ValidateRule_Service, "BCLNK", message as string, AdviseCallback, null);
                                    }
                                }

                            }

                            // Rules without a condition use only the initial value, so the final
                            // value is never subscribed for them.
                            if ((rule as Rule).Condition == ConditionType.None)                            
                                return;
                            

                            var value = new Decimal(0);
                            message = string.Empty;
                            // The final value follows the same rule as the initial value: a
                            // literal number needs no subscription, and a valid field name is
                            // subscribed.
                            if (DataParser.TryParseToDecimal(((Rule)rule).FinalValue, out value) == false)
                            {
                                if (Service.SpcAsync.IsValidField(((Rule)rule).FinalValue) == true)
                                {
                                    message = string.Format(Resources.ContributorValidator_ValidateRule_FinalField, symbol, BcLink.Suffix, ((Rule)rule).FinalValue);

                                    if (BcLink.Cache.Exists(message as object as string) == false)
                                    {
                                        Service.SpcAsync.Connect(Resources.ContributorValidator_ValidateRule_Service, "BCLNK", (string)message, AdviseCallback, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Prefix match ignoring case, so a pattern taken from a lower-cased group list still
        /// matches an upper-case symbol or field: "ab" matches "ABC".
        /// </summary>
        public static bool IsWildCard(string symbolOrField, string pattern)
        {
            return symbolOrField.StartsWith(pattern, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// One-shot variant of AdviseCallback. After the first update that parses as a number, the
        /// value is cached and the subscription is closed. Blank or unparseable data leaves the
        /// subscription open for the next update.
        /// </summary>
        public static void AdviseSingleCallback(string service, string topic, string item, string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return;

            var value = 0d;
            if (Service.SpcAsync.ParseToDouble(data, out value) == false) return;

            BcLink.Cache.AddOrUpdate(item, value);

            // Disconnects only after the cache write, so the first parsed value stays in the cache
            // and later changes of the item no longer replace it.
            Service.SpcAsync.Disconnect(service, topic, item, AdviseSingleCallback);
        }
    }
}
