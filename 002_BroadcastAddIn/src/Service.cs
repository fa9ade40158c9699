/*
 * Acts as the Excel-DNA add-in entry point: it exposes worksheet functions, starts the quote
 * protocol client and answers ribbon callbacks. A formula's arguments are validated and
 * permission-checked, then either go to Excel's RTD function through TryCallRTD or become an
 * observable subscriber through ExcelAsyncUtil.Observe. All of these share static state: the
 * SpcAsync client, the two configuration objects, the cache and the reconnect timer. AutoOpen must
 * run first, because it loads the configuration, creates the cache, registers the explicit
 * functions, starts BcLink, arms the timer and starts IntelliSense. AutoClose and OnBeginShutdown
 * both call Dispose, which tears these down and ends with the log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ExcelDna.Integration;
using ExcelDna.Integration.Extensibility;
using ExcelDna.Integration.CustomUI;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml.Serialization;

using AESpcNET;
using Broadcast.AddIn;

using Broadcast.AddIn.Utilities;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Rtd;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Controls.Function;
using Broadcast.AddIn.Controls.Function.Assistants;
using Broadcast.AddIn.Monitoring;

using Broadcast.AddIn.Contributor;

using Broadcast.IntelliSense;

namespace Broadcast.AddIn
{
    /// <summary>
    /// Excel calls ribbon callbacks such as OnLoad and GetBcLinkImage by name through COM, so the
    /// class must be COM visible.
    /// </summary>
    [ComVisible(true)]
    public class Service : ExcelRibbon, IExcelAddIn, IDisposable
    {

        /// <summary>
        /// This timer is shared by every instance. StartSpcTimer creates it, TimerReconnect handles
        /// its ticks, the Reconnect function restarts it, and Dispose releases it. It stays null
        /// until AutoOpen runs, which is why Reconnect and the tick handler test for null.
        /// </summary>
        private static System.Timers.Timer SpcTimer;

        private static int _requestCount = 0;

        public static int  RequestCount
        {
            get{ return _requestCount; }
            // The setter clamps negative assignments to zero. For example, decrementing when the
            // count is 0 tries to store -1 and leaves 0.
            set { _requestCount = value; if(_requestCount < 0) _requestCount = 0; }
        }

        /// <summary>
        /// This is assigned only when the tooltip function is enabled in the client configuration.
        /// Otherwise it stays null, which StopIntelliSenseServer checks before revoking.
        /// </summary>
        public static IntelliSenseServer IntelliSenseServer;
        /// <summary>
        /// The single protocol client. Worksheet functions use it for permission checks and
        /// subscriber lookup, the reconnect timer drives it, and the ribbon asks it whether it is
        /// connected. TimerReconnect and Dispose also lock on this object.
        /// </summary>
        public static SimpleProtocolAsync SpcAsync = new SimpleProtocolAsync();
        /// <summary>
        /// This object is populated by Load at the start of AutoOpen. The BcServer and
        /// ToolTipFunction settings read later in AutoOpen come from it.
        /// </summary>
        public static ClientConfiguration ClientConfiguration = new ClientConfiguration();
        /// <summary>
        /// The reference never changes; only its Limit is adjusted, through SetRequestLimit.
        /// </summary>
        public static readonly ServerConfiguration ServerConfiguration = new ServerConfiguration();

        /// <summary>
        /// AutoOpen creates this through CacheFactory.Create with a null argument. It is null
        /// before that, so Dispose checks it.
        /// </summary>
        public static CacheProvider Cache;

        /// <summary>
        /// Separator of the field list that BCArrayInternal joins and SpcArraySubscriber splits.
        /// </summary>
        public static readonly string Delimiter = BroadcastParameters.FieldSplit;

        /// <summary>
        /// OnLoad assigns this. It is null until Excel loads the ribbon, so every invalidation path
        /// tests it before queuing work.
        /// </summary>
        protected IRibbonUI Ribbon;

        #region Excel Functions
            #region BC
            [ExcelFunction(Description = "Broadcast Tempo Real\nCotação em tempo real do ativo solicitado.",
                                    Category = "Broadcast+",
                                    HelpTopic = "Broadcast.AddIn.chm!100")]
            public static object BC([ExcelArgument(Name = "Ativo", Description = "Nome do Ativo. Exemplo: \"PETR4\"")] object symbol,
                                    [ExcelArgument(Name = "Campo", Description = "Nome do campo. Exemplo: \"ULT\"")] object [] fields)
            {
                // An invalid symbol is rejected before ToString is called on it. A symbol that
                // trims to an empty string is rejected at 81 with the same syntax error.
                if(XLApp.IsValid(symbol) == false)
                {
                    return BroadcastError.Syntax;
                }
                
                string key = symbol.ToString().Trim();

                if(key == string.Empty)
                {
                    return BroadcastError.Syntax;
                }

                // The cell or range arguments are flattened into field names. A null or empty
                // result skips the whole block and ends at the syntax error below.
                List<string> fieldsInList = DataParser.FromExcelArray(fields);

                if (fieldsInList != null && fieldsInList.Count > 0)
                {
                    QuoteServiceLevel serviceLevel = QuoteServiceLevel.None;
                    // The permission check fails either when the lookup fails or when it succeeds
                    // with level None. Both cases return a permission error before any RTD topic
                    // or subscriber is created for the symbol.
                    if (!SpcAsync.TryGetPermission(key, out serviceLevel) || serviceLevel == QuoteServiceLevel.None)
                    {
                        return BroadcastError.Permission;
                    }

                    #region BC
                    // One field goes through a direct RTD call. Two or more fields become one
                    // array observable keyed by the symbol and the joined field list, so a cell
                    // asking for three fields opens one subscription rather than three topics.
                    if (fieldsInList.Count == 1)
                    {
                        return BcSingleInternal(key.ToString(), fieldsInList[0]);
                    }
                    #endregion
                    
                    #region BCARRAY
                    else
                    {
                        return BCArrayInternal(key.ToString(), fieldsInList);
                    }   
                    #endregion
                }

                // This is reached only when the field list is null or empty.
                return BroadcastError.Syntax;
            }

            /// <summary>
            /// BC("PETR4";"ULT")
            /// </summary>
            private static object BcSingleInternal(string symbol, string field)
            {
                object valueInternal = null, value;
                // Four topics follow the server name: ProtocolName, SingleMode, the symbol and the
                // field. Excel's RTD function therefore receives six arguments. Both branches hand
                // back what TryCallRTD left in valueInternal: the live value on success, or
                // whatever the failed call left behind.
                if (TryCallRTD(out valueInternal, BroadcastKeyRtd.ProgId, BroadcastKeyRtd.Quote,
                    BroadcastKeyRtd.ProtocolName, BroadcastKeyRtd.SingleMode,
                    symbol, field))
                {
                    value = valueInternal;
                }
                else
                {
                    return valueInternal;
                }

                return value;
            }

            
            /// <summary>
            /// BCARRAY("WINQ15("EXECB";"MIN";"MAX"))
            /// </summary>
            private static object BCArrayInternal(string symbol, List<string> fields)
            {
                /// <summary>
                /// "MIN;MAX;EXECB;EXECS;EXECQTY"
                /// </summary>
                string textFields = string.Join(BroadcastParameters.FieldSplit, fields);

                /// <summary>
                /// "WINQ15#MIN;MAX;EXECB;EXECS;EXECQTY"
                /// </summary>
                string key = symbol + BroadcastParameters.TopicSplit + textFields;

                // Observe calls the factory only when no observable exists yet for this ProgId and
                // key. Every cell asking for the same symbol with the same fields in the same
                // order therefore shares one SpcArraySubscriber. Listing the same fields in a
                // different order produces a different key and a second subscriber.
                return ExcelAsyncUtil.Observe(BroadcastKeyRtd.ProgId, key, delegate()
                      {
                            return new SpcArraySubscriber(key, symbol, textFields);
                      });
            }

            #endregion

            #region BCSERVER
            [ExcelFunction(Description = "Broadcast Serviço Tempo Real\nServiço de Cotação em Tempo Real.",
                        Category = "Broadcast+",
                        ExplicitRegistration = true)]
            public static object BCSERVER([ExcelArgument(Name = "Porta", Description = "Porta de Comunicação")] string port,
                                          [ExcelArgument(Name = "Serviço", Description = "Serviço no qual deseja, se conectar em geral 'BC'")] string service,
                                          [ExcelArgument(Name = "Tópico", Description = "Tópico na qual deseja se conectar")] string topic,
                                          [ExcelArgument(Name = "Item", Description = "Item a ser consultado, em geral é o nome do ativo. Ex.: 'PETR4'")] string item,
                                          [ExcelArgument(Name = "SubItem", Description = "SubItem a ser consultado, em geral é o nome do campo. Ex.: 'ULT'")] string subItem)
            {
                // Port, service, topic and item are required. SubItem is optional and is merged
                // into item only when it is valid.
                if (!XLApp.IsValid(port) || !XLApp.IsValid(service) || !XLApp.IsValid(topic) || !XLApp.IsValid(item))
                {
                    return BroadcastError.Syntax;
                }

                if (XLApp.IsValid(subItem))
                {
                    // The item and subitem are combined through ServerItemFormat into one item
                    // string, so the RTD call below always gets exactly four topics.
                    item = string.Format(BroadcastParameters.ServerItemFormat, item, subItem);
                }

                object valueInternal = null;
                // Port, service and topic are trimmed, and item is upper-cased. Together with the
                // progId and the customserver server name, RTD receives six arguments.
                string[] args = new string[] { port.Trim(), service.Trim(), topic.Trim(), item.ToUpper() };

                // The success flag is not used. The cell shows whatever TryCallRTD left in
                // valueInternal, and a failure has already been logged inside TryCallRTD.
                TryCallRTD(out valueInternal, ConstantData.kRtdProgId, "customserver", args);

                return valueInternal;
            }

            
            #endregion

            #region BCH
            [ExcelFunction(Description = "Broadcast Dados Históricos\nDados históricos do ativo solicitado numa determinada data.",
                        Category = "Broadcast+",
                        HelpTopic = "Broadcast.AddIn.chm!101",
                        ExplicitRegistration = true)]
            public static object BCH([ExcelArgument(Name = "Ativo", Description = "Nome do Ativo. Exemplo: \"PETR4\"")] object symbol,
                            [ExcelArgument(Name = "Campo ou lista de campos", 
                            Description = "Nome do campo ou lista de campos.\nExemplo: \"ULT\" ou \"ULT;MAX;MIN\"\nO campo ou a lista de campos podem ser um range de células.")] 
                            object[]  fields,
                            [ExcelArgument(Name = "Data Inicial", Description = "Data da cotação do ativo em questão no formato \"dia/mês/ano\" (dd/mm/aaaa).\nExemplo: \"30/10/2016\".\nAtenção: insira a data com aspas duplas.")] 
                            object oleInitialDate,
                            [ExcelArgument(Name = "Data Final", Description = "Data da cotação do ativo em questão no formato \"dia/mês/ano\" (dd/mm/aaaa).\nExemplo: \"30/10/2016\".\nAtenção: insira a data com aspas duplas.")] 
                            object oleFinalDate,
                            [ExcelArgumentEx(Name = "Parâmetros Opcionais", 
                            Description = "PERIODO=I : Intradiário (Entre 1 e 240 minutos)- Ex: PERIODO=I15; PERIODO=D : Diário (Padrão); PERIODO=S : Semanal; PERIODO=M : Mensal;\nNOMINAL=S : Série Nominal; NOMINAL=N : Série Ajustada (Padrão);\nOrdenação pelo campo: ASC=CAMPO : crescente; DESC=CAMPO : decrescente", 
                            LongDescription = "PERIODO=I : Intradiário (Entre 1 e 240 minutos)- Ex: PERIODO=I15;\nPERIODO=D : Diário (Padrão);\nPERIODO=S : Semanal;\nPERIODO=M : Mensal;\nNOMINAL=S : Série Nominal;\nNOMINAL=N : Série Ajustada (Padrão);\nASC=CAMPO : ordenação crescente pelo CAMPO;\nDESC=CAMPO : ordenação descrescente pelo CAMPO;\nTITULO=S : Exibe título dos campos;\nLINHAS=X : restringe a resposta em X linhas;")] 
                            params object[] arguments)
            {
                // Parse returns a HistoricalEntity for valid input and some other object
                // otherwise. Any result that is not a HistoricalEntity is reported as a syntax
                // error.
                object validation = HistoricalBusiness.Instance.Parse(symbol, fields, oleInitialDate, oleFinalDate, arguments);
                if(!(validation is HistoricalEntity))
                {
                    return BroadcastError.Syntax;
                }
                
                HistoricalEntity state = validation as HistoricalEntity;
                
                SpcHistoricalSubscriber subscriber = null;
                // A subscriber already registered under the same ObserverKey in
                // SpcAsync.Subscribers is reused. Otherwise a new one is built from the parsed
                // state. Building it before Observe means the delegate simply returns it, and
                // Observe calls that delegate only when it has no observable for this key yet.
                if (Utils.TryGetSubscriber(SpcAsync.Subscribers, state.ObserverKey, out subscriber))
                {
                }
                else
                {
                    subscriber = new SpcHistoricalSubscriber(state);
                }

                // The key is the ObserverKey computed by Parse, so identical historical requests
                // in different cells resolve to one observable.
                return ExcelAsyncUtil.Observe(ContributionRtd.ProgId, state.ObserverKey, delegate()
                {
                    return subscriber;
                });
            }
            #endregion

            #region BCS
            [ExcelFunction(Description = "Broadcast Dados\nDados do ativo solicitado de acordo com o tipo da consulta.",
                        Category = "Broadcast+",
                        HelpTopic = "Broadcast.AddIn.chm!102",
                        ExplicitRegistration = true)]
            public static object BCS([ExcelArgument(Name = "Ativo", Description = "Nome do Ativo. Exemplo: \"PETR4\"")] object symbol,
                                    [ExcelArgument(Name = "Tipo da Consulta", Description = "EVENTOS : Eventos Corporativos do Ativo.\nOpção filtragem das colunas da resposta.\nExemplo: \"EVENTOS=DRF;EVENTO;VALOR\"")]
                                    object[] search,
                                    [ExcelArgumentEx(Name = "Parâmetros Opcionais", Description = "Ordenação pelo campo: ASC=CAMPO : crescente; DESC=CAMPO : decrescente;\nTITULO=S : Exibe título dos campos;\nLINHAS=X : restringe a resposta em X linhas;",
                                    LongDescription = "ASC=CAMPO : ordenação crescente pelo CAMPO;\nDESC=CAMPO : ordenação descrescente pelo CAMPO;\nTITULO=S : Exibe título dos campos;\nLINHAS=X : restringe a resposta em X linhas;\nCAMPO=FILTRO : CAMPO resposta e FILTRO restrição resposta. Exemplo: \"DRF=21/10/2017\";\nCAMPO=FILTRO1;FILTRO2 : CAMPO resposta e FILTRO1;FILTRO2 restringir acordo com range. Exemplo: \"DRF=21/10/2017;30/10/2017\";")] 
                                    params object[] arguments)
            {
                // Validate returns null for invalid input; anything non-null is treated as a
                // DataSetEntity.
                DynamicFilter validation = DataSetBusiness.Instance.Validate(symbol, search, arguments);
                if(validation == null)
                {
                    return BroadcastError.Syntax;
                }

                DataSetEntity state = validation as DataSetEntity;
                
                SpcDataSetSubscriber subscriber = null;
                // This follows the same reuse-or-create pattern as BCH, keyed by the dataset
                // entity's ObserverKey.
                if (Utils.TryGetSubscriber(SpcAsync.Subscribers, state.ObserverKey, out subscriber))
                {
                }
                else
                {
                    subscriber = new SpcDataSetSubscriber(state);
                }
                
                return ExcelAsyncUtil.Observe(ContributionRtd.ProgId, state.ObserverKey, delegate()
                {
                    return subscriber;
                });
            }
            #endregion

            #region XLINTERVAL
            [ExcelFunction(Description = "Função interna do Excel que atualiza a propriedade Application.RTD.ThrottleInterval.",
                            IsMacroType = true,
                            IsHidden = true)]
            public static object XLINTERVAL([ExcelArgument(Name = "Intervalo", 
                                                Description = "Intervalo da cotação.\nCaso não queira setar o ThrottleInterval é só não preencher\n que esta função apenas devolverá o status da cotação.")]
                                                        object interval)
            {
                // The observable is keyed by the interval value itself. Cells passing the same
                // interval share one ThrottleSubscriber, and an omitted argument is passed through
                // unchanged.
                return ExcelAsyncUtil.Observe(ContributionRtd.ProgId, interval, delegate()
                {
                    return new ThrottleSubscriber(interval);
                });
            }
        #endregion

            #region Calculate
            [ExcelFunction(Name = "XLCALC",
                            Description = "Função interna do Excel que faz o cálculo das planilhas abertas.",
                            IsMacroType = true,
                            IsHidden = true)]
            public static Object Calculate()
            {
                // This function is registered as macro type and hidden, so a formula can trigger
                // Excel's calculation while the function stays out of the function wizard.
                XLApp.Calculate();
                return BroadcastKeyRtd.ContributionMode; // This is not important.
            }
            #endregion

            #region CalculateFull
            [ExcelFunction(Name = "XLCALCFULL",
               Description = "Função interna do Excel que força o recálculo completo de todas as células de todas as planilhas abertas.",
               IsMacroType = true,
               IsHidden = true)]
            public static Object CalculateFull()
            {
                // This recalculates every formula in all open workbooks, not only the cells Excel
                // marks as dirty.
                XLApp.CalculateFull();
                return BroadcastKeyRtd.ArrayMode; // This is not important.
            }
            #endregion

            #region CalculateFullRebuid
            [ExcelFunction(Name = "XLCALCFULLREBUILD",
                        Description = "Função interna do Excel que força o recálculo completo de todas as células de todas as planilhas abertas e refaz as dependências de todas as células.",
                        IsMacroType = true,
                        IsHidden = true)]
            public static Object CalculateFullRebuid()
            {
                // On top of the full recalculation done by XLCALCFULL, this also rebuilds the
                // dependencies of all cells.
                XLApp.CalculateFullRebuild();
                return BroadcastKeyRtd.ArrayMode; // This is not important.
            }
            #endregion

            #region BcUpdateLinks
            [ExcelFunction(Name = "BCUPDATELINKS",
                            Description = "Função Broadcast que força a atualização dos links broadcast (BC e BCH) da planilha corrente.",
                            IsMacroType = true,
                            IsHidden = true)]
            public static Object BcUpdateLinks()
            {
                // This is the same link refresh used by the ribbon's update links button.
                XLApp.UpdateLinks();
                return BroadcastKeyRtd.ContributionMode; // This is not important.
            }
            #endregion
            
            #region Reconnect
            [ExcelFunction(IsHidden = true)]
            public static void Reconnect()
            {
                // This only restarts the timer; the next tick decides whether to reconnect, start
                // the client or stop. Before AutoOpen has created the timer, calling it does
                // nothing.
                if (SpcTimer != null)
                {
                    SpcTimer.Start();
                }
            }
            #endregion

            #region BcDiag
            [ExcelFunction(Name = "BCDIAG",
                        Description = "Broadcast Diagnóstico\nFunção que diagnostica possíveis problemas no AddIn de Excel Broadcast+.",
                        Category = "Informações",
                        HelpTopic = "Broadcast.AddIn.chm!103",
                        IsMacroType = true,
                        IsHidden = true)]
            public static string BcDiag([ExcelArgument(Name = "Nível do Log",
                                          Description ="Nível de captura do Log.\nNível = 0 : Log Desligado; Nível = 1 : Captura de Erros; Nível = 2 : Captura de Alertas; Nível = 3 : Captura de informações do sistema; Nível = 4 : Captura do tráfego de dados e informações de funções do sistema (Verbose).")]
                                        int logLevel,
                                        [ExcelArgument(Name = "Tipo do Log",
                                        Description = "Tipo = 0 : Log na Janela de Diagnóstico (Padrão);\nTipo = 1 : Log no Arquivo;\nTipo = 2 : Log no arquivo e na janela de Diagnóstico.")]
                                        int logType)
            {
                // Both integers are cast directly to their enums. The log type is applied before
                // the level, and the string returned by SetLogLevel becomes the cell value.
                LogType logTypeLog = (LogType)logType;
                Log.SetLogType(logTypeLog);
                LogLevel logLevelLog = (LogLevel)logLevel;
                return Log.SetLogLevel(logLevelLog);
            }
            #endregion

            #region BcRand (simulação de cotação)

            [ExcelFunction(Name = "BCRAND", Description=  "Função que Simula uma Cotação Randômica",
            IsHidden = true)]
            public static Object BcRand(object milliseconds)
            {
                // A missing argument defaults to 300, which is then passed to the RandomSubscriber
                // as its interval.
                if (milliseconds == null || milliseconds is ExcelMissing) milliseconds = 300;

                // The observable is keyed by the interval, so every cell using the same value
                // shares one random feed.
                return ExcelAsyncUtil.Observe(ContributionRtd.ProgId, milliseconds, delegate()
                {
                    return new RandomSubscriber(milliseconds);
                });
            }
            #endregion
        #endregion

        public void AutoOpen()
        {
            // The configuration is loaded first, because StartProtocolProvider and
            // StartIntelliSenseServer read its settings later in this method.
            ClientConfiguration.Load();
                
            Log.Initialize();
            Log.Info(BroadcastMessages.StartedInitialized);

            Log.Info(Log.FriendlyNameFull);

            #region Cache
            // The cache must exist before any function or subscriber runs, and Dispose releases it
            // near the end of teardown.
            Cache = CacheFactory.Create(null);
            #endregion

            #region Register Functions
            // BCH and BCS are marked ExplicitRegistration and end in a params argument. They are
            // therefore registered here, after ParamsRegistration expands the trailing params into
            // individual Excel arguments.
            var fieldRegister = new ExcelFunctionRegistration(GetType().GetMethod("BCH", BindingFlags.Static | BindingFlags.Public));
            var fieldRegister2 = new ExcelFunctionRegistration(GetType().GetMethod("BCS", BindingFlags.Static | BindingFlags.Public));
            var parameterRegister = new List<ExcelFunctionRegistration>();
            parameterRegister.Add(fieldRegister);
            parameterRegister.Add(fieldRegister2);
            ExcelRegistration.RegisterFunctions(ParamsRegistration.ProcessParamsRegistrations(parameterRegister));
            #endregion
                
            #region StartRtdServer
            // This registers BCSERVER only when the BcServer setting is disabled; errors are
            // logged and do not stop AutoOpen.
            StartProtocolProvider();

            Log.Info("BcLink Rtd Server was initialized!");
            #endregion

            #region Start RestApi
            // The handler is attached before Initialize so that a connection change raised during
            // initialization still refreshes the ribbon.
            Contributor.BcLink.ConnectionChanged += BcLinkConnectionChanged;
            Contributor.BcLink.Initialize();

            Log.Info("BcLink Rest Api was initialized!");
            #endregion
                
            // The first reconnect tick fires about two seconds after this call; later ticks use a
            // longer interval.
            StartSpcTimer();
            Log.Info("The Broadcast Protocol Provider Service was initialized!");
            
            #region Run Intelissense Server
            StartIntelliSenseServer();
            #endregion

            // COM registration runs last; a failure here is logged and swallowed, so it cannot
            // undo the earlier startup steps.
            TryDllRegisterServer();
        }




        public void Dispose()
        {
            // Both AutoClose and OnBeginShutdown call this method. The flag turns every call after
            // the first into a no-op, and the ribbon handlers and the timer tick also check it.
            if (!this.Disposed)
            {
                this.Disposed = true;

                // Consumers are stopped first: IntelliSense, BcLink, the RTD manager and the
                // protocol provider. The timer and the SpcAsync client they depend on are released
                // only after that.
                StopIntelliSenseServer();
                Contributor.BcLink.Dispose();
                

                BroadcastRtdManager.Dispose();
                StopProtocolProvider();

                // Waits for a tick already inside the lock to finish; a later tick sees Disposed.
                lock (SpcAsync) { }

                // The handler is detached and the timer stopped before SpcAsync is disposed, so no
                // new tick can reach the disposed client. A tick already in flight returns on its
                // Disposed check.
                if (SpcTimer != null)
                {
                    SpcTimer.Elapsed -= TimerReconnect;
                    SpcTimer.Enabled = false;
                    SpcTimer.Stop();
                    SpcTimer.Dispose();
                }

                if (SpcAsync != null)
                {
                    SpcAsync.Dispose();
                }

                // Disposing the cache writes a session marked to persist.
                if (Cache != null)
                {
                    Cache.Dispose();
                }
                
                TryDllUnregisterServer();

                // The log is disposed last so that errors raised by every earlier teardown step
                // can still be written.
                Log.Dispose();
            }

        }

        #region internal methods
        public static bool CheckSpcExists()
        {
            // The file name is built as SimpleProtocolCl, then X64Suffix only in a 64-bit process,
            // then Extension, and combined with the resource folder. Only the file's existence is
            // tested.
            string folder = FunctionHelper.GetPath("Common.ResourceFolder");

            string fileName = BroadcastFileName.SimpleProtocolCl;
            if (Environment.Is64BitProcess)
            {
                fileName = fileName + BroadcastFileName.X64Suffix;
            }

            fileName = fileName + BroadcastFileName.Extension;
            string path = Path.Combine(folder, fileName);

            return File.Exists(path);
        }
        

        /// <summary>
        /// Chama a função RTD do Excel com o progId, o servidor e os tópicos informados.
        /// </summary>
        public static bool TryCallRTD(out object value, string progId, string server, params string[] topics)
        {
            // The value starts as string.Empty so it is assigned on every path, including an
            // exception thrown before TryExcel runs.
            bool conversionSucceeded = true;
            value = string.Empty;
            try
            {
                #region TryCallRTD
                // The array holds the progId, then the server, then the topics. Four topics give a
                // six-element array: index 0 is the progId, index 1 is the server, and indexes 2
                // to 5 are the topics in order.
                object[] parameters = new object[topics.Length + 2];
                parameters[0] = progId;
                parameters[1] = server;
                Array.Copy(topics, 0, parameters, 2, topics.Length);

                XlCall.XlReturn returnValue = XlCall.TryExcel(XlCall.xlfRtd, out value, parameters);
                // Any XlReturn other than success counts as a failure, which is logged with the
                // progId, the server, the joined topics and the return code.
                if (returnValue == XlCall.XlReturn.XlReturnSuccess)
                {
                    conversionSucceeded = true;
                }
                else
                {
                    string errMsg = "Server internal error - conversion unsuccessful";
                    object[] para = new object[] { progId, server, string.Join(BroadcastParameters.FieldSplit, topics), returnValue };
                    Log.Warning(errMsg , para);
                    conversionSucceeded = false;
                }
                #endregion
            }
            catch (Exception e)
            {
                // Exceptions are logged and turned into a false result, so callers never see a
                // throw from the RTD call.
                Log.Error(e, false);
                conversionSucceeded = false;
            }

            return conversionSucceeded;
        }
        
        internal static void SetRequestLimit(int limit)
        {
            // A negative limit is clamped to zero before it is applied. The call does nothing when
            // the configuration has no Limit object.
            if (limit < 0) limit = 0;
            if (ServerConfiguration != null && ServerConfiguration.Limit != null)
            {
                ServerConfiguration.Limit.SetRequestsLimit(limit);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// registra o qualifier no Microsoft Excel.
        /// </summary>
        private void TryDllRegisterServer()
        { 
            // Registration errors are caught and logged so that AutoOpen always completes.
            try
            {
                int bytesLength = ExcelDnaInfo.ExcelDnaUtilFileName.Length;

                Log.Warning("DLL register server: OK", bytesLength);

                DllRegister.RegisterServer();
            }

            catch (Exception e)
            {
                Log.Error(e, false);
            }
        }

        /// <summary>
        /// remove a categoria do Microsoft Excel no registro do Windows.
        /// </summary>
        private void TryDllUnregisterServer()
        {
            // Unregistration errors are logged and swallowed, so the rest of Dispose, including
            // disposing the log, still runs.
            try
            {
                DllRegister.UnregisterServer();
            }
            catch (Exception e)
            {
                Log.Error(e, false);
            }
        }

        private static string GetThrottleIntervalMessage(int throttleInterval)
        {
            // Zero gets its own message, positive values are formatted into the interval message,
            // and negatives get a fixed message. For example, 0 gives ThrottleZero, 250 gives
            // ThrottleInterval formatted with 250, and -1 gives ThrottleNegative.
            if (throttleInterval == 0)
            {
                return BroadcastMessages.ThrottleZero;
            }
            
            if (throttleInterval >= 0)
            {
                return string.Format(BroadcastMessages.ThrottleInterval, throttleInterval);
            }
            
            return BroadcastMessages.ThrottleNegative;
        }

        /// <summary>
        /// inicializa o Intellisense.
        /// </summary>
        private void StartIntelliSenseServer()
        {
            if(ClientConfiguration == null)
                return;
            
            try
            {
                // The server is created and registered only when the tooltip function is enabled.
                // The instance is kept in the static field so that StopIntelliSenseServer can
                // revoke that same object.
                if (ClientConfiguration.ToolTipFunction.Enabled)
                {
                    IntelliSenseServer = new IntelliSenseServer();
                    AERtdServer.RegisterComFunction(IntelliSenseServer);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, false);
            }
        }

        /// <summary>
        /// registra a função BCSERVER quando o servidor broadcast não está habilitado.
        /// </summary>
        private void StartProtocolProvider()
        {
            try
            {
                if (!ClientConfiguration.BcServer.Enabled)
                {
                    var fieldRegister = new ExcelFunctionRegistration(GetType().GetMethod("BCSERVER", BindingFlags.Static | BindingFlags.Public));
                    var parameterRegister = new List<ExcelFunctionRegistration>();
                    parameterRegister.Add(fieldRegister);
                    // BCSERVER has fixed arguments, so it is registered directly without the
                    // params processing used for BCH and BCS.
                    ExcelRegistration.RegisterFunctions(parameterRegister);
                }
                
            }
            catch (Exception e)
            {
                Log.Error(e, false);
            }
        }

        private void StopIntelliSenseServer()
        {
            try
            {
                // The field is null when the tooltip feature was disabled or startup failed, and
                // in that case there is nothing to revoke.
                if (IntelliSenseServer != null)
                {
                    AERtdServer.RevokeComFunction(IntelliSenseServer);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, false);
            }
        }

        private void StopProtocolProvider()
        {
            try
            {
                // ProtocolProvider is disposed whenever it holds protocols, whether they came
                // from BCSERVER (registered when BcServer is disabled) or from RTD topics.
                if (!ProtocolProvider.Instance.IsEmpty)
                {
                    ProtocolProvider.Instance.Dispose();             
                }
            }
            catch (Exception e)
            {
                Log.Error(e, false);
            }
        }


        private void StartSpcTimer()
        {
            Log.Info("StartSpcTimer");
            // The timer stays disabled until Start, so the handler and the interval are in place
            // before the first tick. System.Timers.Timer raises Elapsed on a thread-pool thread,
            // not on Excel's thread.
            SpcTimer = new System.Timers.Timer();
            SpcTimer.Enabled = false;
            SpcTimer.Elapsed += TimerReconnect;
            SpcTimer.Interval = 2000;
            SpcTimer.Start();
        }

        private void TimerReconnect(object sender, EventArgs e)
        {
            try
            {
                // These checks let a tick that fires during or after teardown return without
                // touching the client.
                if (Disposed || SpcTimer == null || SpcAsync == null)
                    return;

                // Stopping first keeps repeating ticks from overlapping while this one works.
                // Every later wait is 20000 ms, so the 2000 ms from StartSpcTimer applies only to
                // the first tick.
                SpcTimer.Stop();
                SpcTimer.Interval = 20000;

                // Dispose takes the same lock, so teardown waits for this block to finish.
                // Disposed is checked again inside because it may have been set while this tick
                // was waiting.
                lock (SpcAsync)
                {
                    if (Disposed)
                        return;

                    // While the client is busy, a client still in the SpcCreated state is asked to
                    // reconnect. The timer is then re-armed so the state is examined again after
                    // 20 seconds.
                    if (SpcAsync.IsBusy)
                    {
                        if (SpcAsync.ConnectionStatus == SpcConnectionStatus.SpcCreated)
                        {
                            SpcAsync.Reconnect();
                        }

                        if (SpcTimer != null)
                        {
                            SpcTimer.Stop();
                            SpcTimer.Start();
                        }
                        return;
                    }

                    // When connected, the timer stays stopped. When disconnected, the client is
                    // started and the timer re-armed. For any other status the timer remains
                    // stopped from the step above until the Reconnect function starts it again.
                    switch (SpcAsync.ConnectionStatus)
                    {
                        case SpcConnectionStatus.Connected:

                            if (SpcTimer != null) SpcTimer.Stop();
                            break;

                        case SpcConnectionStatus.Disconnected:

                            StartSpc();
                            if (SpcTimer != null)
                            {
                                SpcTimer.Start();
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        private static bool StartSpc()
        {
            Log.Info("StartSpc");
            // The method returns false without starting when the client library file is missing.
            // TimerReconnect ignores the result and re-arms the timer, so the check repeats on the
            // next tick.
            if (!CheckSpcExists())
            {
                return false;
            }

            return SpcAsync.Start();
        }

        #endregion

        #region Contributior methods
        /// <summary>
        /// visibility of the BcLink button
        /// </summary>
        public bool GetBcLinkVisible(IRibbonControl control)
        {
            return Contributor.BcLink.Visible;
        }

        /// <summary>
        /// image of the BcLink button according to the connection and the Excel version
        /// </summary>
        public string GetBcLinkImage(IRibbonControl control)
        {
            // The image follows the BcLink connection state. Excel versions 14 and later get the
            // standard image, and earlier versions get the variant named for 2007.
            if (Contributor.BcLink.Connection == Contributor.BcLinkConnectionStatus.Connected)
            {
                if (ExcelDnaUtil.ExcelVersion >= 14)
                {
                    return BroadcastParameters.BcLinkConnectedImage;
                }
                return BroadcastParameters.BcLinkConnectedImage2007;
            }

            if (ExcelDnaUtil.ExcelVersion >= 14)
            {
                return BroadcastParameters.BcLinkDisconnectedImage;
            }
            return BroadcastParameters.BcLinkDisconnectedImage2007;
        }

        /// <summary>
        /// label of the BcLink button according to the connection
        /// </summary>
        public string GetBcLinkLabel(IRibbonControl control)
        {
            // The label names the action a click will perform, so a connected link shows the
            // disconnect label.
            if (Contributor.BcLink.Connection == Contributor.BcLinkConnectionStatus.Connected)
            {
                return BroadcastParameters.BcLinkDisconnectLabel;
            }
            return BroadcastParameters.BcLinkConnectLabel;
        }

        /// <summary>
        /// connects or disconnects BcLink
        /// </summary>
        /// <param name="control"></param>
        public void BcLinkConnectionClick(IRibbonControl control)
        {
            
            ExcelAction action = null;

            // The click toggles the BcLink connection according to its current state.
            if (Contributor.BcLink.Connection == Contributor.BcLinkConnectionStatus.Connected)
            {
                Contributor.BcLink.Disconnect();
            }
            else
            {
                Contributor.BcLink.Connect();
            }

            

            //update the control UI
            if (Ribbon != null)
            {
                // The invalidation is queued as a macro so it runs on Excel's thread. Redrawing
                // the control then calls GetBcLinkImage and GetBcLinkLabel again.
                action = new ExcelAction(delegate()
                {
                    Ribbon.InvalidateControl(control.Id);
                });

            }

            
            
            // The action is null when the ribbon has not loaded, and in that case nothing is
            // queued.
            if (action is ExcelAction)
            {
                ExcelAsyncUtil.QueueAsMacro(action);
            }
            
        }

        /// <summary>
        /// used to receive a notification of the BcLink connection change
        /// </summary>
        /// <param name="connection"></param>
        public void BcLinkConnectionChanged(BcLinkConnectionStatus connection)
        {
            if (Ribbon != null)
            {
                // This handler can run from whichever thread BcLink raises the event on, so the
                // ribbon refresh is queued to Excel's thread.
                ExcelAction action = new ExcelAction(delegate()
                {
                    Ribbon.InvalidateControl(BroadcastParameters.RibbonBcLinkTag);
                });
                ExcelAsyncUtil.QueueAsMacro(action);
            }

        }

        /// <summary>
        /// snapshot dialog
        /// </summary>
        /// <param name="control"></param>
        public void OnSnapshotDialogClick(IRibbonControl control)
        {
            // The four dialog handlers below forward straight to BcLink and, unlike the other
            // ribbon handlers, do not check Disposed.
            Contributor.BcLink.ShowSnapshotDialog();
        }

        /// <summary>
        /// rule dialog
        /// </summary>
        /// <param name="control"></param>
        public void OnRuleDialogClick(IRibbonControl control)
        {
            Contributor.BcLink.ShowRuleDialog();
        }
        

        /// <summary>
        /// hour manager dialog
        /// </summary>
        /// <param name="control"></param>
        public void OnHourDialogClick(IRibbonControl control)
        {
            Contributor.BcLink.ShowHourDialog();
        }

        /// <summary>
        /// status dialog
        /// </summary>
        /// <param name="control"></param>
        public void OnStatusDialogClick(IRibbonControl control)
        {
            Contributor.BcLink.ShowStatusDialog();
        }

        #endregion


        #region Ribbon handlers

        [XmlIgnore]
        public bool Disposed { get; private set; }

        public void OnLoad(IRibbonUI ribbon)
        {
            if (Disposed)
            {
                return;
            }
            
            // The stored interface is what every later invalidation uses. A ribbon loaded after
            // teardown is ignored.
            Ribbon = ribbon;
            
        }

        public void Invalidate()
        {
            if (Disposed)
            {
                return;
            }
            
            if (Ribbon != null)
            {
                // Invalidating the whole ribbon makes Excel call every get callback again, such as
                // GetBcLinkVisible and OnFunctionButtonGetEnabled.
                Ribbon.Invalidate();
            }
        }

        WizardConverter WizardConverter;
        public void OnWizardConverterClick(IRibbonControl control)
        {
            if (Disposed)
            {
                return;
            }
            
            // Only one converter window exists at a time. A second click only reactivates it, and
            // a new window is created only after the closing handler clears the field.
            if (WizardConverter == null)
            {
                WizardConverter = new WizardConverter();
                WizardConverter.FormClosing += WizardConverterClosing;

                Broadcast.AddIn.Utilities.WindowManager.Instance.Show(WizardConverter, Broadcast.AddIn.Utilities.WindowManager.Mode.Normal);
            }
            WizardConverter.Activate();
        }

        #region Form_FormClosing
        private void WizardConverterClosing(object sender, FormClosingEventArgs e)
        {
            if (WizardConverter != null)
            { 
                // The handler is detached before the field is cleared, so the closed form no
                // longer references this object.
                WizardConverter.FormClosing -= WizardConverterClosing;
            }
            WizardConverter = null;

        }
        #endregion

        /// <summary>
        /// refresh button
        /// </summary>
        public void OnRefreshClick(IRibbonControl control)
        {
            if (Disposed)
            {
                return;
            }
                        
            XLApp.RefreshFormula();
        }

        /// <summary>
        /// calculate button
        /// </summary>
        /// <param name="control"></param>
        public void OnCalculateClick(IRibbonControl control)
        {
            if (Disposed)
            {
                return;
            }
                        
            XLApp.CalculateFormula();
        }
        

        /// <summary>
        /// update links button
        /// </summary>
        /// <param name="control"></param>
        public void OnUpdateLinksClick(IRibbonControl control)
        {
            if (Disposed)
            {
                return;
            }
            
            XLApp.UpdateLinks();
        }

        /// <summary>
        /// templates
        /// </summary>
        /// <param name="control"></param>
        public void OnTemplateClick(IRibbonControl control)
        {
            if (Disposed)
            {
                return;
            }
                        
            Broadcast.AddIn.Utilities.WindowManager.Instance.ShowOnce(new Templates());
        }

        /// <summary>
        /// about dialog
        /// </summary>
        /// <param name="control"></param>
        public void OnAboutDialogClick(IRibbonControl control)
        {
            if (Disposed)
            {
                return;
            }
			
            Broadcast.AddIn.Utilities.WindowManager.Instance.Show(new AboutDialog(), Broadcast.AddIn.Utilities.WindowManager.Mode.Normal);
        }

        #region Ribbon - Function Functions
        /// <summary>
        /// This field is updated only after a successful Open. Until then it holds the enum's
        /// default value.
        /// </summary>
        FunctionWindow lastOpenedFuncion;
        public void OnFunctionButtonClick(IRibbonControl control)
        {
            Open(lastOpenedFuncion);
        }
        public void OnFunctionBCButtonClick(IRibbonControl control)
        {
            Open(FunctionWindow.BC);
        }
        public void OnFunctionBCSButtonClick(IRibbonControl control)
        {
            Open(FunctionWindow.BCS);
        }
        public void OnFunctionBCHButtonClick(IRibbonControl control)
        {
            Open(FunctionWindow.BCH);
        }
        public bool OnFunctionButtonGetEnabled(IRibbonControl control)
        {
            // The function assistant buttons are enabled only while the protocol client is
            // connected. The connection change handler invalidates ribbon controls so Excel can
            // query this again.
            return SpcAsync.IsConnected;
        }
        private void Open(FunctionWindow functionWindow)
        {
            try
            {
                if (Disposed)
                {
                    return;
                }
                
                if(SpcAsync.IsConnected == false)
                    return;

                // The quote manager comes from the client. Anything that is not a QuoteManager is
                // logged as a missing permission, and no window opens.
                object quoteManager = SpcAsync.GetQuoteManager();
                if (!(quoteManager is QuoteManager))
                {
                    Log.Warning(BroadcastMessages.PermissionNotAllowed + " : " + functionWindow.ToString());
                    return;
                }

                UserControl inputForm = null;

                // Each function type gets its own assistant control, built on the same quote
                // manager. An unrecognised value returns without opening anything.
                switch (functionWindow)
                {
                    case FunctionWindow.BC:
                        inputForm = new BCUserControl(quoteManager as QuoteManager);
                        break;

                    case FunctionWindow.BCS:
                        inputForm = new BCSUserControl(quoteManager as QuoteManager);
                        break;

                    case FunctionWindow.BCH:
                        inputForm = new BCHUserControl(quoteManager as QuoteManager);
                        break;

                    default:
                        return;
                }

                // Only assistant controls can be hosted in the wizard form; any other control is
                // dropped silently.
                if (inputForm is AssistantBase == false)
                    return;

                Broadcast.AddIn.Utilities.WindowManager.Instance.ShowOnce(new FunctionWizardForm((AssistantBase) inputForm));
                // The window type is remembered only after the form was shown, so the generic
                // function button reopens the last assistant that actually opened.
                lastOpenedFuncion = functionWindow;
            }
            catch (Exception e)
            {
                // Errors are logged together with the function type, and nothing is rethrown to
                // the ribbon.
                Log.Error(BroadcastMessages.ErrorFunctionAssistantOpen + functionWindow.ToString(), e, false);
            }

        }

        
        
        #endregion

        #endregion

        /// <summary>
        /// help button
        /// </summary>
        /// <param name="control"></param>
        public void OnHelpClick(IRibbonControl control)
        {
            if (Disposed)
            {
                return;
            }
            
            // Help opens at the table of contents, with no specific topic.
            XLApp.ShowHelp(HelpNavigator.TableOfContents, null);
        }

        

        public void AutoClose()
        {
            Log.Info(BroadcastMessages.StopAndFinalizaded);
            // Dispose may already have run from OnBeginShutdown; its flag makes this second call a
            // no-op.
            Dispose();
        }

        #region IExcelAddIn
        public override void OnStartupComplete(ref Array custom)
        {
            Log.Info(BroadcastMessages.StartupComplete);
            base.OnStartupComplete(ref custom);
            // The connection handler is attached only once startup is complete, so ribbon
            // refreshes for connection changes start from this point.
            SpcAsync.ConnectionChanged += SpcAsync_ConnectionChanged;
        }

        public override void OnConnection(Object application, ExcelDna.Integration.Extensibility.ext_ConnectMode connectMode, Object addInInst, ref Array custom) 
        {
            Log.Info(BroadcastMessages.OnConnection, connectMode);
            base.OnConnection(application, connectMode, addInInst, ref custom); 


            // XLApp receives the Excel application object here, before any ribbon or worksheet
            // code uses it.
            XLApp.Initialize(application);
        }

        public override void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom) 
        {
            base.OnDisconnection(removeMode, ref custom); 
            
            // XLApp is released only when Excel itself is shutting down; other disconnection modes
            // leave it alive.
            if (removeMode == ext_DisconnectMode.ext_dm_HostShutdown)
            {
                XLApp.Dispose();
            }
        }

        public override void OnBeginShutdown(ref Array custom) 
        {
            Log.Info(BroadcastMessages.BeginShutdown, custom);
            // Teardown runs before the base shutdown handler, while Excel is still fully available
            // to the add-in.
            Dispose();

            base.OnBeginShutdown(ref custom);
        }
        #endregion

        private void SpcAsync_ConnectionChanged(SpcConnectionStatus connectionStatus)
        {
            try
            {
                if (Ribbon != null)
                {
                    // Disposed is checked after the null check on Ribbon, so no invalidation
                    // happens once teardown has begun. This handler can fire from the client's
                    // thread, so the ribbon refresh is queued as a macro to run on Excel's thread.
                    if (Disposed)
                    {
                        return;
                    }
                    
                    ExcelAction action = new ExcelAction(delegate()
                    {
                        Ribbon.InvalidateControl(BroadcastParameters.WizardSnapshotTag);
                        Ribbon.InvalidateControl(BroadcastParameters.HourManagerTag);

                        Ribbon.InvalidateControl(BroadcastParameters.OnConnectionTag);
                        Ribbon.InvalidateControl(BroadcastParameters.RibbonBcLinkTag);
                    });
                    ExcelAsyncUtil.QueueAsMacro(action);
                }
            }
            catch (Exception e)
            {
                // Errors are logged with the class name and swallowed, so a failed refresh cannot
                // propagate into the client's event thread.
                Log.Error(GetType().Name, e, false);
            }
        }
        
    }
}
