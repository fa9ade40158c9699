using System;

namespace Broadcast.AddIn
{
    /// <summary>
    /// Size of the block a worksheet function wrote beside its cell, kept in Service.Cache under
    /// the caller's key so the next result can clear it. Serializable, as the cache may be saved.
    /// </summary>
    [Serializable]
    public class CacheReference
    {
        public int RowCount { get; private set; }

        public int ColumnCount { get; private set; }

        public CacheReference(int rowCount, int columnCount)
        {
            RowCount = rowCount;
            ColumnCount = columnCount;
        }
    }
}
