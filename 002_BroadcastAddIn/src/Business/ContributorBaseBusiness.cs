using System;
using System.Text.RegularExpressions;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Contributor;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Properties;
using Resources = Broadcast.AddIn.Properties.Resources;

namespace Broadcast.AddIn.Business
{
    public abstract class ContributorBaseBusiness : IDisposable
    {
        #region Constants

        /// <summary>
        /// Placeholders: {0} symbol, {1} field, {2} value inside quotes, {3} a DateTime written as
        /// day/month/two-digit year and 24-hour time without zero padding, e.g. 5/3/24 9:7:2.
        /// </summary>
        public const string SendCommand = "SetaCampo(ISIN:{0},FLD:{1},\"VAL:{2}\",VC:1,DATAHORA:{3:d/M/y H:m:s})";

        /// <summary>
        /// Time of day of the hour entries, e.g. 09:30.
        /// </summary>
        public const string FormatTimeString = "HH:mm";

        /// <summary>
        /// Hidden strings: declared where the code names them; their text is not in the project.
        /// </summary>
        public static string Comma_separator { get { return null; } }

        public static string Contribution_object_value_cannot_be_null { get { return null; } }

        public static string Ⴍ(string value, int key, int check) { return null; }

        #endregion

        #region Properties

        private ContributorCallback Callback { get; set; }

        public bool IsDisposed { get; protected set; }

        public string Symbol { get; private set; }

        public object[] Fields { get; private set; }

        #endregion

        #region Constructors

        public ContributorBaseBusiness(string symbol, object[] fields, ContributorCallback callback)
        {
            Symbol = symbol;
            Fields = fields;
            Callback = callback;
        }

        #endregion

        #region Methods

        public bool HasChanges(string symbol, string field, string value, bool ignoreRules)
        {
            var data = null as object;
            var serverData = null as string;

            //se estiver ignorando as regras ou o force update dos snapshots estiver acionado, sempre envia
            if (ignoreRules || BcLink.ClientConfiguration.Snapshots.ForceUpdate)
                return true;

            //verifica se o force update do Cliente está acionado
            if (BcLink.ClientConfiguration.ForceUpdate)
                return true;

            data = BcLinkData.Get(symbol, field);

            // SKIP: se não conhece ou se não tem resultado ainda atualiza sempre
            if (!(data is BcLinkData))
                return true;
            serverData = ((BcLinkData)data).Value;

            // SKIP: caso o último resultado tenha sido erro de símbolo não envia
            if (((BcLinkData)data).ResultCallback == BroadcastError.Symbol)
                return false;

            // compara o dado que veio do servidor com o valor formatado para ver se houve mudança
            return value != serverData;
        }

        public virtual void Dispose()
        {
            // Repeat calls are ignored; after disposal callbacks are dropped by OnCallback.
            if (IsDisposed)
                return;
            IsDisposed = true;
            Fields = null;
            Callback = null;
        }

        #endregion

        #region Handler

        /// <summary>
        /// Callbacks after disposal or without a handler are silently discarded.
        /// </summary>
        protected void OnCallback(string data)
        {
            if (IsDisposed)
                return;
            if(Callback == null)
                return;
            Callback(data);
        }

        #endregion

        #region Write

        protected void UpdateLastValue(string symbol, string field, string value)
        {
            if (BcLink.ClientConfiguration.Rules.Count <= 0)
                return;

            // Only cells governed by a non-empty rule whose value type is not Value keep a last
            // value for comparison.
            var rule = RuleManager.GetRule(symbol, field);
            if (!(rule is Rule) || ((Rule)rule).IsEmpty || ((Rule)rule).ValueType == ValueType.Value)
                return;

            // Same key as the item the rule's initial reference was cached under (symbol,
            // BcLink.Suffix, field), which is where the previous value is read from.
            var key = string.Format(Resources.ContributorValidator_ValidateRule_InitialDynamic, symbol, BcLink.Suffix, field);
            // The key is only updated, never created here; a last value must already exist in the
            // cache for this symbol and field.
            if (!BcLink.Cache.Exists(key))
                return;

            BcLink.Cache.AddOrUpdate(key, value);
        }

        #endregion

        #region Errors

        /// <summary>
        /// The error code in the form the cell shows it.
        /// </summary>
        public static string GetErrorString(string error)
        {
            return string.Format(Resources.Broadcast_Error_Format, error);
        }

        protected string HandleServerError(string symbol, string field, string value, string formattedValue, string serverError)
        {
            string error;

            // tratando os erros
            error = string.Empty;

            Log.Warning(Resources.Server_Warning_Log, ContributorValidator.GetStatus(symbol, field, formattedValue), serverError);

            // LOG: Caso seja erro do servidor
            if (Regex.IsMatch(serverError, Resources.Server_Error, RegexOptions.IgnoreCase))
                error = RegisterError(symbol, field, value, formattedValue, serverError, BroadcastError.Field);

            // LOG: Caso seja série incorrreta
            else if (Regex.IsMatch(serverError, Resources.Server_Incorrect_Series, RegexOptions.IgnoreCase))
                error = RegisterError(symbol, field, value, formattedValue, serverError, BroadcastError.Value);

            // LOG: ignorando erro de servidor 'conexão perdida com a http'
            else if (Regex.IsMatch(serverError, Resources.Server_Http_Lost, RegexOptions.IgnoreCase))
                error = RegisterWarning(symbol, field, string.Empty, formattedValue, serverError);

            // LOG: erro de servidor 'pagenotfound'
            else if (Regex.IsMatch(serverError, Resources.Server_PageNotFound, RegexOptions.IgnoreCase))
                error = RegisterError(symbol, field, string.Empty, formattedValue, serverError, BroadcastError.Send);

            // LOG: erro de símbolo
            else if (Regex.IsMatch(serverError, Resources.Server_Invalid_Symbol, RegexOptions.IgnoreCase))
                error = RegisterError(symbol, field, value, formattedValue, serverError, BroadcastError.Symbol);

            // LOG: erro no servidor 'spc não conectado'
            else if (Regex.IsMatch(serverError, Resources.Server_Spc_Disconnect, RegexOptions.IgnoreCase))
                error = RegisterError(symbol, field, string.Empty, formattedValue, Resources.Send, BroadcastError.Send);

            // LOG: outros erros provenientes da Http quanto a broadcast
            else
                error = RegisterError(symbol, field, value, formattedValue, serverError, BroadcastError.BcLink);
            return error;
        }

        #endregion

        #region Log

        protected void HandleServerSuccess(string symbol, string field, string value, string formattedValue)
        {
            // Envio com sucesso
            BcLink.AddStatusSuccess(symbol, field, formattedValue, true);

            // Salva o dado conhecido e resultado para validação posterior
            BcLinkData.UpdateSuccess(symbol, field, value);

            // Guardando o valor para comparação no caso de rules
            UpdateLastValue(symbol, field, value);
        }

        protected string ErrorServerCallback(string symbol, string field, string value, string formattedValue, Exception ex)
        {
            var error = string.Empty;
            var serverError = string.Format(Resources.BcLink_Error_Format, BroadcastError.BcLink);

            Log.Error(ex, false);
            error = string.Format(Resources.Exception_Error_Format, ex.Message);

            // registra log no status sem o valor mas com o erro
            BcLink.AddStatusError(symbol, field, formattedValue, error, false);

            // Salva o erro é o dado desconhecido somente
            BcLinkData.UpdateError(symbol, field, value, error, serverError);
            // Returns the BcLink category text rather than the exception message, which only goes
            // to the grid and the store.
            return serverError;
        }

        #endregion

        #region Formatter

        protected bool TryParseFormat(DataType dataType, string value, out string data)
        {
            data = string.Empty;

            if (!XLApp.IsValid(value))
                return false;

            // Without an async service connection nothing is formatted, so callers receive false
            // and an empty string.
            if (Service.SpcAsync == null)
                return false;

            switch (dataType)
            {
                case DataType.Text:
                    data = value.ToString();
                    break;
                case DataType.Numeric:
                    data = FormatDouble(value);
                    break;
                case DataType.DateTime:
                    // Dates return the parser's own result; Text and Numeric always succeed once
                    // the value is valid.
                    return TryParseDateTimeFormat(value, out data);
            }
            return true;
        }

        protected string FormatDouble(object data)
        {
            // Relies on ToString using the point decimal; e.g. "1.5" becomes "1,5" when the
            // configured separator is a comma.
            return data.ToString().Replace(Resources.PointDecimal, Contributor.BcLink.DecimalSeparator);
        }

        protected bool TryParseDateTimeFormat(object data, out string text)
        {
            var value = 0.0;

            text = string.Empty;

            if (!XLApp.IsValid(data))
                return false;

            var date = DateTime.MinValue;
            // A number is read as an OLE Automation date as Excel stores it, e.g. 45000.5 is noon;
            // otherwise the text is parsed with the edit format.
            if (DataParser.TryParseToDouble(data.ToString(), out value))
            {
                // FromOADate throws outside its range, -657435 to 2958466 (both excluded).
                if (!(value > -657435.0 && value < 2958466.0))
                    return false;
                date = DateTime.FromOADate(value);
                text = date.ToString(DataParser.DefaultDateFormat);
            }
            else if (DataParser.TryParseToDateTime(data.ToString(), DataParser.DefaultDateEdit, out date))
                text = date.ToString(DataParser.DefaultDateFormat);
            else
                return false;

            return true;
        }

        #endregion

        #region Helper

        private string RegisterError(string symbol, string field, string value, string formattedValue, string serverError, string broadcastError)
        {
            string switchedError;

            var error = string.Format(Resources.Value_Error_Format, serverError);

            // Formatando o valor de erro para o evento
            if (!string.IsNullOrEmpty(broadcastError))
                switchedError = string.Format(Resources.Broadcast_Error_Format, broadcastError);
            else
                switchedError = string.Empty;

            // Registra o log pós-formatação no grid
            BcLink.AddStatusError(symbol, field, formattedValue, error, false);

            // Salva o erro e ignora os dados conhecidos e resultado para serem reenviados depois
            BcLinkData.UpdateError(symbol, field, value, error, switchedError);

            return switchedError;
        }

        private string RegisterWarning(string symbol, string field, string value, string formattedValue, string serverWarning)
        {
            // Formatando o valor de warning para o evento
            var warning = string.Format(Resources.Broadcast_Warning_Format, serverWarning);

            // Registra o log pós-formatação no grid (usado apenas quando a conexão é perdida e startup está desligado)
            BcLink.AddStatusError(symbol, field, formattedValue, warning, false);

            // Salva o dado como desconhecido para reenviar posteriormente
            BcLinkData.UpdateError(symbol, field, value, warning, string.Empty);

            // warning não é retornado como erro
            return string.Empty;
        }

        #endregion
    }
}
