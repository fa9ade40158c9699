namespace Broadcast.AddIn.Business
{
    using AESpcNET;
    using Broadcast.AddIn.Entities;
    using Broadcast.AddIn.Integration;
    using ExcelDna.Integration;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Base business that to connect content proxy in order to perform a table response
    /// </summary>
    /// <typeparam name="T">Database entity to keep table properties</typeparam>
    public abstract class ContentBaseBusiness<T> where T : ContentBaseEntity
    {
        #region Property: Content proxy cell error

        private static object[,] _contentProxyCellError;

        #endregion

        #region Method: Request internal

        protected abstract bool RequestInternal(T entity, Action<object> callback, out ContentProxyCommand command);

        #endregion

        #region Method: Response internal

        protected abstract object[,] ResponseInternal(T entity, string command, ContentProxyTable table);

        #endregion

        #region Method: Request

        /// <summary>
        /// Request table from AETP
        /// Header: includes fields names and quote information for all fields 
        /// Lines: includes individual values for each field
        /// </summary>
        /// <param name="entity">Database entity with table properties such as symbol, date, fields</param>
        /// <param name="callback">Method that is excuted after table response is returned</param>
        public virtual void Request(T entity, Action<object> callback)
        {
            if (entity == null || callback == null)
            {
                callback.Invoke(BroadcastError.Syntax);

                return;
            }

            var command = default(ContentProxyCommand);

            // With no service instance the request is dropped and the callback is never invoked.
            if (Service.SpcAsync == null)
                return;

            // A busy or disconnected service is reported to the cell at once instead of queueing
            // the request.
            if (Service.SpcAsync.IsBusy || Service.SpcAsync.ConnectionStatus == SpcConnectionStatus.Disconnected)
            {
                callback.Invoke(BroadcastError.Connection);

                return;
            }

            // RequestInternal decides whether a command is sent; when it returns false it is
            // responsible for any callback itself.
            if (RequestInternal(entity, callback, out command))
                Execute(entity, command, callback);
        }

        #endregion

        #region Method: Response

        /// <summary>
        /// On table response
        /// </summary>
        /// <param name="entity">Database entity</param>
        /// <param name="commandText">Command as it was set from content proxy command</param>
        /// <param name="table">Table data</param>
        /// <param name="callback">Method that is called after</param>
        public virtual void Response(T entity, string commandText, ContentProxyTable table, Action<object> callback)
        {
            try
            {
                var content = default(object[,]);

                // When validation fails, content keeps the error or empty matrix chosen by
                // IsTableValid and is still written to the cell below.
                if (IsTableValid(entity, commandText, table, out content))
                    content = ResponseInternal(entity, commandText, table); 

                FillContent(entity.Caller, content, callback);
            }
            catch (Exception e)
            {
                // Any failure while building or writing the result turns into a single error value
                // for the cell, so the callback is always invoked.
                Log.Error(e as Exception, false);

                callback.Invoke(BroadcastError.Error);
            }
        }

        #endregion

        #region Method: Execute

        /// <summary>
        /// Execute command to aetp, tries to get table from cache else request
        /// </summary>
        /// <param name="entity">Database entity</param>
        /// <param name="command">Content proxy command</param>
        /// <param name="callback">Gets called on table response</param>
        protected void Execute(T entity, ContentProxyCommand command, Action<object> callback)
        {
            if (entity == null || command == null || callback == null) return;

            var table = default(ContentProxyTable);

            // The cache is consulted only when the entity allows it; otherwise the request always
            // goes to the service even if an answer is cached.
            if (entity.HasCache() && Service.Cache.TryGetValue(command.CommandText, out table))
            {
                Response(entity, command.CommandText, table, callback);

                return;
            }

            // The callback runs later, when the service answers, and goes through the same
            // Response path as a cached table.
            Service.SpcAsync.Execute
                    (command.Service, command.Topic, command.CommandText, (x) =>
                        {
                            Response(entity, command.CommandText, x, callback);
                        });
        }

        /// <summary>
        /// Execute content proxy command, if table is inside the cache
        /// </summary>
        /// <param name="command">Content proxy command</param>
        /// <param name="callback">Gets called on table response</param>
        protected void Execute(ContentProxyCommand command, TableResponseCallback callback)
        {
            if (command == null || callback == null) return;

            var table = default(ContentProxyTable);

            // This overload reads the cache without asking the entity and hands the raw table to
            // the callback without validation.
            if (Service.Cache.TryGetValue(command.CommandText, out table))
            {
                callback.Invoke(table);

                return;
            }

            Service.SpcAsync.Execute(command.Service, command.Topic, command.CommandText, callback);
        }

        #endregion

        #region Method: Response validation

        /// <summary>
        /// Checks if table is valid or not and populates content
        /// </summary>
        /// <param name="entity">Business entity</param>
        /// <param name="command">Command that was used to connect to content proxy</param>
        /// <param name="table">Table which comes from content proxy</param>
        /// <param name="content">Content that need to be populated with</param>
        /// <returns>True if table is valid else false</returns>
        protected bool IsTableValid
            (T entity, string command, ContentProxyTable table, out object[,] content)
        {
            // Content starts as the shared content proxy error cell, so every false return that
            // sets nothing else still hands the caller an error value.
            content = GetContentProxyCellError();

            if (table == null)
                return false;

            var value = default(ContentProxyValue);

            if (table.Metadata.TryGetValue(Constant.METADATA_ERROR, out value))
            {
                if (String.IsNullOrWhiteSpace(value.Value as String))
                {
                    Log.Warning(GetContentProxyException(command, table));

                    return false;
                }

                // The error id is the run of digits just before a whitespace-and-hyphen separator
                // in the error text, so "403 - text" gives 403; text without that pattern gives an
                // id of zero or less and falls through to the generic cell error.
                var id = DataParser.ToInt32(new Regex(@"(\d+)\s+-").Match(value.Value as String).Groups[1].Value); 

                if (id <= 0)
                {
                    Log.Warning(GetContentProxyException(command, table));

                    return false;
                }

                switch (id)
                {
                    case 403:

                        content = new object[1, 1];
                        content[0, 0] = BroadcastError.Permission;

                        Log.Warning(GetContentProxyException(command, table));

                        return false;

                    // This id is cached like a valid table and gives the empty matrix from
                    // FillMatrixEmpty, which subclasses may override; the other error ids below
                    // are only logged, except 88063, which is also cached.
                    case 88000:

                        content = FillMatrixEmpty(entity);

                        Service.Cache.AddOrUpdate(command, table);

                        return false;

                    case 88045:

                        content = new object[1, 1];
                        content[0, 0] = BroadcastError.Symbol;

                        Log.Warning(GetContentProxyException(command, table));

                        return false;

                    case 88063:

                        content = new object[1, 1];
                        content[0, 0] = BroadcastError.Date;

                        Service.Cache.AddOrUpdate(command, table);

                        Log.Warning(GetContentProxyException(command, table));

                        return false;

                    default:

                        content = GetContentProxyCellError();

                        Log.Warning(GetContentProxyException(command, table));

                        return false;
                }
            }

            ParseDuplicateContent(entity, table);

            var limitRequests = Service.ServerConfiguration.Limit.Requests;

            // The limit is checked only after the table is known to carry no error, and a limit of
            // zero or less turns the check off; the table is then not cached.
            if (limitRequests > 0 && Service.RequestCount > limitRequests)
            {
                content = new object[1, 1];
                content[0, 0] = BroadcastError.Limit;

                return false;
            }

            // Only tables that pass every check are cached under the command text, so a later
            // identical request is answered without a service call.
            Service.Cache.AddOrUpdate(command, table);

            return true;
        }

        /// <summary>
        /// Checks limitation part of the add in, to count requests and
        /// points to proclaim limitation for simultaneous requests
        /// </summary>
        /// <param name="caller">Caller of a method</param>
        /// <param name="rowCount">Amount of rows</param>
        /// <param name="range">Gets cached range for the caller</param>
        /// <returns>True if limit of an instance has been reached else false</returns>
        protected bool IsLimitRequests(ExcelReference caller, int rowCount, out CacheReference range)
        {
            range = null;

            if (Service.Cache == null || caller == null)
                return false;

            // A caller that already owns a cached range has its old row count taken off the
            // running total first, so redrawing the same cell with 10 rows replaces its earlier 10
            // rows instead of adding 10 more.
            if (Service.Cache.TryGetValue(caller.ExcelKey(), out range) == true)
                Service.RequestCount -= range.RowCount;

            var requests = Service.ServerConfiguration.Limit.Requests;

            // The new rows count only if they fit: with a limit of 100, 95 counted and 10
            // requested, the request is refused and the total stays at 95.
            if (requests > 0 && Service.RequestCount + rowCount > requests)
                return true;

            Service.RequestCount += rowCount;

            return false;
        }

        #endregion

        #region Method: Populate content

        /// <summary>
        /// Clears content based on rowCount and columnCount
        /// </summary>
        /// <param name="caller">Caller whose previous range is cleared</param>
        /// <param name="rowCount">New amount of rows, -1 clears always</param>
        /// <param name="columnCount">New amount of columns, -1 clears always</param>
        protected void ClearContent(ExcelReference caller, int rowCount = -1, int columnCount = -1)
        {
            var range = default(CacheReference);

            if (Service.Cache.TryGetValue(caller.ExcelKey(), out range) == true)
            {
                // When both new sizes are given and match the cached range, the range is left as
                // it is and is not cleared and rewritten.
                if (rowCount > -1 && columnCount > -1 &&
                    rowCount == range.RowCount && columnCount == range.ColumnCount)
                    return;

                // Clearing removes the cached range entry as well, so the caller owns no range
                // until a later fill stores one again.
                XLRange.Clear(caller, range.RowCount, range.ColumnCount, true);

                Service.Cache.Remove(caller.ExcelKey());
            }
        }

        /// <summary>
        /// Fill matrix
        /// </summary>
        protected void FillContent(ExcelReference caller, object[,] content, Action<object> callback)
        {
            var clear = default(ExcelAction);
            var fill = default(ExcelAction);

            var isValid =
                content != null &&
                content.GetLength(0) > 0 &&
                content.GetLength(1) > 0;

            // A null content still counts as one row and one column against the request limit.
            var rowCount = 
                content != null ? content.GetLength(0) : 1;
            
            var columnCount = 
                content != null ? content.GetLength(1) : 1;
            
            var range = default(CacheReference);

            // Over the limit, the previous range is cleared and the cell shows the limit error
            // instead of partial data.
            if (IsLimitRequests(caller, rowCount, out range))
            {
                clear = new ExcelAction(() =>
                {
                    ClearContent(caller);
                });

                XLRange.ExecuteApplication(clear);

                callback.Invoke(BroadcastError.Limit);

                return;
            }

            // One cell returns its value through the callback alone; the range below is written
            // only for larger results.
            var isCurrentSingleCell = rowCount == 1 && columnCount == 1; 

            var isLastSingleCell = 
                range != null && 
                range.RowCount == 1 &&
                range.ColumnCount == 1;

            // Excel is touched only when the old or the new result spans more than one cell; a
            // single value replacing a single value needs no range work.
            if (!isCurrentSingleCell || !isLastSingleCell)
            {
                fill = new ExcelAction(() =>
                {
                    // A previous single cell has nothing beside it to clear; ClearContent only
                    // drops its stored size.
                    ClearContent(caller, rowCount, columnCount);

                    if (isValid)
                    {
                        // The written size is stored under the caller key, a single cell's too, so
                        // the next call can clear exactly this range and count its rows.
                        Service.Cache.AddOrUpdate(caller.ExcelKey(), new CacheReference(content.GetLength(0), content.GetLength(1)));

                        if (!isCurrentSingleCell)
                            XLRange.Fill(caller, content, true);
                    }
                });

                XLRange.ExecuteApplication(fill);
            }

            // The calling cell receives the top-left value; invalid or empty content gives an
            // empty string.
            if (isValid == true)
                callback.Invoke(content[0, 0]);
            else
                callback.Invoke(string.Empty);
        }

        #endregion

        #region Method: Response filtering

        /// <summary>
        /// Get typed list
        /// </summary>
        /// <typeparam name="TEntity">Business entity type</typeparam>
        /// <param name="entity">business entity</param>
        /// <param name="table">table instance to work from</param>
        /// <returns>Data set info that represents a record</returns>
        protected virtual List<DataSetInfo> GetTypedList<TEntity>(TEntity entity, ContentProxyTable table) where TEntity : ContentBaseEntity
        {
            var result = new List<DataSetInfo>();

            var filter = entity as DynamicFilter;

            var count = table.Lines.Count;

            // Lines above zero cap the result; zero or less, or more than the available rows,
            // keeps every row.
            if (entity.Lines > 0 && entity.Lines < count)
                count = entity.Lines;

            for (var i = 0; i <= table.Lines.Count - 1; i++)
            {
                var value = table.Lines[i];

                if (!(value is ContentProxyLine))
                    continue;

                var row = new DataSetInfo();

                foreach (var h in table.Header)
                {
                    var abbreviation = h.Key;
                    var field = ContentProxyHelper.GetValue((ContentProxyLine)value, h.Value);

                    if (String.IsNullOrWhiteSpace(abbreviation as String))
                        continue;

                    if (!(field is ContentProxyValue))
                        continue;

                    var fields = default(List<QuoteFieldInfo>);

                    if (Service.SpcAsync.TryGetAETPFieldInfo(abbreviation as String, out fields) == false)
                        continue;

                    if (fields == null)
                        continue;

                    if (fields.Count > 0)
                    {
                        foreach (var property in fields)
                        {
                            var key = Service.SpcAsync.GetAbbreviation(property.Abbreviation);

                            var altKey = Service.SpcAsync.FormatAETPData(property, ((ContentProxyValue)field).Value);

                            // Each header field may expand to several quote fields, and each gets
                            // its own column keyed by its abbreviation.
                            row.Add(key as string, altKey as IComparable, altKey.GetType());
                        }
                    }
                }

                if (Contains(filter, row))
                    result.Add(row);
            }

            // With zero or one row there is nothing to sort, so the line cap is not applied
            // either.
            if (result.Count <= 1)
                return result.ToList<DataSetInfo>();

            var filtered = OnResultFiltering((object)entity as T, result);

            // The cap is applied after filtering and sorting, so the top rows by the sort field
            // are the ones kept.
            if (count < filtered.Count())
                filtered = filtered.Take(count);

            return filtered.ToList<DataSetInfo>();
        }

        /// <summary>
        /// Sort list of data set info
        /// </summary>
        /// <param name="data">Data set info that holds a row of values</param>
        /// <param name="field">Field name</param>
        /// <param name="direction">Direction of the sort</param>
        /// <returns>Sorted dataset</returns>
        protected List<DataSetInfo> Sort(List<DataSetInfo> data, string field, ListSortDirection direction)
        {
            while (true)
            {
                if (String.IsNullOrWhiteSpace(field))

                    break;

                // Sorting needs a non-empty list; the field must exist on the first row, otherwise
                // the order is left unchanged.
                if (!data.First<DataSetInfo>().ContainsProperty(field))
                    break;

                // The list is sorted in place and the same instance is returned.
                data.Sort(new DynamicComparer(field, direction));

                break;
            }

            return data;
        }

        /// <summary>
        /// On result filtering
        /// </summary>
        /// <param name="entity">Business entity with sort settings</param>
        /// <param name="data">Rows to sort</param>
        /// <returns>Sorted rows</returns>
        protected virtual IEnumerable<DataSetInfo> OnResultFiltering(T entity, List<DataSetInfo> data)
        {
            while (true)
            {
                return Sort(data, entity.SortField, entity.SortDirection);
            }
        }

        /// <summary>
        /// Contains filter values
        /// </summary>
        /// <param name="filter">Filter to apply, null accepts every row</param>
        /// <param name="dataSetInfo">Row to check</param>
        /// <returns>True if the row passes the filter</returns>
        protected virtual bool Contains<TFilter>(TFilter filter, DataSetInfo dataSetInfo) where TFilter : DynamicFilter
        {
            while (true)
            {
                // A null filter accepts every row.
                if (filter == null)
                    break;

                return filter.Contains(dataSetInfo as DynamicProperty);
            }
            
            return true;
        }

        #endregion

        #region Method: Fill field list

        /// <summary>
        /// Fill field list
        /// </summary>
        /// <param name="entity">Business entity whose fields are filled</param>
        /// <param name="table">Table whose header provides the fields</param>
        protected virtual void FillFieldList<TEntity>(TEntity entity, ContentProxyTable table) where TEntity : ContentBaseEntity
        {
            // Fields already set on the entity are kept; only an empty list is filled from the
            // table header.
            if (entity.Fields.Count > 0)
                return;

            var key = default(object);

            var fields = default(List<QuoteFieldInfo>);

            foreach (var h in table.Header)
            {
                key = h.Key;

                if (String.IsNullOrWhiteSpace(key as String))
                    continue;

                fields = null;

                if (Service.SpcAsync.TryGetAETPFieldInfo(key as String, out fields) == false)
                    continue;

                if (fields == null || fields.Count <= 0)
                    continue;

                foreach (var field in fields)
                {
                    var abbr = field.Abbreviation;

                    if (String.IsNullOrWhiteSpace(abbr as string))
                        continue;

                    // Field names are added in header order, which becomes the column order of the
                    // matrix.
                    entity.Fields.Add(Service.SpcAsync.GetAbbreviation(abbr as string));
                }
            }
        }

        #endregion

        #region Method: Fill content using matrix

        /// <summary>
        /// Filling matrix with validation
        /// </summary>
        /// <param name="entity">Business entity with fields and line settings</param>
        /// <param name="dataSetList">Rows to write into the matrix</param>
        /// <returns>Matrix with optional title row</returns>
        protected virtual object[,] GetTypedMatrix<TEntity>(TEntity entity, List<DataSetInfo> dataSetList) where TEntity : ContentBaseEntity
        {
            var startLine = default(int);

            if (entity.ShowTitle)
                startLine = 1;

            // With a title, row 0 holds the field names and data starts at row 1; 3 rows and a
            // title give 4 rows.
            var matrix = new object[dataSetList.Count + startLine, entity.Fields.Count];

            if (entity.ShowTitle)
            {
                for (var i = 0; i < entity.Fields.Count; i++)
                {
                    matrix[0, i] = entity.Fields[i];
                }
            }

            var lineCount = dataSetList.Count;

            // When Lines limits the data, the unused lower rows of the matrix stay null.
            if (entity.Lines > 0 && entity.Lines < dataSetList.Count)
                lineCount = entity.Lines;

            for (var lineIndex = 0; lineIndex < lineCount; lineIndex++)
            {
                for (var fieldIndex = 0; fieldIndex < entity.Fields.Count; fieldIndex++)
                {
                    matrix[lineIndex + startLine, fieldIndex] = dataSetList[lineIndex][entity.Fields[fieldIndex]];
                }
            }

            return matrix;
        }

        /// <summary>
        /// Fills matrix empty
        /// </summary>
        /// <param name="entity">Business entity</param>
        /// <returns>Empty single cell matrix</returns>
        protected virtual object[,] FillMatrixEmpty(T entity)
        {
            var matrix = new object[1, 1];
            return matrix;
        }

        #endregion

        #region Method: Parse duplicate content

        protected virtual void ParseDuplicateContent(T entity, ContentProxyTable table) { }

        #endregion

        #region Method: Content proxy cell error

        /// <summary>
        /// The error matrix is built once and shared by every instance of the closed generic type,
        /// so callers must not write into it.
        /// </summary>
        private object[,] GetContentProxyCellError()
        {
            if (_contentProxyCellError == null)
            {
                var array = new object[1, 1];

                array[0, 0] = BroadcastError.ContentProxy;

                _contentProxyCellError = array;
            }

            return _contentProxyCellError;
        }

        #endregion

        #region Method: Parse content proxy error

        private string GetContentProxyException(string command, ContentProxyTable table)
        {
            var exception = string.Empty;

            var value = default(ContentProxyValue);

            // The log text names the command and topic first, then adds the error and error field
            // metadata when present.
            exception = String.Concat(exception, String.Format(Properties.Resources.EXECUTION, command, table.Topic));

            if (table.Metadata.TryGetValue(Constant.METADATA_ERROR, out value))
                exception = String.Concat(exception, String.Format(Properties.Resources.ERROR_CONTENT_PROXY, value.Value));

            if (table.Metadata.TryGetValue(Constant.METADATA_ERROR_FIELD, out value))
                exception += String.Format(Properties.Resources.ERROR_CONTENT_PROXY_FIELD, value.Value);
            
            return exception;
        }
        #endregion
    }
}
