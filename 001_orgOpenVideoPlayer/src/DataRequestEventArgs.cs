using System;

namespace org.OpenVideoPlayer
{
    /// <summary>
    /// The plug-in asks the player for a value, which the player answers with SetData.
    /// </summary>
    public class DataRequestEventArgs : EventArgs
    {
        public DataRequestEventArgs(string metricName)
        {
            MetricName = metricName;
        }

        public string MetricName { get; private set; }
    }
}
