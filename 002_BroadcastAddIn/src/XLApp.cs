using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using ExcelDna.Integration;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Contributor;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Extensions;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Properties;
using Broadcast.AddIn.Rtd;
using Broadcast.AddIn.Utilities;
using Excel = Microsoft.Office.Interop.Excel;

namespace Broadcast.AddIn
{
    /// <summary> 엑셀 편의기능을 모아놓은 클래스입니다. </summary>
    public static partial class XLApp
    {
        #region // Constants
        #region Constants/Enumeration

        private const uint RPC_SERVERCALL_RETRYLATER = 0x8001010A;
        private const uint RPC_CALL_REJECTED  = 0x80010001;
        private const uint VBA_IGNORE         = 0x800AC472;
        private const uint NAME_NOT_FOUND     = 0x800A03EC;

        #endregion
        #endregion

        #region // Fields

        private static Regex _excelCellFormat = null;
           
        private static System.Timers.Timer _focusWatcherTimer   = null;
        private static Boolean _wasExcelForeground = true;
        private static Int32   _throttleIntervalBeforeFocusLoss = Int32.MinValue;

        private static ExcelAction calculateCallback = null;
        private static ExcelAction calculateFullCallback = null;
        private static ExcelAction calculateFullRebuildCallback = null;
        private static ExcelAction refreshFormulaCallback = null;
        private static ExcelAction calculateFormulaCallback = null;
        private static ExcelAction suspendThrottleIntervalCallback = null;
        private static ExcelAction restoreThrottleIntervalCallback = null;

        #endregion

        #region // Propertys
        
        /// <summary>
        /// Built lazily and shared. The pattern accepts an optional sheet prefix ending in "!" and
        /// a leading quote, followed by one A1 reference, one R1C1 reference or a name, with an
        /// optional ":" second part. Columns are 1–2 letters and rows up to 5 digits. Example:
        /// "Sheet1!$A$1:B10" matches; "AAA1" is treated as a name, not a cell.
        /// </summary>
        private static Regex ExcelCellFormat
        {
            get
            {
                if (_excelCellFormat == null)
                {
                    _excelCellFormat = new Regex(@"^\'?([\w가-힣_]+!)?(\$[a-zA-Z]{1,2}\$\d{1,5}|\$\d{1,5}|[a-zA-Z]{1,2}\$\d{1,5}|r\[?-?\d{0,5}\]?c\[?-?\d{0,5}\]?|[a-zA-Z]{1,2}\d{1,5}|[a-zA-Z_][\w가-힣_]*)(:(\$[a-zA-Z]{1,2}\$\d{1,5}|\$\d{1,5}|[a-zA-Z]{1,2}\$\d{1,5}|r\[?-?\d{0,5}\]?c\[?-?\d{0,5}\]?|[a-zA-Z]{1,2}\d{1,5}|[a-zA-Z_][\w가-힣_]*))?$", RegexOptions.Compiled);
                }

                return _excelCellFormat;
            }
        }
        /// <summary>
        /// Reads the active sheet name through the C API (GET.DOCUMENT(76)). It returns an empty
        /// string when the call fails or the result is not a string.
        /// </summary>
        private static String ActiveSheetName
        {
            get
            {
                Object sheetName = null;
                XlCall.TryExcel(XlCall.xlfGetDocument, out sheetName, 76);

                return sheetName != null ? sheetName as String : String.Empty;
            }
        }

        internal static Excel.Application Application { get; set; }

        public static Boolean IsDisposed { get; private set; }
    
        public static Int32 ThrottleInterval
        {
            get
            {
                return (Application != null ? Application.RTD.ThrottleInterval : Int32.MinValue);
            }
            set
            {
                if (Application != null)
                {
                    Application.RTD.ThrottleInterval = value;
                }
            }
        }

        public static Excel.XlCalculation Calculation
        {
            get { return (Application != null ? Application.Calculation : Excel.XlCalculation.xlCalculationManual); }
            set
            {
                if (Application != null)
                {
                    Application.Calculation = value;
                }
            }
        }

        #endregion

        #region // Methods

        /// <summary> 엑셀 UI 언어에 해당하는 CultureInfo를 반환합니다. </summary>
        /// <returns> 엑셀 UI 언어의 CultureInfo </returns>
        public static CultureInfo GetUICultureInfo()
        {
            // This fallback LCID is used only when Application is null.
            Int32 languageId = 1046;

            if (Application != null)
            {
                languageId = Application.LanguageSettings.LanguageID[Microsoft.Office.Core.MsoAppLanguageID.msoLanguageIDUI];
            }

            return new CultureInfo(languageId);
        }

        /// <summary> 엑셀의 목록 구분자를 반환합니다. </summary>
        /// <returns> 목록 구분자 </returns>
        public static String GetListSeparator()
        {
            // "," is returned only when Application is null; otherwise Excel's list separator is
            // used.
            if (Application == null) { return ","; }

            return Application.International[Excel.XlApplicationInternational.xlListSeparator].AsString();
        }

        /// <summary> 현재 모듈중 Office 라이브러리 의존성이 있는 객체를 할당합니다. </summary>
        /// <param name="application"> Microsoft.Office.Interop.Excel.Application </param>
        public static void Initialize(Object application)
        {
            // Only the first call takes effect. Later calls keep the existing Application and do
            // not restart the watcher.
            if (Application != null) { return; }

            Application = application as Excel.Application;
            if (Application == null)
            {
                Log.Warning(Resources.Err_Application_Nothing);
            }

            // The focus watcher starts even when the cast failed and Application is null; in that
            // case the queued callbacks find no Application and do nothing.
            StartFocusWatcher();
        }

        /// <summary> Addin 종료시 모듈에서 할당되었던 객체를 제거합니다. </summary>
        public static void Dispose()
        {
            // Runs at most once. The saved throttle interval is written back before the COM object
            // is released, because ThrottleInterval needs Application.
            if (IsDisposed) { return; }
            IsDisposed = true;
            
            try
            {
                // The timer is stopped first, so that no later tick can queue a suspend after the
                // interval has been restored.
                StopFocusWatcher();

                if (Application != null)
                {
                    if (_throttleIntervalBeforeFocusLoss != Int32.MinValue)
                    {
                        ThrottleInterval = _throttleIntervalBeforeFocusLoss;
                    }
                        
                    _throttleIntervalBeforeFocusLoss = Int32.MinValue;

                    Marshal.ReleaseComObject(Application);
                    Application = null;
                }
            }
            catch (Exception ex) { Log.Error(ex); }
        }

        /// <summary> 현재 엑셀 프로그램에서 열려진 파일의 전체경로를 반환합니다. </summary>
        /// <returns> 파일의 전체경로 </returns>
        public static String GetCurrentFileName()
        {
            String filePath = String.Empty;

            if (Application != null)
            {
                try
                {
                    filePath = (String)Application.ActiveWorkbook.FullName;
                }
                catch (Exception ex) { Log.Error(ex); }
            }

            return filePath;
        }

        /// <summary> 현재 엑셀 프로그램에서 열려진 Workbook을 반환합니다.</summary>
        /// <returns> Workbook 객체 </returns>
        public static Excel.Workbook GetCurrentWorkbook()
        {
            Object workbook = null;

            if (Application != null)
            {
                try { workbook = Application.ActiveWorkbook; }
                catch (Exception ex) { Log.Error(ex); workbook = null; }
            }

            return (Excel.Workbook)workbook;
        }

        /// <summary> 현재 엑셀 프로그램에서 열려진 Worksheet을 반환한다. </summary>
        /// <returns> Worksheet 객체 </returns>
        public static Excel.Worksheet GetCurrentWorksheet()
        {
            Object obj = null;

            if (Application != null)
            {
                try { obj = Application.ActiveSheet; }
                catch (Exception ex) { Log.Error(ex); obj = null; }
            }
            
            return obj as Excel.Worksheet;
        }

        /// <summary> 현재 시트의 포커스가 있는 셀의 </summary>
        /// <returns> 포커스 하고 있는 셀의 Rnage(Reference) 객체를 반환한다. </returns>
        public static Excel.Range GetActivedCell()
        {
            // Unlike the other getters, these two read Application without a null check.
            return Application.ActiveCell;
        }

        /// <summary> 마우스 드래깅 혹은 키보드 방향키로 선택한 셀들(선택되지 않았다면 포커스가 있는 셀)의 Rnage(Reference) 객체를 반환한다. </summary>
        /// <returns>현재 Active Worksheet이 없거나 열려진 통합문서가 없다면 null을 반환한다.</returns>
        public static Excel.Range GetSelection()
        {
            return (Excel.Range)Application.Selection;
        }

        /// <summary> 현재 함수(Com, Rtd Function 한정)를 호출한 Reference를 반환한다. </summary>
        /// <returns> 현재 함수(Com, Rtd) 를 호출한 Reference 객체를 반환한다. </returns>
        public static ExcelReference GetCaller()
        {
            Object callerOutput = null;
            // The call fails when there is no calling cell, for example when it is made outside a
            // worksheet function call. It returns null when the caller is not a cell reference,
            // such as a toolbar or VBA caller.
            if (XlCall.TryExcel(XlCall.xlfCaller, out callerOutput, new Object[] { }) != XlCall.XlReturn.XlReturnSuccess)
            {
                return null;
            }

            return callerOutput as ExcelReference;
        }

        ///<summary> Microsoft 도움말 파일(.chm)을 
        ///          열어서 지정된 도움말 항목 또는 페이지를 표시합니다.
        ///</summary>
        ///<param name="helpNavigator"> 옵션 입니다 </param>
        ///<param name="parameter"> 옵션 입니다. </param>
        public static void ShowHelp(HelpNavigator helpNavigator, Object parameter = null)
        {
            var helpLocation = Environment.ExpandEnvironmentVariables(Resources.Path_helpLocation);
            var helpFilePath = String.Empty;

            if (BcLink.Visible)
            {
                helpFilePath = Path.Combine(helpLocation, Resources.FileName_bcLinkHelpFile);
            }
            else
            {
                helpFilePath = Path.Combine(helpLocation, Resources.FileName_helpFile);
            }
                    
            if (File.Exists(helpFilePath))
            {
                Help.ShowHelp(null, helpFilePath, helpNavigator, parameter);
            }
        }

        /// <summary> 엑셀 수식을 해석하여 해당 셀의 결과값을 반환합니다. </summary>
        /// <param name="address"> 참조할 서식 in DDE Topic </param>
        /// <returns>참조할 셀이 포함된 엑셀 서식의 결과값을 반환합니다.</returns>
        public static Object GetValue(String address)
        {
            // Returns null for blank input, for a string the address pattern rejects, or when
            // EVALUATE does not produce a reference. Only references give values; a name bound to
            // a constant yields null.
            Object output = null;
            ExcelReference reference;

            if (address.IsNullOrWhiteSpace()) 
            { return null; }
            
            if (!IsAddressCellValid(address))
            { return null; }

            // Prefixes the active sheet when there is no "!" or when "!" is the first character.
            // Example: "B2" becomes "<ActiveSheetName>!B2".
            if (address.IndexOf("!", StringComparison.Ordinal) <= 0)
            {
                address = String.Format("{0}!{1}", ActiveSheetName, address);
            }
            
            XlCall.TryExcel(XlCall.xlfEvaluate, out output, new Object[] { address });
            
            reference = output as ExcelReference;
            if (reference == null)
            {
                return null;
            }

            return reference.GetValue();
        }
        #region // 수식 계산
        
        /// <summary> 수식 계산 종속성이 있는 수식을 계산합니다. </summary>
        public static void Calculate()
        {
            if (calculateCallback == null) 
            {
                calculateCallback = new ExcelAction(CalculateCallback);
            }
            ExcelAsyncUtil.QueueAsMacro(calculateCallback);
        }

        /// <summary> Excel의 통합 문서의 종속성 여부와 관계없이 모든 수식을 계산합니다. </summary>
        public static void CalculateFull()
        {
            if (calculateFullCallback == null)
            {
                calculateFullCallback = new ExcelAction(CalculateFullCallback);
            }
            ExcelAsyncUtil.QueueAsMacro(calculateFullCallback);
        }

        /// <summary> Excel 문서의 종속성 여부와 관계없이 모든 수식을 강제 계산합니다. </summary>
        public static void CalculateFullRebuild() 
        {
            if (calculateFullRebuildCallback == null)
            {
                calculateFullRebuildCallback = new ExcelAction(CalculateFullRebuildCallback);
            }
            ExcelAsyncUtil.QueueAsMacro(calculateFullRebuildCallback); 
        }

        /// <summary> Dirty 상태를 업데이트 시킨 뒤 현재 Worksheet의 수식을 계산합니다. </summary>
        public static void RefreshFormula()
        {
            if (refreshFormulaCallback == null)
            {
                refreshFormulaCallback = new ExcelAction(RefreshFormulaCallback);
            }
            ExcelAsyncUtil.QueueAsMacro(refreshFormulaCallback); 
        }

        public static void CalculateFormula()
        {
            if (calculateFormulaCallback == null)
            {
                calculateFormulaCallback = new ExcelAction(CalculateFormulaCallback);
            }
            ExcelAsyncUtil.QueueAsMacro(calculateFormulaCallback); 
        }
        #endregion
        #region // 링크 파일 업데이트
        /// <summary> 외부에서 사용되는 수식을 최신으로 업데이트 합니다. </summary>
        public static void UpdateLinks()
        {
            if (Service.SpcAsync == null) { return; }
            
            Service.SpcAsync.ConnectAllAdvise();
        }
        #endregion 
        #region 폼 띄우기

        /// <summary> 현재 열려진 Excel에 지정된 Form을 모달리스 창으로 띄운다 </summary>
        /// <param name="form"> 폼 객체 </param>
        public static void Show(Form form)
        {
            WindowManager.Instance.Show(form, WindowManager.Mode.Normal);
        }
        #endregion
        #region // Extentions For XL Cell Reference String

        public static Boolean IsAddressCellValid(this String cellAddress)
        {
            return ExcelCellFormat.IsMatch(cellAddress);
        }

        public static Boolean IsAddressCellValid(this String[] cellAddressList)
        {
            for (Int32 i = 0; i < cellAddressList.Length; i++)
            {
                if (!ExcelCellFormat.IsMatch(cellAddressList[i])) 
                { 
                    return false; 
                }
            }

            return true;
        }
        #endregion
        #region // Workbook and Worksheet Extention

        /// <summary> 객체가 Excel cell 참조식에서 유효한지 검사합니다. </summary>
        /// <param name="value"> Excel cell에서 반환한 계산값 </param>
        /// <returns> 계산값이 Null, 에러, #Empty, #Missing, 빈 문자열이 아니면 true를 반환하고 그렇지 않으면 false를 반환합니다. </returns>
        public static Boolean IsValid(this Object value)
        {
            // Values that are null, any Excel error, empty, missing, whitespace-only text, or a
            // Broadcast error all count as not valid.
            return value != null 
                && !(value is ExcelError)
                && !(value is ExcelEmpty) 
                && !(value is ExcelMissing) 
                && !value.AsString().IsNullOrWhiteSpace() 
                && !BroadcastError.IsBroadcastError(value);
        }

        /// <summary> 객체가 Excel cell에 에러값을 포함하는지 검사합니다. </summary>
        /// <param name="value"> Excel cell에서 반환한 계산값 </param>
        /// <returns> 값이 Excel 에러값이거나 Broadcast 에러값이면 true를 반환하고 그렇지 않으면 false를 반환합니다. </returns>
        public static Boolean IsError(this Object value)
        {
            return (value is ExcelError)
                || BroadcastError.IsBroadcastError(value);
        }

        /// <summary> Workbook의 구조가 잠겨있는지 있는지 검사합니다.(WbProtected)</summary>
        /// <returns></returns>
        public static Boolean IsWorkbookProtected(this Excel.Workbook workbook)
        {
            if (workbook == null) { return false; }

            return workbook.ProtectWindows || workbook.ProtectStructure;
        }

        /// <summary> Worksheet의 ProtectContents, ProtectDrawingObjects, ProtectScenarios가 설정되있는지 검사합니다. </summary>
        /// <returns></returns>
        public static Boolean IsWorksheetProtected(this Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            if (worksheet == null) { return false; }

            if (worksheet.ProtectContents) { return true; }
            if (worksheet.ProtectDrawingObjects)  { return true; }
            
            return worksheet.ProtectScenarios;
        }
        #endregion
        #region // Suspend Notification for opening workbook
        
        /// <summary>
        /// With suspendNotification set, alerts, screen updating, events and interactivity are
        /// turned off before Open. The application is hidden and switched to manual calculation
        /// after Open. The caller must pass the returned originalCalculation to ResumeNotification.
        /// When suspension is off, originalCalculation stays Automatic.
        /// </summary>
        public static Com<Excel.Workbook> OpenWorkbook(this Com<Excel.Application> app, String fileName, Boolean suspendNotification, out Excel.XlCalculation originalCalculation)
        {
            originalCalculation = Excel.XlCalculation.xlCalculationAutomatic;
            if (app == null) { return null; }

            Com<Excel.Workbook> workbook = new Com<Excel.Workbook>();
            Object missing = Type.Missing;

            if (suspendNotification)
            {
                app.Component.DisplayAlerts = false;
                app.Component.ScreenUpdating = false;
                app.Component.EnableEvents = false;
                app.Component.Interactive = false;
            }

            workbook.Component = app.Component.Workbooks.Open(
                fileName, 
                missing, 
                ReadOnly: false, 
                Format: missing, 
                Password: missing, 
                WriteResPassword: missing, 
                IgnoreReadOnlyRecommended: missing, 
                Origin: missing, 
                Delimiter: missing,
                Editable: true,
                Notify: false,
                Converter: missing,
                AddToMru: missing, 
                Local: missing, 
                CorruptLoad: missing
            );

            if (suspendNotification)
            {
                app.Component.Visible = false;
                originalCalculation = app.Component.Calculation;
                app.Component.Calculation = Excel.XlCalculation.xlCalculationManual;
            }

            return workbook;
        }

        /// <summary>
        /// Turns alerts, screen updating, events and interactivity back on, but leaves Visible as
        /// it is. Application.Calculation can only be set when a workbook is open.
        /// </summary>
        public static void ResumeNotification(this Com<Excel.Application> app, Excel.XlCalculation originalCalculation)
        {
            app.Component.Calculation = originalCalculation;
            app.Component.DisplayAlerts = true;
            app.Component.ScreenUpdating = true;
            app.Component.EnableEvents = true;
            app.Component.Interactive = true;
        }

        public static XLUpdateOptions SuspendNotification()
        {
            return XLUpdateOptions.SuspendNotification(XLApp.Application);
        }

        #endregion
        #region // Unprotect User Selected

        /// <summary> 선택된 엑셀 Workbook을 암호를 입력받아 구조보호를 해제합니다. 기본 3번 입력할 기회가 있습니다.</summary>
        /// <param name="workbook"> 암호를 해제할 엑셀 Workbook </param>
        ///<param name="password"> 구조보호 암호 </param>
        /// <returns> 구조보호 해제에 성공하면 true를 반환하고 그렇지 않다면 false를 반환합니다. </returns>
        public static Boolean TryUnProtect(this Excel.Workbook workbook, ref String password, Control control = null)
        {
            // Up to 3 prompts. The password passed in only seeds input and is replaced by the
            // first prompt. On an exception the returned password is empty. After 3 wrong entries
            // the last one typed is returned.
            Object input = password;
            for (Int32 i = 0; i < 3; i++)
            {
                try
                {
                    input = InputBox.ShowDialogAsync(control, Resources.Msg_InputPassword, Resources.Cmd_OK, true);
                    workbook.Unprotect(input as String);
                    if (!workbook.IsWorkbookProtected()) { break; }
                }
                catch (Exception ex) 
                {
                    MsgBox.ShowAsync(control, ex.ToMessage(), Resources.Msg_FailUnprotectWorkbook, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    input = String.Empty;
                }
            }

            password = (String)input;
            return !workbook.IsWorkbookProtected();
        }

        /// <summary> 선택된 엑셀 Worksheet을 암호를 입력받아 구조보호를 해제합니다. 기본 3번 입력할 기회가 있습니다. </summary>
        /// <param name="worksheet"> 암호를 해제할 엑셀 Worksheet </param>
        /// <param name="password"> 시트 보호 암호 </param>
        /// <returns> 구조보호 해제에 성공하면 true를 반환하고 그렇지 않다면 false를 반환합니다. </returns>
        public static Boolean TryUnProtect(this Excel.Worksheet worksheet, ref String password, Control control = null)
        {
            // Same 3-prompt rule as the workbook overload. Success means none of contents, drawing
            // objects or scenarios is still protected.
            Object input = password;
            for (Int32 i = 0; i < 3; i++)
            {
                try
                {
                    input = InputBox.ShowDialogAsync(control, Resources.Msg_InputPassword, Resources.Cmd_OK, true);
                    worksheet.Unprotect(input as String);
                    if (!worksheet.IsWorksheetProtected()) { break; }
                }
                catch (Exception ex) 
                {
                    MsgBox.ShowAsync(control, ex.ToMessage(), Resources.Msg_FailUnprotectWorksheet, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    input = String.Empty;
                }
            }

            password = (String)input;
            return !worksheet.IsWorksheetProtected();
        }
        #endregion
        #region // Try Methods
        
        /// <summary> 예외가 발생하더라도 무시하고 진행합니다. 단 로그는 기록합니다. </summary>
        /// <param name="action"> 예외가 발생하더라도 무시하고 진행할 메서드 블록 </param>
        /// <returns> 성공하면 true를 반환하고 예외가 발생하여 실패하면 false를 반환합니다. </returns>
        public static Boolean Try(Action action)
        {
            if (action == null) { return false; }

            Exception ex = null;
            return Try(action, out ex);
        }

        /// <summary> 예외가 발생하더라도 무시하고 진행하며 실패한 이유를 함께 반환합니다. 단 로그는 기록합니다. </summary>
        /// <param name="action"> 예외가 발생하더라도 무시하고 진행할 메서드 블록 </param>
        /// <param name="exception"> 발생한 예외가 있다면 그 정보를 반환합니다.</param>
        /// <returns> 성공하면 true를 반환하고 예외가 발생하여 실패하면 false를 반환합니다. 엑셀이 바쁜 상태라면 최대 10번까지 재시도합니다. </returns>
        public static Boolean Try(Action action, out Exception exception)
        {
            // Runs the action up to 10 times. It retries, with a 10 ms pause, only when the
            // exception or its inner exception is a COMException that IsExcelBusy accepts. Any
            // other exception, or success, ends the loop at the break. Each failed attempt is
            // logged, so one call can write up to 10 log entries.
            Boolean result = false;
            exception = null;

            for (Int32 i = 0; i < 10; i++)
            {
                try
                {
                    action();
                    result = true;
                }
                catch (Exception ex)
                {
                    result = false;
                    exception = ex;
                    Log.Error(ex);

                    var comEx = ex as COMException ?? ex.InnerException as COMException;
                    if (comEx != null && IsExcelBusy(comEx))
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                }

                break;
            }

            // On success, clear any exception stored by an earlier busy attempt, so that a true
            // result always comes with a null exception.
            if (result) 
            {
                exception = null;
            }

            return result;
        }

        /// <summary> Excel 애플리케이션을 종료합니다. 실패하더라도 로그에 기록합니다. </summary>
        /// <param name="app">Excel 애플리케이션</param>
        /// <returns></returns>
        public static Boolean TryQuit(Com<Excel.Application> app, ref Exception exception)
        {
            Boolean openingResult = false;

            try
            {
                app.Component.Quit();
                openingResult = true;
            }
            catch (Exception ex)
            {
                if (exception == null)
                {
                    exception = ex;
                }

                openingResult = false;
            }

            return openingResult;
        }

        /// <summary> 통합문서를 MS Excel형식으로 저장합니다. </summary>
        /// <param name="workbook"> Excel 통합문서 </param>
        /// <param name="exception"> 통합문서를 MS Excel형식으로 저장할 수 없다면 실패 이유에 대한 정보 </param>
        /// <returns> 저장에 성공하면 true를 반환하고 그렇지 않으면 false를 반환합니다. </returns>
        public static Boolean TrySave(Excel.Workbook workbook, ref Exception exception)
        {
            Boolean result = false;

            try
            {
                workbook.Save();
                result = true;
            }
            catch (Exception ex)
            {
                if (exception == null)
                {
                    exception = ex;
                }

                result = false;
            }

            return result;
        }

        /// <summary> 통합문서를 지정한 파일명과 파일 형식으로 저장합니다. </summary>
        /// <param name="workbook"> Excel 통합문서 </param>
        /// <param name="fileName"> 저장하기를 원하는 파일 명 </param>
        /// <param name="xlFileFormat"> 저장하고자 원하는 Excel 파일 형식 </param>
        /// <param name="exception"> 파일저장에 실패한 이유에 대한 정보 </param>
        /// <returns> 저장에 성공하면 true를 반환하고 그렇지 않으면 false를 반환합니다. </returns>
        public static Boolean TrySaveAs(Excel.Workbook workbook, String fileName, Excel.XlFileFormat xlFileFormat, ref Exception exception)
        {
            Boolean result = false;

            try
            {
                workbook.SaveAs(
                    Filename: fileName, 
                    FileFormat: xlFileFormat, 
                    Password: Type.Missing, 
                    WriteResPassword: Type.Missing, 
                    ReadOnlyRecommended: Type.Missing, 
                    CreateBackup: Type.Missing, 
                    AccessMode: Excel.XlSaveAsAccessMode.xlNoChange, 
                    ConflictResolution: Type.Missing, 
                    AddToMru: Type.Missing, 
                    TextCodepage: Type.Missing, 
                    TextVisualLayout: Type.Missing, 
                    Local: Type.Missing
                );

                result = true;
            }
            catch (Exception ex)
            {
                // This loop never runs more than once. It keeps the first exception already in the
                // ref argument, like TrySave.
                while (exception == null)
                {
                    exception = ex as Exception;
                    break;
                }

                result = false;
            }

            return result;
        }

        public static Boolean TryDeleteFile(String fileName)
        {
            Boolean result = false;

            try
            {
                File.Delete(fileName);
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }

        public static Object SetProperty(Object target, String name, params Object[] args)
        {
            // Uses late binding with the en-US culture (1033), so a formula is read with English
            // function names and "," separators whatever Excel's UI language is.
            return target.GetType().InvokeMember(
                name, 
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, 
                null, 
                target, 
                args, 
                new CultureInfo(1033)
             );
        }

        /// <summary> Formula을 설정합니다.(오류가 발생하더라도 실패한 이유는 알리지 않습니다. 작업이 실패하였는지 판별하는 용도로 쓰입니다)</summary>
        /// <param name="range"> Formula을 입력할 셀 </param>
        /// <param name="value"> Formula </param>
        /// <param name="exception"> 실패하였다면 실패한 이유</param>
        /// <returns> 성공했다면 true를 반환합니다.</returns>
        public static Boolean SetFormula(this Excel.Range range, String value, out Exception exception)
        {
            exception = null;

            return Try(() => { SetProperty(range, "Formula", value); }, out exception);
        }

        /// <summary> 엑셀이 현재 열려진 상태인지 판별합니다. </summary>
        /// <returns> 엑셀이 존재하지 않거나 오류가 발생하면 false를 반환하고 열려진 상태면 true를 반환합니다. </returns>
        public static Boolean IsExcelOpen()
        {
            Boolean result = true;

            try
            {
                // Finds an Excel instance registered in the running object table. That may be a
                // different instance from the one hosting this add-in.
                var excelApp = new Com<Excel.Application>(Marshal.GetActiveObject("Excel.Application") as Excel.Application);

                if (excelApp.Component == null) { return false; }

                excelApp.Dispose();
            }
            catch 
            { 
                result = false; 
            }

            return result;
        }

        /// <summary> 영역의 첫번째 셀을 반환합니다. </summary>
        /// <param name="range"> Excel Range </param>
        /// <returns> 첫번째 셀, 실패하면 null을 반환합니다. </returns>
        public static Excel.Range GetFirstCell(this Excel.Range range)
        {
            Excel.Range firstCell;

            try
            {
                firstCell = range.Cells[1, 1] as Excel.Range;
            }
            catch
            {
                firstCell = null;
            }

            return firstCell;
        }
        #endregion
        #region // Private Methods
           
        /// <summary> 시트에서 수식에 지정된 문자열을 참조하고 있는 셀을 새로고침합니다. </summary>
        private static void ReloadLinks(Excel.Worksheet worksheet, UpdateCallback updateCallback, params String[] formulaList)
        {
            if (worksheet == null) { return; }

            if (formulaList != null && formulaList.Length > 0)
            {
                if (updateCallback != null)
                {
                    Excel.Range usedRange = null;
                    try
                    {
                        Try(() => { usedRange = worksheet.UsedRange; });
                        if (usedRange != null)
                        {
                            for (Int32 i = 0; i < formulaList.Length; i++)
                            {
                                UpdateRange(usedRange, updateCallback, formulaList[i]);
                            }
                        }
                    }
                    catch (Exception ex) { Log.Error(ex); }
                }
            }
        }

        /// <summary> Workbook의 모든 탭에서 수식에 지정된 문자열을 참조하고 있는 셀을 새로고침합니다. </summary>
        private static void ReloadLinks(Excel.Workbook workbook, UpdateCallback updateCallback, params String[] formulaList)
        {
            if (workbook == null) { return; }

            if (formulaList != null && formulaList.Length > 0)
            {
                if (updateCallback != null)
                {
                    try
                    {
                        // Sheets.Count is read again on every pass, and sheets are indexed from 1.
                        // Any sheet that is not a Worksheet is skipped.
                        for (Int32 sheetOrder = 1; sheetOrder <= workbook.Sheets.Count; sheetOrder++)
                        {
                            Excel.Worksheet worksheet = workbook.Sheets[sheetOrder] as Excel.Worksheet;
                            if (worksheet == null) { continue; }

                            Excel.Range usedRange = null;
                            Try(() => { usedRange = worksheet.UsedRange; });
                            if (usedRange == null) { continue; }

                            for (Int32 i = 0; i < formulaList.Length; i++)
                            {
                                UpdateRange(usedRange, updateCallback, formulaList[i]);
                            }
                        }
                    }
                    catch (Exception ex) { Log.Error(ex); }
                }
            }
        }

        /// <summary>
        /// Calls updateCallback once on the first cell of the used range. It then walks every cell
        /// in the range whose formula text contains formulaBase, matched case-insensitively, and
        /// calls the callback on each one that has a non-blank formula. Find/FindNext wrap around
        /// to the first match, so the walk stops when the first match's absolute address comes up
        /// again.
        /// </summary>
        private static void UpdateRange(Excel.Range usedRange, UpdateCallback updateCallback, String formulaBase)
        {
            if (usedRange == null) { return; }

            if (!formulaBase.IsNullOrWhiteSpace()) 
            {
                if (updateCallback != null)
                {
                    Object findAfter = Type.Missing;

                    updateCallback(GetFirstCell(usedRange));

                    Excel.Range findRange = usedRange.Find(
                        What: formulaBase,
                        After: findAfter,
                        LookIn: Excel.XlFindLookIn.xlFormulas,
                        LookAt: Excel.XlLookAt.xlPart,
                        SearchOrder: Excel.XlSearchOrder.xlByRows,
                        SearchDirection: Excel.XlSearchDirection.xlNext,
                        MatchCase: false,
                        MatchByte: findAfter,
                        SearchFormat: findAfter
                    ); 
                    if (findRange == null) { return; }

                    Excel.Range findFirstRange = null;
                    // x and y cap the loop at Cells.Count + 1 passes, even if the wrap-around
                    // address check never matches, so every matching cell of the range can be
                    // visited.
                    Int32 x = -1;
                    Int32 y = usedRange.Cells.Count;
            
                    while (x < y)
                    {
                        x++;
                        if (findFirstRange == null)
                        {
                            findFirstRange = findRange;
                        }
                        else if (findRange.Address[1, 1, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing] 
                            == findFirstRange.Address[1, 1, Excel.XlReferenceStyle.xlA1, Type.Missing, Type.Missing]) { break; }

                        var formula = findRange.Formula;
                        if (formula != null && !formula.AsString().IsNullOrWhiteSpace())
                        {
                            updateCallback(findRange);
                        }

                        // FindNext continues from the current match. Callbacks such as the Replace
                        // in RefreshFormula can change the matched text, so later matches depend
                        // on what the callback did.
                        findRange = usedRange.FindNext(findRange);

                        if (!(findRange is Excel.Range)) { break; }
                    }
                }
            }
        }

        /// <summary> 셀의 수식에서 이전 서버 이름을 현재 RTD 서버 이름으로 바꿉니다. </summary>
        /// <param name="range"> 수식을 업데이트할 Excel Range(Excel Reference) </param>
        private static void RefreshFormula(Excel.Range range)
        {
            // Rewrites the old server placeholder in the range's formulas to the current RTD
            // server ProgID: the [ProgId] BroadcastRtdServer is registered under (its type name
            // names no server). The match is partial and case-insensitive, and any failure is
            // swallowed by Try.
            if (range == null) { return; }

            Object missing = Type.Missing;

            Try(() => { range.Replace("<Marc4extwServer>", "BCPRTDSERVER", Excel.XlLookAt.xlPart, Excel.XlSearchOrder.xlByRows, false, missing, missing, missing); });
        }

        /// <summary> 선택된 셀의 수식을 강제 계산합니다. </summary>
        /// <param name="range"> 수식을 계산할 Excel Range(Excel Reference) </param>
        private static void CalculateFormula(Excel.Range range)
        {
            if (range == null) { return; }
            // Dirty has to come before Calculate so that cells Excel considers up to date are
            // recalculated too.
            Try(() => { range.Dirty(); range.Calculate(); });
        }
        #endregion
        #region // Dynamic App Event Callback

        /// <summary> 수식 계산 종속성이 있는 수식을 계산합니다. </summary>
        private static void CalculateCallback()
        {
            if (Application != null) Application.Calculate();
        }

        /// <summary> Excel의 통합 문서의 종속성 여부와 관계없이 모든 수식을 계산합니다. </summary>
        private static void CalculateFullCallback() 
        {
            if (Application != null) Application.CalculateFull();
        }

        /// <summary> Excel 문서의 종속성 여부와 관계없이 모든 수식을 강제 계산합니다. </summary>
        private static void CalculateFullRebuildCallback() 
        { 
            if (Application != null) Application.CalculateFullRebuild(); 
        }

        /// <summary> 현재 Workbook의 수식에서 서버 이름을 갱신합니다. </summary>
        private static void RefreshFormulaCallback()
        {
            // Must run as a queued macro, on Excel's main thread. It covers every worksheet of the
            // active workbook for each of the four search strings. Chart sheets are skipped.
            if (Application == null) { return; }

            Excel.Workbook workbook = GetCurrentWorkbook() as Excel.Workbook;
            if (workbook == null) { return; }

            UpdateCallback refreshFormula = new UpdateCallback(RefreshFormula);
            ReloadLinks(
                workbook, 
                refreshFormula, 
                Resources.ProgId_MarcSource, 
                Resources.ProgId_Marc4extwServer, 
                Resources.Const_qbMarc4extwServer,
                "MarcIF.IntegratedClassification"
            );
        }

        private static void CalculateFormulaCallback()
        {
            if (Application == null) { return; }

            var workbook = GetCurrentWorkbook();
            if (workbook == null) { return; }

            UpdateCallback calculateFormula = new UpdateCallback(CalculateFormula);
            ReloadLinks(
                workbook as Excel.Workbook, 
                calculateFormula, 
                Resources.ProgId_MarcSource, 
                Resources.ProgId_Marc4extwServer, 
                Resources.Const_qbMarc4extwServer, 
                "MarcIF.IntegratedClassification"
            );
        }
        #endregion
        #region // Throttle Interval While Focus is Out

        private static void StartFocusWatcher()
        {
            if (_focusWatcherTimer != null) { return; }

            _focusWatcherTimer = new System.Timers.Timer(2000);
            _focusWatcherTimer.Elapsed += FocusWatcherTimer_Elapsed;
            _focusWatcherTimer.Start();
        }

        private static void SuspendThrottleWhileUnfocused()
        {
            if (suspendThrottleIntervalCallback == null) 
            { 
                suspendThrottleIntervalCallback = new ExcelAction(SuspendThrottleIntervalCallback);
            }
            ExcelAsyncUtil.QueueAsMacro(suspendThrottleIntervalCallback);
        }

        private static void RestoreThrottleIntervalAfterFocus()
        {
            if (restoreThrottleIntervalCallback == null)
            {
                restoreThrottleIntervalCallback = new ExcelAction(RestoreThrottleIntervalCallback);
            }
            ExcelAsyncUtil.QueueAsMacro(restoreThrottleIntervalCallback);
        }
        
        private static void StopFocusWatcher()
        {
            if (_focusWatcherTimer == null) { return; }

            _focusWatcherTimer.Stop();
            _focusWatcherTimer.Dispose();
            _focusWatcherTimer = null;
        }

        private static Boolean IsExcelForeground()
        {
            Int32 controllerProcessId;

            Int32 windowThreadProcessId;

            IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();

            if (foregroundWindow == IntPtr.Zero)
            {
                return false;
            }

            // The foreground window counts as Excel only when it belongs to this process, since
            // the add-in is loaded inside Excel. The variable receives the process id through the
            // out parameter.
            NativeMethods.GetWindowThreadProcessId(foregroundWindow, out windowThreadProcessId);
            controllerProcessId = Process.GetCurrentProcess().Id;
            return windowThreadProcessId == controllerProcessId;
        }

        /// <summary>
        /// Decides whether a COM failure is a transient "busy" response that Try should retry. The
        /// HRESULTs are compared as unsigned values. The first branch covers values up to
        /// RETRYLATER (0x8001010A), which includes CALL_REJECTED (0x80010001). The second branch
        /// covers the larger 0x800A.... values.
        /// </summary>
        private static Boolean IsExcelBusy(COMException ex)
        {
            if (ex == null) { return false; }

            UInt32 hr = (UInt32)ex.ErrorCode;
            
            if (hr <= RPC_SERVERCALL_RETRYLATER)
            {
                switch (hr)
                {
                    case RPC_CALL_REJECTED:   return true;        // Call was rejected by callee. (Exception from HRESULT: 0x80010001 (RPC_E_CALL_REJECTED))
                    case RPC_SERVERCALL_RETRYLATER: return true;  // Server cannot handle this request at present. (Exception from HRESULT: 0x8001010A (RPC_E_SERVERCALL_RETRYLATER))
                    default:                   return false;
                }
            }
            else
            {
                switch (hr)
                {
                    case VBA_IGNORE:          return true;        // Server might be busy. (Exception from HRESULT: 0x800AC472 (VBA_E_IGNORE))
                    // 0x800A03EC is also treated as busy, so any call that fails with this code is
                    // retried up to 10 times before Try gives up.
                    case NAME_NOT_FOUND: return true;  // Exception from HRESULT: 0x800A03EC
                    default:                   return false;
                }
            }
        }

        /// <summary>
        /// Runs every 2 seconds on a thread-pool thread, not Excel's main thread, so it never
        /// touches the object model directly; both branches queue work through
        /// ExcelAsyncUtil.QueueAsMacro instead. The suspend request is queued on every tick while
        /// Excel is in the background, and the restore request only on the first tick after focus
        /// returns.
        /// </summary>
        private static void FocusWatcherTimer_Elapsed(Object s, ElapsedEventArgs e)
        {
            var isExcelForeground = IsExcelForeground();
            if (isExcelForeground)
            {
                if (!_wasExcelForeground)
                {
                    RestoreThrottleIntervalAfterFocus();
                }
            }
            else
            {
                SuspendThrottleWhileUnfocused();
            }
            _wasExcelForeground = isExcelForeground;
        }

        /// <summary>
        /// Saves the current interval and drops it to 1 while Excel is in the background. Because
        /// it is queued on every unfocused tick, the check against 1 keeps a later tick from
        /// overwriting the saved value with the 1 this method set itself. Example: an interval of
        /// 2000 is saved and set to 1; the next tick reads 1 and leaves the saved 2000 alone.
        /// </summary>
        private static void SuspendThrottleIntervalCallback()
        {
            Int32 originalThrottleInterval = ThrottleInterval;
            // Int32.MinValue is what ThrottleInterval returns when Application is null, so there
            // is nothing to save or change.
            if (originalThrottleInterval == Int32.MinValue) { return; }

            if (originalThrottleInterval != 1)
            {
                _throttleIntervalBeforeFocusLoss = originalThrottleInterval;
                ThrottleInterval = 1;
            }
        }

        /// <summary>
        /// Int32.MinValue marks "nothing saved". Resetting to it after the restore means a second
        /// restore does nothing until another suspend saves a value.
        /// </summary>
        private static void RestoreThrottleIntervalCallback()
        {
            if (_throttleIntervalBeforeFocusLoss != Int32.MinValue)
            {
                ThrottleInterval = _throttleIntervalBeforeFocusLoss;
            }

            _throttleIntervalBeforeFocusLoss = Int32.MinValue;
        }
        #endregion
        #endregion
    }
}
