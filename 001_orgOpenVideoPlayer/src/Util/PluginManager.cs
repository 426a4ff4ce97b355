using System;
using System.Linq;
using System.Net;
using System.Reflection;

namespace org.OpenVideoPlayer.Util
{
    /// <summary>
    /// Loads an analytics plug-in at run time. The assembly is read from the bytes at its URI, and
    /// the plug-in is the first public class in it whose name ends in "Plugin", made with its
    /// parameterless constructor.
    /// </summary>
    public static class PluginManager
    {
        public delegate void PluginEventHandler(object sender, PluginEventArgs args);

        /// <summary>
        /// Raised once a load has finished: with null args when the plug-in could not be read or
        /// made.
        /// </summary>
        public static event PluginEventHandler PluginLoaded;

        public static void LoadPlugin(Uri pluginUri)
        {
            WebClient wc = new WebClient();
            wc.DownloadDataCompleted += new DownloadDataCompletedEventHandler(wc_DownloadDataCompleted);
            wc.DownloadDataAsync(pluginUri);
        }

        private static void wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            PluginEventArgs args = null;
            try
            {
                if (e.Error == null)
                {
                    Assembly assembly = Assembly.Load(e.Result);
                    Type pluginType = assembly.GetExportedTypes().First(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("Plugin"));
                    args = new PluginEventArgs(Activator.CreateInstance(pluginType), assembly);
                }
            }
            catch (Exception)
            {
                args = null;
            }

            if (PluginLoaded != null)
            {
                PluginLoaded(null, args);
            }
        }
    }
}
