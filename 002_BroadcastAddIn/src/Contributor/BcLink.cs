using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using Broadcast.AddIn.Common;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Controls.Function;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Integration;

using ExcelDna.Integration;

using AESpcNET;

namespace Broadcast.AddIn.Contributor
{
	/// <summary>
	/// This class provides basic functionalities.
	/// </summary>
	public static class BcLink
	{
		#region Constructor
		[System.Security.SecuritySafeCritical]
		static BcLink()
		{
			DDEMacroConverter.ConvertCells();
			CacheSession = Log.Ⴃ(2, 419349178, 5);
			ServiceName = Broadcast.AddIn.Properties.Resources.Ⴍ(8, 238072883, 0);
			TopicName = Log.Ⴃ(5, 419349170, 8);
			MethodDecimalSeparator = Log.Ⴃ(6, 419349161, 11);
			MethodSuffix = Log.Ⴃ(4, 419349213, 30);
			NOkMessage = Log.Ⴃ(2, 419349192, 19);
			DecimalSeparator = string.Empty;
			Suffix = string.Empty;
			ConfigFileName = Log.Ⴃ(6, 419349189, 2);
			BcpConfigFolder = Log.Ⴃ(0, 419349235, 9);
			_connection = BcLinkConnectionStatus.Disconnected;
			LastStatus = string.Empty;
		}
		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the cache session identifier.
		/// </summary>
		/// <value>The cache session identifier.</value>
		public static string CacheSession;

		/// <summary>
		/// Gets the cache provider.
		/// </summary>
		/// <value>The cache provider.</value>
		public static CacheProvider Cache { get; private set; }

		/// <summary>
		/// The service name used for SPC.
		/// </summary>
		public static string ServiceName;

		/// <summary>
		/// The topic name used for SPC.
		/// </summary>
		public static string TopicName;

		/// <summary>
		/// The method name for getting decimal separator.
		/// </summary>
		public static string MethodDecimalSeparator;

		/// <summary>
		/// The method name for getting suffix.
		/// </summary>
		public static string MethodSuffix;

		/// <summary>
		/// Message that is shown when getting a NOk response.
		/// </summary>
		public static string NOkMessage;

		/// <summary>
		/// The Broadcast Link client configuration.
		/// </summary>
		public static BcLinkClientConfiguration ClientConfiguration;

		/// <summary>
		/// The Broadcast Link server configuration.
		/// </summary>
		public static BcLinkServerConfiguration ServerConfiguration;

		/// <summary>
		/// Gets the decimal separator.
		/// </summary>
		/// <value>The decimal separator.</value>
		public static string DecimalSeparator;

		/// <summary>
		/// Gets the suffix.
		/// </summary>
		/// <value>The suffix.</value>
		public static string Suffix;

		/// <summary>
		/// The schedule timer.
		/// </summary>
		public static ScheduleTimer ScheduleTimer;

		private static string ConfigFileName;
		private static string BcpConfigFolder;
		private static SnapshotDialog SnapshotDialog;
		private static RuleDialog RuleDialog;
		private static HourDialog HourDialog;
		private static StatusDialog StatusDialog;
		private static string LastStatus;

		/// <summary>
		/// Gets the server date time.
		/// </summary>
		/// <value>The server date time.</value>
		public static DateTime ServerDateTime
		{
			get
			{
				// Before the schedule timer exists, MinValue stands for "no server time".
				if (ScheduleTimer == null)
					return DateTime.MinValue;
				return ScheduleTimer.UpdateTime;
			}
		}

		/// <summary>
		/// Gets the server time.
		/// </summary>
		/// <value>The server time.</value>
		public static TimeSpan ServerTime
		{
			get
			{
				// DateTime.MinValue means no server time has been received yet, and it maps to
				// TimeSpan.MinValue.
				if (ServerDateTime == DateTime.MinValue)
					return TimeSpan.MinValue;
				return ServerDateTime.TimeOfDay;
			}
		}

		private static BcLinkStatusCollection _statusCollection;
		/// <summary>
		/// Gets the status collection.
		/// </summary>
		/// <value>The status collection.</value>
		public static BcLinkStatusCollection StatusCollection
		{
			get
			{
				if (_statusCollection == null)
				{
					_statusCollection = new BcLinkStatusCollection();
					// The history is kept sorted newest first by time stamp.
					_statusCollection.Sort(BcLinkStatus.DateTimeProperty, System.ComponentModel.ListSortDirection.Descending);
				}
				return _statusCollection;
			}
		}

		private static BcLinkConnectionStatus _connection;
		/// <summary>
		/// Gets or sets the connection.
		/// </summary>
		/// <value>The connection.</value>
		public static BcLinkConnectionStatus Connection
		{
			get { return _connection; }
			set
			{
				// The requested state is first corrected against the real link state, and
				// listeners always receive the corrected value, not the one assigned.
				_connection = ChangeConnection(value);
				OnConnectionChanged(_connection);
			}
		}

		private static ConnectionChangedHandler _connectionChanged;
		/// <summary>
		/// The connection changed event.
		/// </summary>
		public static event ConnectionChangedHandler ConnectionChanged
		{
			add
			{
				ConnectionChangedHandler oldEventHandler = _connectionChanged;
				ConnectionChangedHandler newEventHandler;
				// Lock-free add: combine into a fresh delegate and publish it only if no other
				// thread replaced the field meanwhile; otherwise retry with the newer list.
				ConnectionChangedHandler listenerList;
				do
				{
					listenerList = oldEventHandler;
					newEventHandler = (ConnectionChangedHandler)Delegate.Combine(listenerList, value);
					oldEventHandler = Interlocked.CompareExchange(ref _connectionChanged, newEventHandler, listenerList);
				}
				while (oldEventHandler != listenerList);
			}
			remove
			{
				ConnectionChangedHandler oldEventHandler = _connectionChanged;
				ConnectionChangedHandler newEventHandler;
				// Same compare-and-swap loop as add, so a concurrent add or remove is never lost.
				ConnectionChangedHandler listenerList;
				do
				{
					listenerList = oldEventHandler;
					newEventHandler = (ConnectionChangedHandler)Delegate.Remove(listenerList, value);
					oldEventHandler = Interlocked.CompareExchange(ref _connectionChanged, newEventHandler, listenerList);
				}
				while (oldEventHandler != listenerList);
			}
		}

		private static bool _visible;
		/// <summary>
		/// Returns a value indicatin whether the add-in is visible or not.
		/// </summary>
		/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
		public static bool Visible
		{
			get { return _visible; }
			private set { _visible = value; }
		}
		private static bool _isDisposed;

		/// <summary>
		/// Returns a value indicatin whether the add-in is disposed or not.
		/// </summary>
		/// <value><c>true</c> if disposed; otherwise, <c>false</c>.</value>
		public static bool IsDisposed
		{
			get { return _isDisposed; }
			private set { _isDisposed = value; }
		}

		private static bool _logCleanned;
		/// <summary>
		/// Gets a value indicating whether the log is cleanned or not.
		/// </summary>
		/// <value><c>true</c> if the log is cleanned; otherwise, <c>false</c>.</value>
		public static bool LogCleanned
		{
			get { return _logCleanned; }
			private set { _logCleanned = value; }
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Add error to status collection.
		/// </summary>
		/// <param name="symbol">The symbol name.</param>
		/// <param name="field">The field name.</param>
		/// <param name="formattedValue">The formatted value.</param>
		/// <param name="error">The error message.</param>
		/// <param name="log">If set to <c>true</c>, log message.</param>
		public static void AddStatusError(string symbol, string field, string formattedValue, string error, bool log = true)
		{
			if (IsDisposed)
				return;

			// An error already recorded for this symbol and field is not added again, so repeated
			// failures of the same cell don't flood the history.
			if (BcLinkData.GetLastError(symbol, field) == error)
				return;

			AddStatus(ContributorValidator.GetStatus(symbol, field, formattedValue), error, log);
		}

		/// <summary>
		/// Add successful status to status collection.
		/// </summary>
		/// <param name="symbol">The symbol name.</param>
		/// <param name="field">The field name.</param>
		/// <param name="formattedValue">The formatted value.</param>
		/// <param name="log">If set to <c>true</c>, log message.</param>
		public static void AddStatusSuccess(string symbol, string field, string formattedValue, bool log = true)
		{
			if (IsDisposed)
				return;

			AddStatus(ContributorValidator.GetStatus(symbol, field, formattedValue), RandomSubscriber.Ⴍ(0, 8, 584518480, 7), log);
		}

		/// <summary>
		/// Add status to status collection.
		/// </summary>
		/// <param name="status">The status code.</param>
		/// <param name="message">The message.</param>
		/// <param name="log">If set to <c>true</c>, log message.</param>
		public static void AddStatus(string status, string message, bool log = true)
		{
			if (IsDisposed)
				return;

			BcLinkStatus bcLinkStatus = new BcLinkStatus(DateTime.Now, status, message);
			// Status code plus message is the key for duplicate suppression; only the last entry
			// is compared, so the same message can reappear after a different one.
			string statusCode = string.Concat(status, message);
			//Prevent duplicated messages
			if (statusCode == LastStatus)
				return;

			StatusCollection.Add(bcLinkStatus);
			LastStatus = statusCode;

			if (log)
			{
				Log.Verbose(bcLinkStatus.GetData());
			}

		}

		/// <summary>
		/// Initializes the add-in.
		/// </summary>
		public static void Initialize()
		{
			Visible = InternalInitialize();
		}

		/// <summary>
		/// Toggles the add-in connection.
		/// </summary>
		/// <returns>The current connection status.</returns>
		public static BcLinkConnectionStatus Connect()
		{
			Connection = BcLinkConnectionStatus.Connected;
			return Connection;
		}

		/// <summary>
		/// Toggles the add-in disconnection.
		/// </summary>
		/// <returns>The current connection status.</returns>
		public static BcLinkConnectionStatus Disconnect()
		{
			Connection = BcLinkConnectionStatus.Disconnected;
			return Connection;
		}

		/// <summary>
		/// Shows the snapshot dialog.
		/// </summary>
		public static void ShowSnapshotDialog()
		{
			if (IsDisposed)
				return;

			// Each dialog is a single instance: a second call only brings the open one to the
			// front. The closing handler clears the field so the next call creates a new one.
			if (SnapshotDialog == null)
			{
				SnapshotDialog = new SnapshotDialog();
				SnapshotDialog.FormClosing += new FormClosingEventHandler(SnapshotDialogClosing);
				XLApp.Show(SnapshotDialog);
			}

			SnapshotDialog.Activate();
		}

		/// <summary> 
		/// Shows the rule dialog.
		/// </summary>
		public static void ShowRuleDialog()
		{
			if (IsDisposed)
				return;

			if (RuleDialog == null)
			{
				RuleDialog = new RuleDialog();
				RuleDialog.FormClosing += new FormClosingEventHandler(RuleDialogClosing);
				XLApp.Show(RuleDialog);
			}

			RuleDialog.Activate();
		}

		/// <summary>
		/// Shows the hour dialog.
		/// </summary>
		public static void ShowHourDialog()
		{
			if (IsDisposed)
				return;

			if (HourDialog == null)
			{
				HourDialog = new HourDialog();
				HourDialog.FormClosing += new FormClosingEventHandler(HourDialogClosing);
				XLApp.Show(HourDialog);
			}

			HourDialog.Activate();
		}

		/// <summary>
		/// Shows the status dialog.
		/// </summary>
		public static void ShowStatusDialog()
		{
			if (IsDisposed)
				return;

			if (StatusDialog == null)
			{
				StatusDialog = new StatusDialog();
				StatusDialog.FormClosing += new FormClosingEventHandler(StatusDialogClosing);
				XLApp.Show(StatusDialog);
			}

			StatusDialog.Activate();
		}

		/// <summary>
		/// Disposes the add-in.
		/// </summary>
		public static void Dispose()
		{
			if (IsDisposed)
				return;

			// Set first so that every guarded method called during teardown, including
			// OnConnectionChanged via Disconnect, returns early.
			IsDisposed = true;

			try
			{
				//close dialogs
				Disconnect();
				if (SnapshotDialog != null)
				{
					SnapshotDialog.Dispose();
					SnapshotDialog = null;
				}

				if (StatusDialog != null)
				{
					StatusDialog.Dispose();
					StatusDialog = null;
				}

				if (HourDialog != null)
				{
					HourDialog.Dispose();
					HourDialog = null;
				}

				if (RuleDialog != null)
				{
					RuleDialog.Dispose();
					RuleDialog = null;
				}

				//this writes log status
				WriteLogStatus();

				//stop schedule timer
				StopScheduleTimer();

				//remove cache
				if (Cache != null)
				{
					Cache.Clear();
					Cache.Dispose();
					Cache = null;
				}

				//remove monitor
				if (BcLinkFunctions.Monitor != null)
					BcLinkFunctions.Monitor.Dispose();

				//remove all ConnectionChanged event handlers
				if (_connectionChanged != null)
				{
					// The invocation list is a snapshot, so removing entries while looping over it
					// is fine.
					var listeners = _connectionChanged.GetInvocationList();
					foreach (var listener in listeners)
					{
						ConnectionChanged -= listener as ConnectionChangedHandler;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, false);
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Clear old log messages.
		/// </summary>
		private static void ClearOldLogStatus()
		{
			//check for dialog visibility
			if (Visible == false)
				return;

			//don't clean if already cleanned
			if (LogCleanned == true)
				return;

			//check for dialog disposal
			if (IsDisposed)
				return;

			try
			{
				string folder = string.Concat(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BcLinkGridUtils.Ⴈ(536855898, 6, 28));

				if (Directory.Exists(folder))
				{
					DateTime today = DateTime.MinValue;
					// Files whose name date is earlier than today minus ClearLogFrequency days are
					// deleted; with a frequency of 7 and today 10 March, logs dated 2 March or
					// before go.
					DateTime limitLog = DateTime.Now.Date.AddDays(-ServerConfiguration.ClearLogFrequency);
					FileInfo[] logFiles = new DirectoryInfo(folder).GetFiles();
					for (int i = 0; i < logFiles.Length; i++)
					{
						FileInfo logFile = logFiles[i];
						Match matLog = Regex.Match(logFile.Name, EnumExtender.Ⴈ(null, 1, 1457447222, null));

						// A name with no date match yields an empty value, the parse fails, and
						// the file is skipped.
						bool parseOK = DateTime.TryParseExact(matLog.Value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out today);
						if (parseOK == false)
						{
							continue;
						}

						if (today < limitLog)
						{
							TryDelete(logFile);
						}
					}
					// Set only when the log folder exists, so cleaning runs at most once per
					// session after it succeeds.
					LogCleanned = true;
				}
			}
			catch (Exception ex)
			{
				//Don't call "Log.Exception(ex)", to avoid reentrancy
				Log.Error(ex, false);
			}
		}

		/// <summary>
		/// Safe try to delete log file.
		/// </summary>
		/// <param name="fileInfo">The <see cref="FileInfo"/> instance.</param>
		private static void TryDelete(FileInfo fileInfo)
		{
			if (fileInfo == null)
				return;

			try
			{
				// A file that is locked or already gone is logged and skipped, so one bad file
				// doesn't stop the cleanup.
				fileInfo.Delete();
			}
			catch (Exception ex)
			{
				//Don't call "Log.Exception(ex)", to avoid reentrancy
				Log.Error(ex, false);
			}
		}

		/// <summary>
		/// Writes the status collection to the log file.
		/// </summary>
		private static void WriteLogStatus()
		{
			// Nothing is written unless the add-in was initialized with a configuration file.
			if (Visible == false)
				return;

			try
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(string.Empty);
				//Write status collection
				foreach (var item in StatusCollection)
				{
					if (item != null)
						builder.Append(item.GetData());
				}
				// One file per day; entries written later the same day are appended.
				string fileName = string.Format(ContentHelper.Ⴐ(2, 1226549905, 10L, 6), DateTime.Now.Date);
				//check if directory exists
				string path = string.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
					BcLinkGridUtils.Ⴈ(536855902, 2, 9));
				if (Directory.Exists(path) == false)
					Directory.CreateDirectory(path);
				//concat file full path
				string fullPath = path + fileName;
				//write lines
				File.AppendAllText(fullPath, builder.ToString());
			}
			catch (Exception ex)
			{
				//Don't call "Log.Exception(ex)", to avoid reentrancy
				Log.Error(ex, false);
			}
		}

		/// <summary>
		/// Change the status and ensures that it is correct.
		/// </summary>
		/// <param name="newConnection">The new connection status.</param>
		/// <returns>The correct connection status.</returns>
		private static BcLinkConnectionStatus ChangeConnection(BcLinkConnectionStatus newConnection)
		{
			// When the link is idle and not disconnected, the requested state is taken as is.
			// Otherwise a request to connect becomes ConnectionWait and a request to disconnect
			// becomes DisconnectionError, so the UI shows the link is not in a usable state.
			if (Service.SpcAsync != null && !Service.SpcAsync.IsBusy && Service.SpcAsync.ConnectionStatus != SpcConnectionStatus.Disconnected)
				return newConnection;

			switch (newConnection)
			{
				case BcLinkConnectionStatus.Connected:
					newConnection = BcLinkConnectionStatus.ConnectionWait;
					break;
				case BcLinkConnectionStatus.ConnectionWait:
					newConnection = BcLinkConnectionStatus.ConnectionWait;
					break;
				case BcLinkConnectionStatus.Disconnected:
					newConnection = BcLinkConnectionStatus.DisconnectionError;
					break;
				case BcLinkConnectionStatus.DisconnectionError:
					break;
			}
			return newConnection;

		}

		/// <summary>
		/// Snapshot dialog closing.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event parameters.</param>
		private static void SnapshotDialogClosing(object sender, FormClosingEventArgs e)
		{
			// Unhooking the handler and dropping the reference lets the closed form be collected
			// and recreated on demand.
			if (SnapshotDialog != null)
				SnapshotDialog.FormClosing -= SnapshotDialogClosing;
			SnapshotDialog = null;
		}

		/// <summary>
		/// Rule dialog closing.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event parameters.</param>
		private static void RuleDialogClosing(object sender, FormClosingEventArgs e)
		{
			if (RuleDialog != null)
				RuleDialog.FormClosing -= RuleDialogClosing;
			RuleDialog = null;
		}

		/// <summary>
		/// Hour dialog closing.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event parameters.</param>
		private static void HourDialogClosing(object sender, FormClosingEventArgs e)
		{
			if (HourDialog != null)
				HourDialog.FormClosing -= HourDialogClosing;
			HourDialog = null;
		}

		/// <summary>
		/// Status dialog closing.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event parameters.</param>
		private static void StatusDialogClosing(object sender, FormClosingEventArgs e)
		{
			if (StatusDialog != null)
				StatusDialog.FormClosing -= StatusDialogClosing;
			StatusDialog = null;
		}

		/// <summary>
		/// Called on connection changed.
		/// </summary>
		/// <param name="connectionStatus">The new connection status.</param>
		private static void OnConnectionChanged(BcLinkConnectionStatus connectionStatus)
		{
			if (IsDisposed)
				return;

			switch (connectionStatus)
			{
				case BcLinkConnectionStatus.Connected:
					AddStatus(RandomSubscriber.Ⴍ(2, 27, 584519536, 3), ContributorBaseBusiness.Ⴍ(null, 2119706552, 0), true);
					UpdateServerDateTime(ServerDateTime);
					break;

				case BcLinkConnectionStatus.ConnectionWait:
					AddStatus(RandomSubscriber.Ⴍ(13, 23, 584518473, 1), DynamicFilter.Ⴀ(2, null, 1663301665, '\u009B'), true);
					break;

				case BcLinkConnectionStatus.Disconnected:
					AddStatus(Broadcast.AddIn.Properties.Resources.Ⴍ(8, 238073037, 9), Log.Ⴃ(2, 419349144, 8), true);
					break;

				case BcLinkConnectionStatus.DisconnectionError:
					AddStatus(RandomSubscriber.Ⴍ(17, 17, 584518478, 6), EnumExtender.Ⴈ(null, 8, 1457448647, null), true);
					break;
			}

			if (_connectionChanged != null)
				_connectionChanged(connectionStatus);
		}

		/// <summary>
		/// Gets the full file path.
		/// </summary>
		/// <returns>The full file path.</returns>
		private static string GetFullFilePath()
		{
			string file_path = string.Concat(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), BcpConfigFolder, ConfigFileName);
			// An empty string signals that no configuration file exists.
			if (File.Exists(file_path))
				return file_path;
			return string.Empty;
		}

		/// <summary>
		/// Internals the initialize.
		/// </summary>
		/// <returns><c>true</c> if the contains the configuration file exists, otherwise <c>false</c>.</returns>
		private static bool InternalInitialize()
		{
			string path = GetFullFilePath();
			// Without a configuration file the add-in stays hidden, and no cache, functions or
			// link handler are set up.
			if (string.IsNullOrEmpty(path))
				return false;

			// The cache must exist before the link handler is attached, because a disconnect
			// clears it.
			Cache = CacheFactory.Create(CacheSession);
			LoadClientConfiguration(path);
			LoadFunctionList();
			LoadSpcConnectionStatus();
			return true;
		}

		/// <summary>
		/// Loads the client configuration.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		private static void LoadClientConfiguration(string filePath)
		{
			ClientConfiguration = new BcLinkClientConfiguration(filePath);
			ClientConfiguration.Load();
		}

		/// <summary>
		/// Loads the server configuration.
		/// </summary>
		private static void LoadServerConfiguration()
		{
			ServerConfiguration = new BcLinkServerConfiguration();
			ServerConfiguration.ConfigurationLoaded = new ConfigurationLoadedCallback(ServerConfigurationLoaded);
			ServerConfiguration.Load();
		}

		/// <summary>
		/// Called on server configuration loaded.
		/// </summary>
		private static void ServerConfigurationLoaded()
		{
			//first, clou old log messages
			ClearOldLogStatus();

			// When the permission manager's check passes, the request limit is set to zero.
			if (Service.SpcAsync.PermissionManager != null && Service.SpcAsync.PermissionManager.CheckGuysParameters())
			{
				Service.SetRequestLimit(0);
			}

			// Once server settings are loaded, pending states are settled: a wait turns into
			// Connected and a disconnection error turns into Disconnected. Each assignment goes
			// back through ChangeConnection, so the result still depends on the link state.
			if (Connection == BcLinkConnectionStatus.DisconnectionError)
				Connection = BcLinkConnectionStatus.Disconnected;

			if (Connection == BcLinkConnectionStatus.ConnectionWait)
				Connection = BcLinkConnectionStatus.Connected;
		}

		/// <summary>
		/// Loads the function list.
		/// </summary>
		private static void LoadFunctionList()
		{
			try
			{
				List<MethodInfo> methodInfoList = new List<MethodInfo>();
				List<object> functionAttributeList = new List<object>();

				List<List<object>> paramAttributesList = new List<List<object>>();
				MethodInfo[] functionList = typeof(BcLinkFunctions).GetMethods(BindingFlags.Static | BindingFlags.Public);
				for (int i = 0; i < functionList.Length; i++)
				{
					MethodInfo item = functionList[i];
					object[] functionAttributes = item.GetCustomAttributes(typeof(ExcelFunctionAttribute), false);
					if (functionAttributes.Length > 0)
					{
						ExcelFunctionAttribute functionAttribute = functionAttributes[0] as ExcelFunctionAttribute;
						// Each function is registered visible, whatever the attribute said.
						functionAttribute.IsHidden = false;
						methodInfoList.Add(item);
						functionAttributeList.Add(functionAttribute);

						var paramAttributes = new List<object>();
						var parameters = item.GetParameters();
						foreach (var parameter in parameters)
						{
							// Argument attributes are collected per method, in parameter order, to
							// line up with the method list passed to registration.
							paramAttributes.AddRange(parameter.GetCustomAttributes(typeof(ExcelArgumentAttribute), false));
						}
						paramAttributesList.Add(paramAttributes);

					}
				}
				// Registration is skipped when no method carries the function attribute.
				if (methodInfoList.Count > 0)
					ExcelIntegration.RegisterMethods(methodInfoList, functionAttributeList, paramAttributesList);
			}
			catch (Exception ex)
			{
				//Don't call "Log.Exception(ex)", to avoid reentrancy
				Log.Error(ex, false);
			}
		}

		/// <summary>Loads the spc connection status.</summary>
		private static void LoadSpcConnectionStatus()
		{
			Service.SpcAsync.ConnectionChanged += new SpcConnectionChangedHandler(SpcAsyncConnectionChanged);
		}

		/// <summary>
		/// Errors the callback.
		/// </summary>
		/// <param name="ex">The occurred exception.</param>
		private static void ErrorCallback(Exception ex)
		{
			Log.Error(ex, false);
			StatusCollection.Add(new BcLinkStatus(DateTime.Now, EnumExtender.Ⴈ(null, 6, 1457448672, null), ex.Message));
		}

		/// <summary>
		/// Starts the schedule timer.
		/// </summary>
		private static void StartScheduleTimer()
		{
			if (ScheduleTimer == null)
			{
				// Created once and restarted on later connects; StopScheduleTimer disposes it and
				// a later start creates a new one.
				ScheduleTimer = new ScheduleTimer(Service.SpcAsync.GetInstance(), ErrorCallback);
				ScheduleTimer.ServerTimeCallback = new ServerDateTimeCallback(UpdateServerDateTime);
			}
			ScheduleTimer.Start();
		}

		/// <summary>
		/// Updates the server date time.
		/// </summary>
		/// <param name="dateTimeServer">The server date time.</param>
		private static void UpdateServerDateTime(DateTime dateTimeServer)
		{
			if (IsDisposed)
				return;
			// The server time is recorded in the history only while connected and once a real time
			// has arrived.
			if (Connection == BcLinkConnectionStatus.Connected)
			{
				if (dateTimeServer != DateTime.MinValue)
				{
					AddStatus(FormulaBuilder.Ⴅ(3, 1282403898, 7, typeof(FunctionWindow)), string.Format(DynamicFilter.Ⴀ(2, null, 1663301730, '\u0018'), dateTimeServer), true);
				}
			}
			GC.Collect();
		}

		/// <summary>
		/// Stops the schedule timer.
		/// </summary>
		private static void StopScheduleTimer()
		{
			try
			{
				if (ScheduleTimer != null)
				{
					ScheduleTimer.Dispose();
					ScheduleTimer = null;
				}
			}
			catch (Exception ex)
			{
				//Don't call "Log.Exception(ex)", to avoid reentrancy
				Log.Error(ex, false);
			}
		}

		/// <summary>Spcs the async connection changed.</summary>
		/// <param name="connectionStatus">The connection status.</param>
		private static void SpcAsyncConnectionChanged(SpcConnectionStatus connectionStatus)
		{
			if (IsDisposed)
				return;

			// A busy or dropped link stops the timer and clears the cache, and moves the user's
			// state to its waiting or error form while keeping whether the user wanted to be
			// connected.
			if (Service.SpcAsync.IsBusy || Service.SpcAsync.ConnectionStatus == SpcConnectionStatus.Disconnected)
			{
				StopScheduleTimer();
				if (Cache != null)
					Cache.Clear();
				if (Connection == BcLinkConnectionStatus.Connected)
					Connection = BcLinkConnectionStatus.ConnectionWait;
				else if (Connection == BcLinkConnectionStatus.Disconnected)
					Connection = BcLinkConnectionStatus.DisconnectionError;
			}
			else if (Service.SpcAsync.ConnectionStatus == SpcConnectionStatus.Connected)
			{
				// On reconnect the separator and suffix requests are sent before the server
				// configuration load, and the configuration callback then settles the connection
				// state.
				LoadDecimalSeparator();
				LoadSuffix();
				StartScheduleTimer();
				LoadServerConfiguration();
			}
		}

		/// <summary>
		/// Loads the decimal separator.
		/// </summary>
		private static void LoadDecimalSeparator()
		{
			Service.SpcAsync.Request(ServiceName, TopicName, MethodDecimalSeparator, new TextResponseCallback(DecimalSeparatorCallback));
		}

		/// <summary>
		/// The decimal separator callback.
		/// </summary>
		/// <param name="data">The callback data.</param>
		private static void DecimalSeparatorCallback(string data)
		{
			// The status label depends on whether the link counts as connected at the time the
			// reply arrives.
			string status = (Connection == BcLinkConnectionStatus.Connected) ? RandomSubscriber.Ⴍ(2, 21, 584519540, 7) : Broadcast.AddIn.Properties.Resources.Ⴍ(4, 238073025, 14);
			// An empty reply leaves the previous separator in place.
			if (string.IsNullOrEmpty(data))
			{
				Log.Warning(ContentHelper.Ⴐ(9, 1226549898, 14L, 7));
				AddStatus(string.Empty, ContentHelper.Ⴐ(9, 1226549900, 0L, 1), false);
			}
			else if (data.ToUpper().IndexOf(NOkMessage, StringComparison.Ordinal) > -1)
			{
				data = data.Substring(4);
				Log.Warning(data);
				Log.Warning(Broadcast.AddIn.Properties.Resources.Ⴍ(3, 238073360, 11));
				AddStatus(status, Broadcast.AddIn.Properties.Resources.Ⴍ(6, 238073365, 5), false);
			}
			else
			{
				DecimalSeparator = data;
				AddStatus(status, string.Format(ContentHelper.Ⴐ(1, 1226550101, 11L, 8), DecimalSeparator), true);
			}
		}

		/// <summary>
		/// Loads the suffix.
		/// </summary>
		private static void LoadSuffix()
		{
			Service.SpcAsync.Request(ServiceName, TopicName, MethodSuffix, new TextResponseCallback(SuffixCallback));
		}

		/// <summary>
		/// The suffix callback.
		/// </summary>
		/// <param name="data">The callback data.</param>
		private static void SuffixCallback(string data)
		{
			string status = (Connection == BcLinkConnectionStatus.Connected) ? RandomSubscriber.Ⴍ(23, 26, 584519543, 4) : Broadcast.AddIn.Properties.Resources.Ⴍ(2, 238073031, 0);
			if (string.IsNullOrEmpty(data))
			{
				Log.Warning(WizardUnConvertedCellsControl.Ⴈ('Ä', 6, data, 68541135));
				AddStatus(string.Empty, WizardUnConvertedCellsControl.Ⴈ('\u0016', 0, data, 68541129), false);
			}
			else if (data.ToUpper().IndexOf(NOkMessage, StringComparison.Ordinal) > -1)
			{
				// Refusal text is logged without its first four characters, and the status message
				// depends on whether it contains a particular marker.
				data = data.Substring(4);
				Log.Warning(data);
				Log.Warning(FormulaBuilder.Ⴅ(2, 1282403920, 1, typeof(IRealTimeBindingList)));
				if (data.IndexOf(EnumExtender.Ⴈ(null, 1, 1457448700, null), StringComparison.OrdinalIgnoreCase) > -1)
					AddStatus(status, RandomSubscriber.Ⴍ(6, 5, 584518466, 3), false);
				else
					AddStatus(status, FormulaBuilder.Ⴅ(4, 1282403926, 18, typeof(ProgressBarDisplay)), false);
			}
			else
			{
				// The first three characters of the reply are dropped; the rest becomes the
				// suffix.
				Suffix = data.Substring(3);
				AddStatus(status, string.Format(FormulaBuilder.Ⴅ(1, 1282403961, 19, typeof(SubscriberType)), Suffix), true);
			}
		}
		#endregion
	}
}
