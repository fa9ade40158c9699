using System.Runtime.InteropServices;
using ExcelDna.ComInterop;

namespace Broadcast.AddIn
{
    /// <summary>
    /// Registers the add-in's COM classes (the RTD servers' ProgIds) for the current user, so
    /// RTD calls made straight through xlfRtd find them; a failing HRESULT is thrown.
    /// </summary>
    public static class DllRegister
    {
        public static void RegisterServer()
        {
            Marshal.ThrowExceptionForHR(ComServer.DllRegisterServer());
        }

        public static void UnregisterServer()
        {
            Marshal.ThrowExceptionForHR(ComServer.DllUnregisterServer());
        }
    }
}
