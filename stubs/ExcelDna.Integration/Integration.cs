// Stand-in for Excel-DNA's ExcelDna.Integration API (attributes, error values, add-in interfaces, async helpers,
// COM add-in and ribbon base classes, COM server registration): only the members the add-in calls. The host's
// work behind them is done by ExcelDna.Host.AddInHost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using ExcelDna.Host;
using ExcelDna.Integration.Extensibility;

namespace ExcelDna.Integration
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public string Name;
        public string Description;
        public string Category;
        public string HelpTopic;
        public bool IsHidden;
        public bool IsMacroType;
        public bool ExplicitRegistration;
        public bool SuppressOverwriteError;
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ExcelArgumentAttribute : Attribute
    {
        public string Name;
        public string Description;
        public bool AllowReference;
    }

    public interface IExcelAddIn
    {
        void AutoOpen();
        void AutoClose();
    }

    public enum ExcelError : short
    {
        ExcelErrorNull = 0,
        ExcelErrorValue = 15,
        ExcelErrorRef = 23,
        ExcelErrorName = 29,
        ExcelErrorNA = 42,
        ExcelErrorGettingData = 43
    }

    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new ExcelMissing();
        private ExcelMissing() { }
    }

    public sealed class ExcelEmpty
    {
        public static readonly ExcelEmpty Value = new ExcelEmpty();
        private ExcelEmpty() { }
    }

    public static class ExcelErrorUtil
    {
        // The COM form of an error value, as an RTD server hands it to Excel (HRESULT 0x800A07xx).
        public static object ToComError(this ExcelError error)
        {
            return new ErrorWrapper(unchecked((int)0x800A07D0) + (int)error);
        }
    }

    public delegate void ExcelAction();
    public delegate IExcelObservable ExcelObservableSource();
    public delegate object UnhandledExceptionHandler(object exceptionObject);

    public interface IExcelObserver
    {
        void OnNext(object value);
    }

    public interface IExcelObservable
    {
        IDisposable Subscribe(IExcelObserver observer);
    }

    public static class ExcelDnaUtil
    {
        /// <summary>Version of the Excel being stood in for.</summary>
        public static double ExcelVersion { get; } = 16.0;
    }

    public static class ExcelIntegration
    {
        public static void RegisterUnhandledExceptionHandler(UnhandledExceptionHandler h)
        {
            AddInHost.UnhandledExceptionHandler = h;
        }

        public static void RegisterMethods(List<MethodInfo> methods, List<object> methodAttributes, List<List<object>> argumentAttributes)
        {
            var registrations = new List<ExcelFunctionRegistration>();
            for (int i = 0; i < methods.Count; i++)
            {
                var registration = new ExcelFunctionRegistration(methods[i]);
                if (methodAttributes != null && i < methodAttributes.Count && methodAttributes[i] is ExcelFunctionAttribute attribute)
                {
                    if (attribute.Name == null) attribute.Name = methods[i].Name;
                    registration.FunctionAttribute = attribute;
                }
                registrations.Add(registration);
            }
            ExcelRegistration.RegisterFunctions(registrations);
        }
    }

    public static class ExcelAsyncUtil
    {
        /// <summary>Runs the action later on the host's thread, when the host drains its macro queue.</summary>
        public static void QueueAsMacro(ExcelAction action)
        {
            AddInHost.QueueMacro(action);
        }

        /// <summary>One observable per function name and parameters; the calling cell shows its last value.</summary>
        public static object Observe(string callerFunctionName, object callerParameters, ExcelObservableSource observableSource)
        {
            return AddInHost.Observe(callerFunctionName, callerParameters, observableSource);
        }
    }

    /// <summary>The IDTExtensibility2 events that Excel raises on a COM add-in.</summary>
    public class ExcelComAddIn
    {
        public virtual void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom) { }
        public virtual void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom) { }
        public virtual void OnStartupComplete(ref Array custom) { }
        public virtual void OnBeginShutdown(ref Array custom) { }
    }
}

namespace ExcelDna.Integration.Extensibility
{
    public enum ext_ConnectMode
    {
        ext_cm_Startup = 1
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0
    }
}

namespace ExcelDna.Integration.CustomUI
{
    public interface IRibbonControl
    {
        string Id { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string controlId);
    }

    public class ExcelRibbon : ExcelComAddIn
    {
        /// <summary>The ribbon XML: the customUI inside the &lt;CustomUI&gt; element of the .dna file beside the add-in.</summary>
        public virtual string GetCustomUI(string RibbonID)
        {
            string dna = Path.ChangeExtension(GetType().Assembly.Location, ".dna");
            if (!File.Exists(dna)) return null;
            foreach (XElement element in XDocument.Load(dna).Descendants())
            {
                if (element.Name.LocalName == "CustomUI")
                {
                    foreach (XElement customUI in element.Elements()) return customUI.ToString();
                    return element.Value.Trim();
                }
            }
            return null;
        }
    }
}

namespace ExcelDna.ComInterop
{
    public static class ComServer
    {
        /// <summary>There is no COM registry here; registering and unregistering succeed (S_OK).</summary>
        public static int DllRegisterServer()
        {
            return 0;
        }

        public static int DllUnregisterServer()
        {
            return 0;
        }
    }
}
