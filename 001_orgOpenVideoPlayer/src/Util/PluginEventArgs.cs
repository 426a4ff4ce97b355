using System;
using System.Reflection;

namespace org.OpenVideoPlayer.Util
{
    public class PluginEventArgs : EventArgs
    {
        public PluginEventArgs(object plugin, Assembly assembly)
        {
            Plugin = plugin;
            Assembly = assembly;
        }

        /// <summary>
        /// The plug-in object made from the loaded assembly.
        /// </summary>
        public object Plugin { get; private set; }

        public Assembly Assembly { get; private set; }
    }
}
