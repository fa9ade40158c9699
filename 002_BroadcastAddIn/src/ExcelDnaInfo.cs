/*
 * Holds the file name of the Excel-DNA integration assembly as a constant.
 */
namespace Broadcast.AddIn
{
    public static class ExcelDnaInfo
    {
        public const string ExcelDnaUtilFileName = "ExcelDna.Integration.dll";
    }
}
