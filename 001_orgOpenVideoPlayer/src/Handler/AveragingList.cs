using System.Collections.Generic;

namespace org.OpenVideoPlayer.Handler
{
    /// <summary>
    /// The values polled for one metric (such as averageFPS), handed to the plug-in to average.
    /// </summary>
    public class AveragingList : List<double>
    {
    }
}
