using System;

namespace org.OpenVideoPlayer.Util
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// The version of this library, sent to the plug-in with the configuration path.
        /// </summary>
        public static Version GetAssemblyVersion()
        {
            return typeof(ReflectionHelper).Assembly.GetName().Version;
        }

        /// <summary>
        /// The value of the named public property of target.
        /// </summary>
        public static object GetValue(object target, string propertyName)
        {
            return target.GetType().GetProperty(propertyName).GetValue(target, null);
        }
    }
}
