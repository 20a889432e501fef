using System.IO;

namespace CM3D2.PngPlacement.Plugin.Properties
{
    /// <summary>Resources embedded in the plug-in's assembly.</summary>
    internal static class Resources
    {
        /// <summary>
        /// The asset bundle that holds the plug-in's shaders. The file in this folder is a blank
        /// placeholder; the engine stand-in gives shaders by the names asked.
        /// </summary>
        internal static byte[] produce
        {
            get
            {
                using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream("CM3D2.PngPlacement.Plugin.Properties.produce"))
                {
                    byte[] b = new byte[s.Length];
                    s.Read(b, 0, b.Length);
                    return b;
                }
            }
        }
    }
}
