using System.IO;
using System.Reflection;

namespace ValdeRix.Properties
{
    /// <summary>
    /// The program's resources embedded in the assembly.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The tray icon.
        /// </summary>
        internal static Stream SilentId
        {
            get { return Assembly.GetExecutingAssembly().GetManifestResourceStream("ValdeRix.Resources.SilentId.ico"); }
        }
    }
}
