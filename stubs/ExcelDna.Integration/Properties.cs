// Stand-in for Excel-DNA: lets the Excel object-model stand-in work on the same in-memory workbooks.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Microsoft.Office.Interop.Excel")]
