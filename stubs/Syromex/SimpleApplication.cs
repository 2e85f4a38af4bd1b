// Stand-in for the application shell of the maker's forms library, which can't be had here: it
// tells where the running program is.
using System;
using System.Reflection;

namespace Syromex.Forms
{
    public static class SimpleApplication
    {
        /// <summary>
        /// The path of the running program's main assembly.
        /// </summary>
        public static string ExecutablePath
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.Location : Environment.ProcessPath;
            }
        }
    }
}
