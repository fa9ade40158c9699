/*
 * Turns the arguments of an Excel historical-data formula into a HistoricalEntity, builds the
 * proxy command that requests an intraday or end-of-day series for it, and shapes the returned
 * table into a matrix for the calling cell. Parse validates the symbol, fields, caller, period and
 * date range, and returns null on any failure. RequestInternal checks permission and picks the
 * command layout from the period. ResponseInternal, OnResultFiltering, ParseDuplicateContent and
 * FillMatrixEmpty override base hooks that trim, sort or stand in for the reply.
 */
using AESpcNET;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Properties;
using ExcelDna.Integration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Broadcast.AddIn.Common.FormulaBuilder;

namespace Broadcast.AddIn.Business {
    public class HistoricalBusiness : ContentBaseBusiness<HistoricalEntity> {

		#region [ Constantes ]

		public const string HORFormat = "HH:mm:ss.fff";

		#endregion

		#region [ Singleton ]

		private static HistoricalBusiness _instance;
		/// <summary>
		/// Created on first read and reused afterward; the class keeps no per-request state, so all
		/// request data travels in the entity.
		/// </summary>
		public static HistoricalBusiness Instance {
            get {
                return _instance ?? (_instance = new HistoricalBusiness());
            }
        }

        private HistoricalBusiness() { }

        #endregion

        #region [ Métodos ]

        /// <summary>
        /// Returns null, not an error value, for any rejected input: invalid symbol, null fields, a
        /// caller that is not a cell reference, a bad intraday interval or range, an unparsed date,
        /// or a start after the end.
        /// </summary>
        public HistoricalEntity Parse(object symbolParam, object[] fieldParams, object oleInitialDate, object oleFinalDate, object[] optionalParams) {
            if (!XLApp.IsValid(symbolParam)) {
                return null;
            }
            if (fieldParams == null) {
                return null;
            }
            var caller = XLApp.GetCaller() as ExcelReference;
            if (caller == null) {
                return null;
            }

            var period = GetPeriod(optionalParams);

            // Each date is tried first as date-and-time and then as date only.
            string[] dateFormat = { DataParser.DefaultDateAndTimeEdit, DataParser.DefaultDateEdit };
            var initialDate = DataParser.FromExcelDateTime(oleInitialDate, dateFormat);
            // With no final date the range collapses to the initial date, so one day is asked for.
            var finalDate = initialDate;
            if (XLApp.IsValid(oleFinalDate)) {
                finalDate = DataParser.FromExcelDateTime(oleFinalDate, dateFormat);
            }

			if (period.IsIntraday) {
				// Intraday intervals must lie in 1..240; 5 passes, while 0 or 300 yields null.
				if (period.Interval <= 0) {
					return null;
				}
				if (period.Interval > 240) {
					return null;
				}

				// A final date at 00:00 is moved to 23:59 of the same day so that the whole last
				// day is covered.
				if (finalDate.TimeOfDay == TimeSpan.Zero) {
					finalDate = finalDate.Add(new TimeSpan(23, 59, 0));
				}

				// A limit of zero or less switches the check off. With a limit of 5, a start at
				// 00:00 and an end five days later at 23:59 span about 5.999 days and are
				// rejected.
				var intradayLimit = GetIntradayLimit();
				if (intradayLimit > 0) {
					var diffDays = (finalDate - initialDate).TotalDays;
					if (diffDays > intradayLimit) {
						return null;
					}
				}
			}

			if (initialDate == DateTime.MinValue) {
				return null;
			}
			if (finalDate == DateTime.MinValue) {
				return null;
			}

			if (initialDate > finalDate) {
				return null;
			}

			// The conversion happens only after validation, so the comparisons above used the
			// parsed values.
			initialDate = initialDate.ToBridgeDateTime();
			finalDate = finalDate.ToBridgeDateTime();

            var symbol = symbolParam.ToString().ToUpper();
			var fields = string.Join(Resources._tree, fieldParams).ToUpper();
			return new HistoricalEntity(caller, symbol, fields, initialDate, finalDate, optionalParams);
		}

		private int GetIntradayLimit() {
			return Service.ServerConfiguration.Intraday.MaxDaysInterval;
		}

		#region [ Request ]

		/// <summary>
		/// Returns false after passing an error value to the callback, or true with a filled
		/// command.
		/// </summary>
		protected override bool RequestInternal(HistoricalEntity entity, Action<object> callback,
                                                out ContentProxyCommand command) {
			command = null;
            var comPermission = (QuoteServiceLevel?)null;

			// Permission is fetched only for a dynamic tab; otherwise comPermission stays null,
			// the NotAvailable test below cannot match, and no delayed flag is added.
			if (Service.SpcAsync.IsDynamicBCTab) {
				comPermission = Service.SpcAsync.HasPermission(entity.Symbol);
				if (comPermission == QuoteServiceLevel.DataRestrictedGroup) {
					callback(BroadcastError.Permission);
					return false;
				}
			}

			if (comPermission == QuoteServiceLevel.NotAvailable) {
				callback(BroadcastError.BcTab);
				return false;
			}

			// The symbol is normalized and the properties are initialized before the entity's
			// Period is read.
			entity.Symbol = Service.SpcAsync.ParseGenericSymbol(entity.Symbol);
			entity.InitializeProperties();

			var period = entity.Period;
			if (period.IsIntraday) {
				command = new ContentProxyCommand(
								WellknownCommand.IntraDayHistoSearchMI, ContentProxyType.HistoTickData);
				command.Add(WellknownTag.TtTickInterval, period.Interval.ToString(),
							ParameterType.Parameter);
				command.Add(WellknownTag.TtInitDate,
							entity.InitialDate.ToHisString(period.IsIntraday),
							ParameterType.Parameter);
				// The end is sent one minute later so that the bar at the final minute is
				// included; 23:59 goes out as 00:00 of the next day.
				command.Add(WellknownTag.TtFinalDate,
							entity.FinalDate.AddMinutes(1).ToHisString(period.IsIntraday),
							ParameterType.Parameter);

				command.Add(WellknownTag.MSP_CURRENCY_PARAM,
							Resources.Get("COMMON>EMPTY"),
							ParameterType.Parameter);

				// The flag is added only when a permission was fetched and counts as delayed.
				if (comPermission.HasValue && ContentHelper.IsDelayed(comPermission.Value)) {
					command.Add(WellknownTag.EMPTY_PROP,
								Resources.Get("HISTO>PORTFOLIO_DELAYED_DATA"),
								ParameterType.Parameter);
				}
			} else {
				command = new ContentProxyCommand(
								WellknownCommand.TimeSeriesSearchDL, ContentProxyType.HistoTickData);
				// End-of-day requests send the period's text form rather than a numeric interval.
				command.Add(WellknownTag.TtTickInterval, period.ToString(),
							ParameterType.Parameter);
				command.Add(WellknownTag.MspCurrentInitDateHis,
							entity.InitialDate.ToHisString(period.IsIntraday),
							ParameterType.Parameter);
				command.Add(WellknownTag.MspCurrentFinalDateHis,
							entity.FinalDate.ToHisString(period.IsIntraday),
							ParameterType.Parameter);
			}

			command.Add(WellknownTag.BID_ASK, entity.Symbol, ParameterType.Parameter);
			command.Add(WellknownTag.EMPTY_TYPE,
						Resources.Get("PORTFOLIO_AVAILABILITY"),
						ParameterType.Parameter);
			command.Add(WellknownTag.EXTERN_TYPE, 
						entity.IsNominal ?
							Resources.Get("COMMON>NOMINAL") :
							"true",
						ParameterType.Parameter);

			command.Add(WellknownTag.EMPTY_HEADER,
						Broadcast.AddIn.Properties.Resources.AdditionalResults,
						ParameterType.Parameter);

			return true;
		}

        #endregion

        #region [ Response ]

        /// <summary>
        /// A null list can reach GetTypedMatrix if GetTypedList does not return a
        /// List&lt;DataSetInfo&gt;.
        /// </summary>
        protected override object[,] ResponseInternal(HistoricalEntity entity, string commandText, ContentProxyTable table) {
			var list = GetTypedList(entity, table);

			FillFieldList(entity, table);

			object[,] matrix = GetTypedMatrix(entity, list as List<DataSetInfo>);

			return matrix;
		}

		protected override IEnumerable<DataSetInfo> OnResultFiltering(HistoricalEntity entity, List<DataSetInfo> data) {
			// Filtering applies only to non-EOD data sorted by the date field; every other case
			// defers to the base class.
			if (entity.Period.IsEOD || !entity.SortField.EqualsIgnoreCase(Resources.DateFieldBC)) {
				return base.OnResultFiltering(entity, data);
			}

			// A row is kept when its date or time cannot be parsed or throws. Only rows whose OLE
			// date plus time of day falls outside the range are dropped.
			IEnumerable<DataSetInfo> result = data.Where(item => {
				double adjust;
				DateTime adjustDate;

				try {
                    if (!double.TryParse(Convert.ToString(item[Resources._date]), out adjust)) {
						return true;
					}

					var dt1 = DateTime.FromOADate(adjust);
					if (!DateTime.TryParseExact(Convert.ToString(item[Resources._time]), DataParser.DefaultTimeEditFormat1, CultureInfo.InvariantCulture, DateTimeStyles.None, out adjustDate)) {
						return true;
					}

					dt1 = dt1.Add(adjustDate.TimeOfDay);
					return dt1 >= entity.InitialDate && dt1 <= entity.FinalDate;
				} catch {
					return true;
				}
			});

			// Ordering uses the raw date and time cell values, not the combined DateTime built
			// above.
			if (entity.SortDirection == System.ComponentModel.ListSortDirection.Ascending) {
				result = result
						.OrderBy(e => e[Resources._date])
						.ThenBy(e => e[Resources._time]);
			} else {
				result = result
						.OrderByDescending(e => e[Resources._date])
						.ThenByDescending(e => e[Resources._time]);
			}

			return result;
		}

        /// <summary>
        /// Applies to EOD data only. It removes lines whose date lies outside the range or equals
        /// the last kept date, so only adjacent duplicates are caught.
        /// </summary>
        protected override void ParseDuplicateContent(HistoricalEntity entity, ContentProxyTable table) {
			var period = entity.Period;
			if (period.IsIntraday) {
				return;
			}

            var lastDt = DateTime.MinValue;
            var dt = DateTime.MinValue;

            var itemCount = table.Lines.Count;
			var aetpField = (QuoteFieldInfo)null;
			// Without a related field the table is left unchanged.
			if (!Service.SpcAsync.TryGetRelatedAETPField(Resources.AETP_FIELD, out aetpField)) {
				return;
			}
            var index = 0;

            while (index < itemCount) {
                var t = table.Lines[index];

                if (t is ContentProxyLine) {
					var value1 = ((ContentProxyLine)t)[aetpField.AETPFields[0]];
					if (value1 != null) {
						dt = DataParser.ToDateTime(value1.ToString(), Resources.DateTime_Format_D);

						if (dt < entity.InitialDate || dt > entity.FinalDate || dt.Equals(lastDt)) {
							table.Lines.RemoveAt(index);

							// Decrementing both values offsets the increment below, so the next
							// pass reads the line that slid into the removed slot.
							index--;
							itemCount--;
						} else {
							lastDt = dt;
						}
					}
				}

				index++;
            }
        }

		protected override object[,] FillMatrixEmpty(HistoricalEntity entity) {
			var size = entity.InitialDate == entity.FinalDate ? 1 : 2;
			var matrix = new object[size, entity.Fields.Count];
			for (var index1 = 0; index1 < size; index1++) {
				for (var index2 = 0; index2 < entity.Fields.Count; index2++) {
					if (entity.Fields[index2].EqualsIgnoreCase(Resources._date)) {
						if (index1 == 0) {
							matrix[index1, index2] = entity.InitialDate.ToOADate();
						} else {
							matrix[index1, index2] = entity.FinalDate.ToOADate();
						}
						continue;
					}

					matrix[index1, index2] = string.Empty;
				}
			}

			return matrix;
		}

        #endregion        

        /// <summary>
        /// Uses the first value of the period parameter, cast to Period, and falls back to Eod when
        /// the parameter is absent or has no values.
        /// </summary>
        private Period GetPeriod(object[] optionalParams) {
			var parameters = HistoricalEntity.ParseArguments(optionalParams);

			var periods = new List<string>();
			if (parameters.TryGetValue(Resources.PeriodTypeParameter, out periods) && periods.Any()) {
				return (Period)periods.First();
			}

			return Period.Eod;
        }

        #endregion
    }
}
