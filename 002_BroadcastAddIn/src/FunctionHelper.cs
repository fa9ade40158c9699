using System;
using System.IO;

namespace Broadcast.AddIn
{
    public static class FunctionHelper
    {
        /// <summary>
        /// Folder named by a setting. The environment variable of the key's name, with dots as
        /// underscores ("Common.ResourceFolder" reads Common_ResourceFolder), overrides the
        /// default, which is the folder of the add-in assembly.
        /// </summary>
        public static string GetPath(string key)
        {
            string path = Environment.GetEnvironmentVariable(key.Replace('.', '_'));

            if (string.IsNullOrWhiteSpace(path))
            {
                path = Path.GetDirectoryName(typeof(FunctionHelper).Assembly.Location);
            }

            return Environment.ExpandEnvironmentVariables(path);
        }
    }
}
