/*
 * Describes one historical-data request tied to the calling worksheet cell: symbol, field list,
 * date range and loose optional arguments. InitializeProperties must run before Fields, sort,
 * period and the other argument-driven properties reflect the request. It parses the arguments
 * into a name-to-values dictionary and hands that to handlers that each pick their own keys.
 * ObserverKey joins the identifying values into a cached text key, and caching is offered only for
 * end-of-day periods.
 */
namespace Broadcast.AddIn.Entities
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Text;

	using Broadcast.AddIn.Caching;
	using Broadcast.AddIn.Common;

	using ExcelDna.Integration;

	#endregion

	public class HistoricalEntity : DynamicFilter
	{
		public const string DefaultPeriod = @"D";
		public const bool DefaultIsNominal = false;
		public const string DefaultSortField = @"DRF";
		public const ListSortDirection DefaultSortDirection = ListSortDirection.Descending;

		public const int IntradayIntervalDefault = 1;

		public static HashSet<string> ValidPeriods =
			new HashSet<string>
			{
				@"n",
				@"d",
				@"w",
				@"m"
			};

		private readonly object[] _arguments;

		private DateTime _finalDate;
		private bool _isInitialized;
		private string _observerKey;

		internal static class Arguments
		{
			public const string Period = @"PERIODO";
		}

		public string Symbol
		{
			get { return _symbol; }
			set { _symbol = value; }
		}

		public DateTime InitialDate
		{
			get { return _initialDate; }
		}

		public DateTime FinalDate
		{
			get { return _finalDate; }
		}

		public bool IsNominal { get; private set; }

		public Period Period
		{
			get { return _period; }
			set
			{
				// A prefix outside ValidPeriods is not rejected; the period falls back to
				// DefaultPeriod instead.
				if (!ValidPeriods.Contains(value.Prefix))
					_period = (Period)DefaultPeriod;
				else
					_period = value;
			}
		}

		public override string ObserverKey
		{
			get
			{
				// The key is built once and reused. On failure it is stored as empty, so the next
				// read tries to build it again.
				if (string.IsNullOrEmpty(_observerKey))
				{
					try
					{
						_observerKey = new StringBuilder()
							.Append(Symbol)
							.Append(_fieldsText)
							.Append(InitialDate.ToString(@"yyyyMMdd"))
							.Append(FinalDate.ToString(@"yyyyMMdd"))
							.Append(string.Concat<object>(_arguments.NestedCast()))
							.Append(_caller.Address())
							.ToString();
					}
					catch (Exception ex)
					{
						ex.Error();

						_observerKey = string.Empty;
					}
				}

				return _observerKey;
			}
		}

		public HistoricalEntity(
			ExcelReference caller,
			string symbol,
			string fieldsText,
			DateTime initialDate,
			DateTime finalDate,
			object[] arguments)
		{
			_caller = caller;
			_symbol = symbol;
			_fieldsText = fieldsText;

			_initialDate = initialDate;

			_finalDate = finalDate;

			_arguments = arguments;
		}

		public void InitializeProperties()
		{
			if (_isInitialized)
				return;

			// The flag is set before the work, so later calls return at once even if
			// initialization threw part way.
			_isInitialized = true;

			// Arguments go first because they can change Period, which InitializeFields reads to
			// decide on the intraday date field.
			InitializeArguments();
			InitializeFields(_fieldsText, Period);
		}
		#region Private Methods

		protected override void GetOrderArgument(Dictionary<string, List<string>> dict)
		{
			List<string> orderList;

			if (dict.TryGetValue(@"ODENAACAO", out orderList))
			{
				if (orderList != null && orderList.Count > 0)
				{
					// Only "UP" gives ascending; any other first value gives descending.
					SortDirection = orderList[0] == @"UP" ? ListSortDirection.Ascending : ListSortDirection.Descending;
					SortField = GroupType.Day.ToString();

					// The consumed key is removed before the base handler sees the dictionary.
					dict.Remove(@"ODENAACAO");
				}
			}

			base.GetOrderArgument(dict);
		}

		internal override bool HasCache()
		{
			// Only end-of-day periods use the cache.
			return Period.IsEOD;
		}

		#endregion
		#region Static Methods

		internal static Dictionary<string, List<string>> ParseArguments(object[] arguments)
		{
			var dict = new Dictionary<string, List<string>>(arguments == null ? 0 : arguments.Length);

			if (arguments == null)
				return dict;

			if (arguments.Length > 0)
			{
				foreach (object factor in arguments)
				{
					if (factor == null)
						continue;

					if (string.IsNullOrEmpty(factor.ToString()))
						continue;

					// A range argument uses only its first row: cell [0,0] is the name and later
					// cells are values, e.g. {PERIODO, w} gives PERIODO → [w]. Invalid cells are
					// skipped.
					if (factor.GetType() == typeof(object[,]))
					{
						var temp = factor as object[,];

						if (temp == null)
							continue;

						if (temp.GetLength(0) <= 0)
							continue;

						if (temp.GetLength(1) < 2)
							continue;

						if (!temp[0, 0].IsValid())
							continue;

						string factorName = null;

						factorName = temp[0, 0].ToString().AsString();

						dict.AddOrUpdate(factorName, new List<string>(temp.GetLength(1) - 1));

						for (int i = 1; i < temp.GetLength(1); i++)
						{
							if (!temp[0, i].IsValid())
								continue;

							dict[factorName].Add(temp[0, i].ToString().AsString());
						}
					}
					else
					{
						string temp = factor.ToString().AsString();
						string separator = @"=";

						int equalsCount = temp.Count(c => c == '=');

						if (!temp.Contains(@"="))
							separator = @"#";

						// With exactly one '=', the text splits on '=' and '#'. The first part is
						// the key and the rest are values, e.g. "A=1#2" gives A → [1, 2].
						if (equalsCount == 1)
						{
							string[] factors = temp.Split(new string[3] { @"="
																	, @"#"
																	, separator
								}
							, StringSplitOptions.RemoveEmptyEntries);

							if (factors != null && factors.Length >= 2)
							{
								dict.AddOrUpdate<List<string>>(factors[0], new List<string>(factors));

								dict[factors[0]].RemoveAt(0);
							}
						}
						else
						{
							// Otherwise parts are read as key/value pairs, split on '=', ';' and
							// '#' (when no '=' is present). "A#1;B#2" gives A → [1] and B → [2],
							// and an odd last part is dropped.
							string[] pairs = temp.Split(new string[3] { @"="
																	, @";"
																	, separator
								}
							, StringSplitOptions.RemoveEmptyEntries);

							if (pairs != null && pairs.Length >= 2)
							{
								for (int i = 0; i + 1 < pairs.Length; i += 2)
								{
									dict.AddOrUpdate(pairs[i], new List<string> { pairs[i + 1] });
								}
							}
						}
					}
				}
			}

			return dict;
		}

		#endregion

		private void InitializeFields(string fields, Period period)
		{
			if (string.IsNullOrEmpty(fields))
			{
				Fields = new List<string>();
				return;
			}

			// Separators are comma, semicolon and the text of ExcelMissing; empty entries are
			// dropped.
			Fields = fields
				.AsString()
				.Split(new string[3] { @",", @";", ExcelMissing.Value.ToString().AsString() }, StringSplitOptions.RemoveEmptyEntries)
				.ToList();

			if (period.IsIntraday)
			{
				// For intraday periods MDE_FIELD_PRO_DATE goes right after DRF, e.g. "OPE,DRF,CLO"
				// becomes OPE, DRF, MDE_FIELD_PRO_DATE, CLO. This happens only when DRF is present
				// and the date field is not.
				if (Fields.Contains(DefaultSortField) && !Fields.Contains(MDE.MDE_FIELD_PRO_DATE))
					Fields.Insert(Fields.IndexOf(DefaultSortField) + 1, MDE.MDE_FIELD_PRO_DATE);
			}
		}

		private void InitializeArguments()
		{
			// Defaults are reset first, so each handler overrides only what its keys supply; Lines
			// -1 is the default passed on.
			SortDirection = DefaultSortDirection;
			SortField = DefaultSortField;
			Lines = -1;
			ShowTitle = false;

			IsNominal = DefaultIsNominal;
			Period = (Period)DefaultPeriod;

			var dict = ParseArguments(_arguments);

			// Shown handlers remove the keys they consume, so handlers later in this order see
			// only what remains.
			GetOrderArgument(dict);
			FillNominalArgument(dict);
			FillPeriodArgument(dict);
			GetShowTitleArgument(dict);
			GetLinesArgument(dict);
			GetFilterArguments(dict);
		}

		private void FillNominalArgument(Dictionary<string, List<string>> dict)
		{
			List<string> nominaList;

			if (dict.TryGetValue(@"NOMINAL", out nominaList))
			{
				if (nominaList != null && nominaList.Count > 0)
				{
					// Only the exact value "YES" turns nominal on.
					IsNominal = nominaList[0] == @"YES";

					dict.Remove(@"NOMINAL");
				}
			}
		}

		private void FillPeriodArgument(Dictionary<string, List<string>> dict)
		{
			List<string> list;

			if (dict.TryGetValue(Arguments.Period, out list))
			{
				if (list != null && list.Count > 0)
				{
					// The value goes through the Period setter, so an unknown prefix becomes the
					// default period.
					Period = (Period)list[0];

					dict.Remove(Arguments.Period);
				}
			}
		}
	}
}
