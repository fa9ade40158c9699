/*
 * Builds a lookup of Excel-DNA registered functions keyed by upper-cased name, loading it lazily
 * on the first FunctionMap read and dropping it on Refresh so the next read rebuilds it from the
 * current registrations.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ExcelDna.Integration;

namespace Broadcast.IntelliSense {
    internal sealed class IntelliSenseProvider {
        #region Properties
        private ConcurrentDictionary<String, ExcelFunctionRegistration> _functionMap;
        public ConcurrentDictionary<String, ExcelFunctionRegistration> FunctionMap { get { if (_functionMap == null) _functionMap = LoadFunctionInfo(); return _functionMap; } }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Only clears the cache; the actual reload is deferred to the next FunctionMap access.
        /// </summary>
        public void Refresh() { _functionMap = null; }
        #endregion Methods

        #region Implementation

        private ConcurrentDictionary<string, ExcelFunctionRegistration> LoadFunctionInfo() {
            ConcurrentDictionary<String, ExcelFunctionRegistration> funcMap = new ConcurrentDictionary<String, ExcelFunctionRegistration>();
            IEnumerable<ExcelFunctionRegistration> excelFuncs = ExcelRegistration.GetExcelFunctions();
            // TryAdd keeps the first registration per key, so "Foo" and "FOO" both map to "FOO"
            // and the later one is skipped.
            foreach (ExcelFunctionRegistration func in excelFuncs) {
                // add functions to concurrent dictionary, upper-cased as the lookups are.
                funcMap.TryAdd(func.FunctionAttribute.Name.ToUpper(), func);
            }
            return funcMap;
        }

        #endregion Implementation
    }
}
