/*
 * Validates and sends one symbol's row of field values to a server, then reports a single status
 * back through the base class callback. SendAsync rejects the call if the connection is down or
 * not ready, if it comes too soon after the last accepted call, or if it falls outside the
 * symbol's schedule. It then marks the object suspended and sends each changed, known and
 * correctly formatted field as its own asynchronous message, recording errors in the per-field
 * cache. Only the last field's pass calls Notify, which picks one status from the connection, the
 * cached field results, snapshot delay and schedule, and clears the suspension.
 */
using System;
using System.Linq;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Contributor;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Business
{
    public class ContributorBusiness : ContributorBaseBusiness
    {
        #region Properties

        // Data for SNAPSHOT
        public bool Suspended { get; private set; }
        /// <summary>
        /// Time of day of the last call that passed the rate check; it starts at zero, so the first
        /// call passes.
        /// </summary>
        public TimeSpan LastTime { get; private set; }

        #endregion

        #region Constructors

        public ContributorBusiness(string symbol, object[] fields, ContributorCallback callback)
            : base(symbol, fields, callback)
        {
        }

        #endregion

        #region Methods do Public

        /// <summary>
        /// Values are read by the same index as Fields, so values needs at least Fields.Length
        /// entries; a shorter array throws outside the per-field try and ends in the outer catch.
        /// With ignoreRules true, unchanged values go through the change check with that flag and
        /// the rule check is skipped.
        /// </summary>
        public void SendAsync(object[] values, bool ignoreRules = false)
        {
            if (Suspended) return;
            if (IsDisposed) return;

            // The lock covers only the connection, rate and schedule checks; the sending loop
            // below runs outside it.
            lock (this)
            {
                // VALIDA SE CONECTADO
                if (BcLink.Connection == BcLinkConnectionStatus.Disconnected)
                {
                    OnCallback(Resources.SpcConnectionNotSpecifiedAtConfiguration);
                    return;
                }

                // VALIDA SE ESTÁ EMPACOTADO
                if (BcLink.Connection == BcLinkConnectionStatus.DisconnectionError || BcLink.Connection == BcLinkConnectionStatus.ConnectionWait)
                {
                    OnCallback(BroadcastError.Connection);
                    return;
                }

                // PROCESSAMENTO COM LIMITE DE TENTATIVAS
                TimeSpan currentTime = DateTime.Now.TimeOfDay;

                // Math.Abs keeps the gap positive when the current time of day is earlier than
                // LastTime, as after midnight. Example: UpdateFrequency 500, LastTime
                // 10:00:00.000, call at 10:00:00.300 gives 300, which is not above 500, so the
                // call returns; at 10:00:00.600 it passes and LastTime moves.
                double secs = Math.Abs(currentTime.Subtract(LastTime).TotalSeconds);

                // Calls that arrive within UpdateFrequency milliseconds of the last accepted one
                // return silently, with no callback, so the caller gets no status for them.
                if (secs * 1000 > BcLink.ServerConfiguration.UpdateFrequency)
                {
                    LastTime = DateTime.Now.TimeOfDay;
                }
                else
                {
                    return;
                }

                // VALIDA HORÁRIO
                TimeSpan startTime = TimeSpan.MinValue;
                TimeSpan endTime = TimeSpan.MinValue;
                // Only symbols with a configured hour range are schedule-checked; others pass.
                if (HourManager.TryGetHour(Symbol, out startTime, out endTime))
                {
                    if (HourManager.IsOutScheduleTime(startTime, endTime))
                    {
                        OnCallback(String.Format(ExceptionStrings.HourValidationError1, startTime, endTime));
                        return;
                    }
                }
            }

            // VALIDA FLAG DE SUSPENDED PARA PROCESSAR PARA O SERVER
            SuspendRequest();

            // PROCESSA PARA O SERVER
            // The outer catch only logs and resumes. Per-field failures are caught inside the loop
            // so the remaining fields still go out.
            try
            {
                // From here the object is suspended, so a later SendAsync returns at once until
                // Notify or an error handler resumes it.
                for (int index = 0; index < Fields.Length; index++)
                {
                    // True only on the final pass; with three fields, only index 2 gets true, so
                    // only that field's outcome calls Notify.
                    bool isLastSnapshot = (index >= Fields.Length - 1);

                    // PROCESSA VALORES
                    string field = XLApp.IsValid(Fields[index]) ? Fields[index].ToString().ToUpper() : String.Empty;
                    // The raw value is what the change check, the cache and the rule check use;
                    // formattedValue is only what goes to the server.
                    string value = DataParser.GetValue(values[index]);
                    string formattedValue = value;

                    // A failure in one field is turned into a client error for that field and the
                    // loop moves on to the next.
                    try
                    {
                        // VALIDA MUDANÇA DE VALOR, SENÃO NÃO ENVIA
                        if (!HasChanges(Symbol, field, value, ignoreRules))
                        {
                            // An unchanged field is not sent, but if it is the last one Notify
                            // still runs so the status is reported and the suspension cleared.
                            ResponseClientCallback(Symbol, field, isLastSnapshot);
                            continue;
                        }

                        // VALIDA SE O CAMPO É DISPONÍVEL
                        if (!BcLink.ServerConfiguration.AvalaibleFields.Contains(field))
                        {
                            // The first message is stored as the status error; the second, built
                            // with the field error code, becomes the cached result that Notify
                            // reports.
                            ErrorClientCallback(Symbol, field, value, formattedValue,
                                String.Format(ExceptionStrings.DataValidationError, field), String.Format(ExceptionStrings.DataValidationError, BroadcastError.Field), isLastSnapshot);
                            continue;
                        }

                        // PARSE DE FORMATAÇÃO DE DADOS
                        DataType dataType = ContributorValidator.GetDataType(field);
                        // Reset so a failed parse passes a defined value to the error callback.
                        formattedValue = value;
                        if (TryParseFormat(dataType, value, out formattedValue) == false)
                        {
                            ErrorClientCallback(Symbol, field, value, formattedValue,
                                String.Format(ExceptionStrings.DataValidationError, field), String.Format(ExceptionStrings.DataValidationError, BroadcastError.Value), isLastSnapshot);
                            continue;
                        }

                        if (ignoreRules == false)
                        {
                            // VALIDA REGRAS (NO CACHE)
                            ContributorValidator.GetQuoteForRule(Symbol, field, dataType);
                            // The quote is loaded for the rule check just before the rule itself
                            // runs; the rule is checked against the unformatted value.
                            if (RuleManager.IsValid(Symbol, field, dataType, value) == false)
                            {
                                ErrorClientCallback(Symbol, field, value, formattedValue, string.Empty, String.Format(ExceptionStrings.DataValidationError, BroadcastError.Rule), isLastSnapshot);
                                continue;
                            }
                        }

                        // ATUALIZA CACHE
                        BcLinkData.UpdateValue(Symbol, field, value);

                        // ENVIA PARA O SERVER
                        string message = String.Format("{0}|{1}|{2}|{3}", Symbol, field, formattedValue, DateTime.Now);

                        // The reply is handled on the service's thread. isLastSnapshot is declared
                        // in the loop, so each reply reads the value of its own field's pass.
                        Service.SpcAsync.Execute(BcLink.ServiceName, BcLink.TopicName, message, (data) =>
                        {
                            // Replies can arrive after disposal; they are then dropped with no
                            // callback.
                            if (this.IsDisposed == true) return;

                            try
                            {
                                ResponseServerCallback(Symbol, field, value, formattedValue, data, isLastSnapshot);
                            }
                            catch (Exception ex)
                            {
                                ErrorServerCallback(Symbol, field, value, formattedValue, ex, isLastSnapshot);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Exceptions here carry the link error code as the cached result and the
                        // exception text as the status error.
                        ErrorClientCallback(Symbol, field, value, formattedValue, ex.Message,
                            String.Format(ExceptionStrings.DataValidationError, BroadcastError.BcLink), isLastSnapshot);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-field try reach here; resuming lets later calls
                // through, though no status callback is made.
                Log.Error(ex, false);
                ResumeRequest();
            }
        }


        // LIMPA REQUESTS EM ESPERA
        public void ClearRequest()
        {
            // Clears both the suspension and the rate limit, so the next SendAsync is accepted
            // right away.
            Suspended = false;
            LastTime = TimeSpan.Zero;
        }

        #endregion

        #region Methods do Private - Suspend/Resume

        private void SuspendRequest()
        {
            Suspended = true;
        }

        private void ResumeRequest()
        {
            Suspended = false;
        }

        #endregion

        #region Methods do Private - Callbaks

        /// <summary>
        /// Used when a field was not sent; nothing is cached, and only the last field triggers the
        /// overall status.
        /// </summary>
        private void ResponseClientCallback(string symbol, string field, bool isLastSnapshot)
        {
            if (IsDisposed) return;

            if (isLastSnapshot)
            {
                Notify(symbol, field);
            }
        }

        /// <summary>
        /// A blank reply is treated as neither success nor error and only leads to Notify on the
        /// last field.
        /// </summary>
        private void ResponseServerCallback(string symbol, string field, string value, string formattedValue, string data, bool isLastSnapshot)
        {
            if (IsDisposed) return;

            if (String.IsNullOrWhiteSpace(data))
            {
                data = String.Empty;
            }
            else
            {
                // VALIDA SE HOUVE ERRO NO SERVER E CALLBACK
                if (data.IndexOf(BcLink.NOkMessage, StringComparison.Ordinal) > -1)
                {
                    // The first four characters of the reply are dropped before the rest is passed
                    // on as the server's error text; what is left may be empty.
                    data = data.Substring(4);
                    if (String.IsNullOrWhiteSpace(data))
                    {
                        data = String.Empty;
                    }

                    HandleServerError(symbol, field, value, formattedValue, data);
                }
                else
                {
                    HandleServerSuccess(symbol, field, value, formattedValue);
                }
            }

            // Runs for error and success replies alike, so the last field's reply always reports
            // the combined status.
            if (isLastSnapshot)
            {
                Notify(symbol, field);
            }
        }

        /// <summary>
        /// error is the text shown in the status list and is skipped when blank; errorCallback is
        /// the result code kept in the cache for Notify.
        /// </summary>
        private void ErrorClientCallback(string symbol, string field, string value, string formattedValue, string error, string errorCallback, bool isLastSnapshot)
        {
            if (IsDisposed) return;

            try
            {
                if (!String.IsNullOrWhiteSpace(error))
                {
                    BcLink.AddStatusError(symbol, field, formattedValue, error, true);
                }

                // CACHE
                BcLinkData.UpdateError(symbol, field, value, error, errorCallback);

                // IMPRIME O MESSAGEBOX DE ERROS
                if (isLastSnapshot)
                {
                    Notify(symbol, field);
                }
            }
            catch (Exception ex)
            {
                // If recording the error fails, the object is resumed here so it does not stay
                // suspended with no Notify.
                ResumeRequest();
                Log.Error(ex, false);
            }
        }

        /// <summary>
        /// Calls the base class overload of the same name to record the exception, then notifies on
        /// the last field.
        /// </summary>
        private void ErrorServerCallback(string symbol, string field, string value, string formattedValue, Exception ex, bool isLastSnapshot)
        {
            if (IsDisposed) return;

            try
            {
                // CACHE
                ErrorServerCallback(symbol, field, value, formattedValue, ex);

                // IMPRIME O MESSAGEBOX DE ERROS
                if (isLastSnapshot)
                {
                    Notify(symbol, field);
                }
            }
            catch (Exception ex2)
            {
                ResumeRequest();
                Log.Error(ex2, false);
            }
        }

        #endregion

        #region Methods do Private

        /// <summary>
        /// Returns the first cached error result found in Fields order, skipping null entries; the
        /// field names are upper-cased to match the keys SendAsync caches under.
        /// </summary>
        private bool HasErrorList(string symbol, out string resultCallback)
        {
            bool hasError = false;
            resultCallback = String.Empty;

            if (Fields != null)
            {
                for (int i = 0; i < Fields.Length; i++)
                {
                    if (Fields[i] == null) continue;

                    // RESPONSE DO SERVE DE ERRO NO SET DO CAMPO
                    string field = Fields[i].ToString().ToUpper();
                    BcLinkData data = BcLinkData.Get(symbol, field);

                    if (BroadcastError.IsBroadcastError(data.ResultCallback))
                    {
                        resultCallback = data.ResultCallback;
                        hasError = true;
                        break;
                    }
                }
            }

            return hasError;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match is the only status sent: disconnected,
        /// connection error or wait, this field's cached error, any field's cached error, snapshot
        /// delay, out of schedule, then success. Every path clears the suspension.
        /// </summary>
        private void Notify(string symbol, string field)
        {
            if (IsDisposed) return;

            // field is the last field of the row, so its own cached result is checked before the
            // rest of the list.
            BcLinkData data = BcLinkData.Get(symbol, field);
            string errorCallback = String.Empty;
            int totalMinutes = 0;
            TimeSpan startTime = TimeSpan.MinValue;
            TimeSpan endTime = TimeSpan.MinValue;

            // CASO ESTEJA DESCONECTADO DO BCLINK
            if (BcLink.Connection == BcLinkConnectionStatus.Disconnected)
            {
                OnCallback(Resources.SpcConnectionNotSpecifiedAtConfiguration);
                ResumeRequest();
                return;
            }

            // CASO O PACOTE ESTEJA APRESENTANDO ALGUM ERRO OU ESPERANDO CONEXÃO O BROADCAST DEVERÁ MOSTRA-LO
            if (BcLink.Connection == BcLinkConnectionStatus.DisconnectionError || BcLink.Connection == BcLinkConnectionStatus.ConnectionWait)
            {
                OnCallback(BroadcastError.Connection);
                ResumeRequest();
                return;
            }

            // VALIDAÇÃO DE ERRO DO RESULT CALLBACK DA RESPOSTA
            if (BroadcastError.IsBroadcastError(data.ResultCallback))
            {
                OnCallback(data.ResultCallback);
                ResumeRequest();
                return;
            }

            // VALIDAÇÃO DE RESULT CALLBACK COM ERROS DA LISTA 
            if (HasErrorList(symbol, out errorCallback))
            {
                // Catches errors recorded for earlier fields whose replies or failures came before
                // this last one.
                OnCallback(errorCallback);
                ResumeRequest();
                return;
            }

            // VALIDAÇÃO SE HÁ ATRASO DO SNAPSHOT
            if ((totalMinutes = SnapshotManager.GetMinutes(symbol)) > 0)
            {
                // A positive minute count from the snapshot manager is reported as a delay instead
                // of success.
                OnCallback(String.Format(ExceptionStrings.SnapshotDelayed, totalMinutes));
                ResumeRequest();
                return;
            }

            // Uses the status wording for the schedule message, unlike SendAsync, which uses the
            // exception wording.
            if (HourManager.TryGetHour(symbol, out startTime, out endTime))
            {
                if (HourManager.IsOutScheduleTime(startTime, endTime))
                {
                    OnCallback(String.Format(StatusStrings.HourValidationError2, startTime, endTime));
                    ResumeRequest();
                    return;
                }
            }

            // Reached only when the connection is up and no field, delay or schedule check found a
            // problem.
            OnCallback(StatusStrings.Success);

            ResumeRequest();
        }

        #endregion
    }
}
