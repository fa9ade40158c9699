using System;
using System.Linq;
using System.Reflection;

namespace Broadcast.IntelliSense
{
    internal static class ExcelUtils
    {
        /// <summary>
        /// Finds a loaded assembly that carries the manifest resource another assembly asked for and
        /// could not find in itself.
        /// </summary>
        public static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(
                assembly => assembly != args.RequestingAssembly && !assembly.IsDynamic && assembly.GetManifestResourceNames().Contains(args.Name));
        }

        /// <summary>
        /// Drops every handler of the event.
        /// </summary>
        public static void DisposeEvent<T>(ref EventHandler<T> handler)
        {
            handler = null;
        }
    }
}
