/*
 * Checks numeric cell values against per-symbol, per-field rules from the client configuration and
 * reports any value a rule flags. GetRule looks a rule up once and caches it by "symbol:field",
 * including rules that were not found, until Clear empties the cache. IsValid gets the rule,
 * resolves each threshold as a literal number or another field's cached value, and optionally
 * scales it as a percentage of the field's previous value. It then applies the initial comparison,
 * and the final comparison joined by And or Or. It returns false only when the rule matches, after
 * posting the error to the status grid and the data layer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Contributor;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Controls.Function.Assistants;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Configuration
{
    public static class RuleManager
    {
        #region private

        /// <summary>
        /// Cache keyed by "symbol:field"; entries hold Rule.Empty when the configuration had no
        /// rule, so later misses skip the FindRule lookup.
        /// </summary>
        private static ConcurrentDictionary<string, Rule> Rules;

        static RuleManager()
        {
            Rules = new ConcurrentDictionary<string, Rule>();
        }

        #endregion

        /// <summary>
        /// Gets the rule.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="field">The field.</param>
        /// <returns>Rule</returns>
        public static Rule GetRule(string symbol, string field)
        {
            // A null or empty key part never reaches the cache or the configuration and yields
            // Rule.Empty.
            if (string.IsNullOrEmpty(symbol) || string.IsNullOrEmpty(field))
                return Rule.Empty;

            string key = string.Format("{0}:{1}", symbol, field);

            Rule rule;
            if (Rules.TryGetValue(key, out rule))
                return rule;

            rule = BcLink.ClientConfiguration.FindRule(symbol, field);
            if (rule == null)
                rule = Rule.Empty;

            // TryAdd keeps an entry another thread stored first, but this call still returns the
            // rule it looked up itself.
            Rules.TryAdd(key, rule);
            return rule;         
        }

        /// <summary>
        /// Returns true when the value passes, including every case where the rule cannot be
        /// applied (non-numeric type, no rules, unparsable value or threshold). Returns false when
        /// the rule's conditions hold for the value.
        /// </summary>
        public static bool IsValid(string symbol, string field, DataType dataType, string value)
        {
            // ignoring not numeric field types
            if (dataType != DataType.Numeric)
                return true;

            // When the configuration holds no rules at all, the per-field lookup is skipped.
            if (BcLink.ClientConfiguration.Rules.Count > 0)
            {
                object rule = (object)GetRule(symbol, field);
                
                // ignoring cells with no rule applied
                if ((rule as Rule).IsEmpty)
                    return true;

                if ((rule as Rule).ValueType == ValueType.None) 
                    return true;                

                if ((rule as Rule).InitialComparer == ComparerType.None)
                    return true;

                decimal auxValue = 0;
                // A value that does not parse as a decimal is not checked.
                if (!DataParser.TryParseToDecimal(value, out auxValue))
                    return true;

                decimal previousValue = 0;
                // The previous value is required only for Percent rules. For other types it stays
                // 0 and GetComparerValue ignores it.
                if (!TryGetPreviousValue(symbol, field, out previousValue) && (rule as Rule).ValueType == ValueType.Percent)
                    return true;

                decimal comparerValue = 0;
                if (!TryGetValue(symbol, field, rule as Rule, (rule as Rule).InitialValue, out comparerValue))
                    return true;

                decimal comparerPreviousValue = GetComparerValue((rule as Rule).ValueType, previousValue, comparerValue);
                // Compare tests the new value against the threshold, e.g. Greater with threshold
                // 100 flags 150 because 150 > 100.
                bool initialCompare = Compare((rule as Rule).InitialComparer, comparerPreviousValue, auxValue);

                // The initial comparison alone decides the result when there is no usable second
                // clause.
                if (initialCompare && ((rule as Rule).Condition == ConditionType.None || (rule as Rule).FinalComparer == ComparerType.None))
                {
                    // The message joins the value and the rule's initial parts with semicolons,
                    // e.g. "150;<type>;<comparer>;100".
                    string message = string.Format("{0};{1};{2};{3}", auxValue, (rule as Rule).ValueType.ToStringCulture(), (rule as Rule).InitialComparer.ToStringCulture(), (rule as Rule).InitialValue);
                    // Atualizando o Grid de status
                    BcLink.AddStatusError(symbol, field, value, message, true);
                    BcLinkData.UpdateError(symbol, field, value, message, string.Format(Resources.Error_Rule, BroadcastError.Rule));
                    return false;
                }

                // At this point the initial comparison did not match, so a rule without a second
                // clause lets the value pass.
                if ((rule as Rule).Condition == ConditionType.None)
                    return true;

                if ((rule as Rule).FinalComparer == ComparerType.None)
                    return true;

                // comparison finally occurs here
                bool finalCompare = false;

                decimal finalValue = 0;
                if (!TryGetValue(symbol, field, rule as Rule, (rule as Rule).FinalValue, out finalValue))
                    return true;

                decimal comparerValue2 = GetComparerValue((rule as Rule).ValueType, previousValue, finalValue);
                finalCompare = Compare((rule as Rule).FinalComparer, comparerValue2, auxValue);

                // With And, initial Greater 100 and final Lower 200, a value of 150 matches both
                // and is flagged. With Or, either match is enough.
                if (Condition((rule as Rule).Condition, initialCompare, finalCompare))
                {
                    object str = string.Format("{0};{1};{2};{3};{4};{5};{6}", auxValue, (rule as Rule).ValueType.ToStringCulture(), (rule as Rule).InitialComparer.ToStringCulture(), (rule as Rule).InitialValue, (rule as Rule).Condition.ToStringCulture(), (rule as Rule).FinalComparer.ToStringCulture(), (rule as Rule).FinalValue);
                    object statusmessage = string.Format(Resources.Error_Rule, BroadcastError.Rule);
                    // Atualizando o Grid de status
                    BcLink.AddStatusError(symbol, field, value, str as string, true);
                    BcLinkData.UpdateError(symbol, field, value, str as string, statusmessage as string);
                    return false;
                }
                else
                {
                    return true;                    
                }
            }
            return true;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public static void Clear()
        {
            Rules.Clear();
        }

        /// <summary>
        /// Only forwards to the monitor's asynchronous send. The rule cache is left as it is.
        /// </summary>
        public static void Update()
        {
            BcLinkFunctions.Monitor.SendAsync(false);
        }
      
        /// <summary>
        /// Tries the get value.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="field">The field.</param>
        /// <param name="rule">The rule.</param>
        /// <param name="comparerValue">The comparer value.</param>
        /// <param name="value">The value.</param>
        /// <returns>bool</returns>
        private static bool TryGetValue(string symbol, string field, Rule rule, string comparerValue, out decimal value)
        {
            // Every failure path returns false with value 0, and IsValid then treats the rule as
            // not applicable.
            value = 0;
            if (string.IsNullOrEmpty(comparerValue))
                return false;

            // A literal number is used directly. Any other text is treated as the name of another
            // field of the same symbol, read from the cache under the item it was subscribed as.
            if (DataParser.TryParseToDecimal(comparerValue, out value))
                return true;

            // Text that is neither a number nor a field the service accepts is rejected without a
            // status entry.
            if (!Service.SpcAsync.IsValidField(comparerValue))
                return false;

            // The format resource is picked by comparing the text with the rule's InitialValue. If
            // InitialValue and FinalValue are the same field name, both use the initial format.
            string key = string.Format(comparerValue == rule.InitialValue ? Resources.ContributorValidator_ValidateRule_InitialField : Resources.ContributorValidator_ValidateRule_FinalField, symbol, BcLink.Suffix, comparerValue);
            // The key is built from the symbol, BcLink.Suffix and the referenced field name, so it
            // names that field's cache entry.
            object cacheItem = BcLink.Cache[key as string];

            //Validando se a celula ja estah no cache
            if (cacheItem == null)
            {       
                // A missing cache entry is reported on the status grid with an empty value, but
                // IsValid still lets the checked value pass.
                string errorMessage = string.Format(Resources.Error_Request, comparerValue);

                // Atualizando o Grid de status
                BcLink.AddStatusError(symbol, field, string.Empty, errorMessage, true);

                return false;
            }

            // The cached object is parsed from its string form. A non-numeric entry is also
            // reported and makes the rule inapplicable.
            bool result = DataParser.TryParseToDecimal(cacheItem.ToString(), out value);
            if (!result)
            {
                //Atualizando o Grid de status
                string messageError = string.Format("Campo: {0}", comparerValue);
                BcLink.AddStatusError(symbol, field, string.Empty, messageError, true);

            }
            return result;
        }        

        /// <summary>
        /// Gets the comparer value.
        /// </summary>
        /// <param name="valueType">Type of the value.</param>
        /// <param name="previousValue">The previous value.</param>
        /// <param name="comparerValue">The comparer value.</param>
        /// <returns>decimal</returns>
        private static decimal GetComparerValue(ValueType valueType, decimal previousValue, decimal comparerValue)
        {
            // Only Percent rescales the threshold. Every other type uses the number as given.
            switch (valueType)
            {
                case ValueType.Percent:
                    return GetPercentualValue(previousValue, comparerValue);
                default:
                    return comparerValue;
            }
        }

        /// <summary>
        /// Gets the percentual value.
        /// </summary>
        /// <param name="previousValue">The previous value.</param>
        /// <param name="percentual">The percentual.</param>
        /// <returns>decimal</returns>
        private static decimal GetPercentualValue(decimal previousValue, decimal percentual)
        {
            // Treats the threshold as a percent change from the previous value, e.g. previous 50
            // and 10 give 50 + 50 * 0.10 = 55, and -10 gives 45.
            return previousValue + (previousValue * (percentual / 100));
        }

        /// <summary>
        /// Tries the get previous value.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns>bool</returns>
        private static bool TryGetPreviousValue(string symbol, string field, out decimal value)
        {
            value = 0;

            // Uses a separate format resource from the field-threshold lookups, keyed by symbol,
            // suffix and the checked field itself.
            string key = string.Format(Resources.ContributorValidator_ValidateRule_InitialDynamic, symbol, BcLink.Suffix, field);
            object cacheItem = BcLink.Cache[key as string];
            if (cacheItem == null)
                return false;

            return DataParser.TryParseToDecimal(cacheItem.ToString(), out value);
        }

        /// <summary>
        /// The new value is always the left operand, so Lower flags values below the threshold.
        /// None and unknown comparers return false.
        /// </summary>
        private static bool Compare(ComparerType comparer, decimal comparerValue, decimal value)
        {
            bool compareResult = false;

            switch (comparer)
            {
                case ComparerType.Equal:
                    compareResult = (value == comparerValue);
                    break;
                case ComparerType.Diff:
                    compareResult = (value != comparerValue);
                    break;
                case ComparerType.Greater:
                    compareResult = (value > comparerValue);
                    break;
                case ComparerType.GreaterEqual:
                    compareResult = (value >= comparerValue);
                    break;
                case ComparerType.Lower:
                    compareResult = (value < comparerValue);
                    break;
                case ComparerType.LowerEqual:
                    compareResult = (value <= comparerValue);
                    break;
                case ComparerType.None:
                default:
                    break;
            }

            return compareResult;
        }

        /// <summary>
        /// None or any unknown condition yields false, so the value passes.
        /// </summary>
        private static bool Condition(ConditionType condition, bool initialCompare, bool finalCompare)
        {
            bool compareResult = false;

            switch (condition)
            {
                case ConditionType.And:                    
                    compareResult = initialCompare && finalCompare;
                    break;
                case ConditionType.Or:
                    compareResult = initialCompare || finalCompare;
                    break;                
                case ConditionType.None:
                default:                    
                    break;
            }

            return compareResult;
        }

    }
}
