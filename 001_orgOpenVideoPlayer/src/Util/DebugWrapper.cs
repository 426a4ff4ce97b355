using System;
using System.Web;

namespace org.OpenVideoPlayer.Util
{
    /// <summary>
    /// Debug lines, written to the console only while the configuration URL asks for them with
    /// csmadebug=true (or 1). The setting is shared by every instance.
    /// </summary>
    public class DebugWrapper
    {
        private static bool enabled = false;

        public void CheckCsmadebug(Uri configUri)
        {
            string value = HttpUtility.ParseQueryString(configUri.Query)["csmadebug"];
            enabled = "1".Equals(value) || "true".Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        public void WriteLine(string message)
        {
            if (enabled)
            {
                Console.WriteLine(message);
            }
        }

        public void WriteLine(string format, object arg)
        {
            if (enabled)
            {
                Console.WriteLine(format, arg);
            }
        }
    }
}
