// Stand-in for the analytics plug-in that MediaAnalyticsHelper loads at run time from a URI; the
// real one is another product and is not available here. It sends nothing anywhere: it keeps what
// it is given (trackers with their events and calls, data, ad data, the configuration path, the load
// time) where a test or an example can read it, and raises the events the library waits for.
// The library never references this assembly; it finds these types by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using com.Lorvetec.Analytics.Trackers;
using Microsoft.Web.Media.SmoothStreaming;

namespace com.Lorvetec.Analytics
{
    public enum TrackerEvent
    {
        ItemOpen,
        ItemTransitionOpen,
        Error
    }

    public enum EventType
    {
        Unknown,
        Connect,
        Buffer,
        BufferAfterSeek,
        Play,
        ClipPlay,
        Pause,
        Seek,
        Error,
        End,
        TransitionConnect,
        TransitionBuffer
    }

    public class Bitrate
    {
        public long Current { get; set; }

        public long Previous { get; set; }
    }

    public class BitrateCollection
    {
        private readonly Dictionary<MediaStreamType, Bitrate> bitrates = new Dictionary<MediaStreamType, Bitrate>();

        public Bitrate this[MediaStreamType streamType]
        {
            get { return bitrates[streamType]; }
            set { bitrates[streamType] = value; }
        }
    }

    public class MediaStateEvent
    {
        public EventType Type { get; set; }
        public string SwitchReason { get; set; }
        public BitrateCollection Bitrate { get; } = new BitrateCollection();
        public Exception Error { get; set; }
        public string Message { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan StartPosition { get; set; }
        public TimeSpan EndPosition { get; set; }
        public TimeSpan HibernateTime { get; set; }
        public MediaElement MediaElement { get; set; }
        public SmoothStreamingMediaElement SmoothStreamingMediaElement { get; set; }
        public bool Completed { get; set; }
    }

    public class DataRequestEventArgs : EventArgs
    {
        public DataRequestEventArgs(string metricName)
        {
            MetricName = metricName;
        }

        public string MetricName { get; private set; }
    }

    public class AnalyticsPlugin
    {
        public List<object> Trackers { get; } = new List<object>();

        /// <summary>
        /// Every tracker made, including those removed since.
        /// </summary>
        public List<Tracker> TrackerHistory { get; } = new List<Tracker>();

        public Dictionary<string, object> Data { get; } = new Dictionary<string, object>();

        public List<Dictionary<string, string>> AdData { get; } = new List<Dictionary<string, string>>();

        /// <summary>
        /// The player's calls that are not about one tracker, in order, as "Name detail".
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public XDocument Configuration { get; private set; }

        public Uri ConfigPath { get; private set; }

        public TimeSpan LoadTime { get; private set; }

        public event EventHandler ConfigurationLoaded;

        public event EventHandler StreamEnded;

        public event EventHandler SLineSent;

        public event EventHandler<DataRequestEventArgs> DataRequest;

        public void CreateTracker(object subject, bool ignoreStop)
        {
            SmoothStreamingMediaElement ssme = subject as SmoothStreamingMediaElement;
            Tracker tracker = (ssme != null)
                ? (Tracker)new SmoothStreamingMediaElementTracker(this, ssme, ignoreStop)
                : new MediaElementTracker(this, (MediaElement)subject, ignoreStop);
            Trackers.Add(tracker);
            TrackerHistory.Add(tracker);
        }

        public void RemoveTracker(object subject)
        {
            Trackers.RemoveAll(t => ((Tracker)t).Subject == subject);
        }

        public void SwitchTracker(object oldSubject, object newSubject, bool ignoreStop)
        {
            RemoveTracker(oldSubject);
            CreateTracker(newSubject, ignoreStop);
        }

        /// <summary>
        /// Keeps the parsed configuration, raises ConfigurationLoaded, then asks the player for the
        /// value of each request element. The S-line goes out once per configuration: its answer
        /// comes later, on the dispatcher thread as a Silverlight web answer would, and raises
        /// SLineSent.
        /// </summary>
        public void LoadConfiguration(string configXml)
        {
            Configuration = XDocument.Parse(configXml);
            Raise(ConfigurationLoaded);
            foreach (XElement request in Configuration.Root.Elements("request"))
            {
                EventHandler<DataRequestEventArgs> dataRequest = DataRequest;
                if (dataRequest != null)
                {
                    dataRequest(this, new DataRequestEventArgs(request.Value));
                }
            }
            DispatcherTimer sLineAnswer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            sLineAnswer.Tick += (sender, e) =>
            {
                sLineAnswer.Stop();
                Record("SLine", null);
                Raise(SLineSent);
            };
            sLineAnswer.Start();
        }

        public void GetConfigPath(Uri configUrl)
        {
            ConfigPath = configUrl;
        }

        public void SetLoadTime(TimeSpan loadTime)
        {
            LoadTime = loadTime;
        }

        public void SetData(string metricName, object data)
        {
            Data[metricName] = data;
        }

        public void SetAdData(Dictionary<string, string> nvPairs)
        {
            AdData.Add(nvPairs);
        }

        public string GetViewerId()
        {
            object viewerId;
            return Data.TryGetValue("viewerId", out viewerId) ? viewerId as string : null;
        }

        public void HandleAdLoaded(Dictionary<string, string> adObject) { Record("HandleAdLoaded", adObject); }
        public void HandleAdStarted(Dictionary<string, string> adObject) { Record("HandleAdStarted", adObject); }
        public void HandleAdComplete() { Record("HandleAdComplete", null); }
        public void HandleAdStopped() { Record("HandleAdStopped", null); }
        public void HandleAdError(Dictionary<string, string> endReason) { Record("HandleAdError", endReason); }
        public void HandleAdFirstQuartile() { Record("HandleAdFirstQuartile", null); }
        public void HandleAdMidPoint() { Record("HandleAdMidPoint", null); }
        public void HandleAdThirdQuartile() { Record("HandleAdThirdQuartile", null); }
        public void Seek(TimeSpan seekTo) { Record("Seek", seekTo); }
        public void HandleError(string errorMesg) { Record("HandleError", errorMesg); }
        public void StreamPlayoutStopped(string endReason) { Record("StreamPlayoutStopped", endReason); }
        public void Closing() { Record("Closing", null); }

        internal void EndOfContent()
        {
            Raise(StreamEnded);
        }

        private void Record(string name, object detail)
        {
            Dictionary<string, string> pairs = detail as Dictionary<string, string>;
            if (pairs != null)
            {
                detail = string.Join(",", pairs.Select(p => p.Key + "=" + p.Value));
            }
            lock (Calls)
            {
                Calls.Add((detail == null) ? name : name + " " + detail);
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}

namespace com.Lorvetec.Analytics.Trackers
{
    /// <summary>
    /// Keeps the events and calls meant for one element.
    /// </summary>
    public abstract class Tracker
    {
        private readonly AnalyticsPlugin plugin;

        protected Tracker(AnalyticsPlugin plugin, object subject, bool ignoreStop)
        {
            this.plugin = plugin;
            Subject = subject;
            IgnoreStop = ignoreStop;
        }

        public object Subject { get; private set; }

        public bool IgnoreStop { get; private set; }

        public List<MediaStateEvent> Events { get; } = new List<MediaStateEvent>();

        /// <summary>
        /// Every call this tracker received, in order, as "Name detail".
        /// </summary>
        public List<string> Calls { get; } = new List<string>();

        public void ResetStats() { Record("ResetStats", null); }
        public void LogFullScreenState() { Record("LogFullScreenState", null); }
        public void CombineIISAdvLogData(string log) { Record("CombineIISAdvLogData", log); }
        public void CombineProtocol(string protocol) { Record("CombineProtocol", protocol); }
        public void CombineTransport(string transport) { Record("CombineTransport", transport); }
        public void CombineBytesTotal(long bytes) { Record("CombineBytesTotal", bytes); }
        public void CombineBytesLoaded(long bytes) { Record("CombineBytesLoaded", bytes); }
        public void CombineDownloadProgress(double progress) { Record("CombineDownloadProgress", progress); }

        public void FireEvent(TrackerEvent trackerEvent, string message, Exception error)
        {
            Record("FireEvent", (message == null) ? trackerEvent.ToString() : trackerEvent + " " + message);
        }

        public void AddEvent(MediaStateEvent mse, DateTime time, TimeSpan position)
        {
            Events.Add(mse);
            Record("AddEvent", mse.Type);
        }

        /// <summary>
        /// A completed end of content (not a stop) makes the plug-in raise StreamEnded.
        /// </summary>
        public void EndContent(string reason, bool completed, DateTime time, TimeSpan position)
        {
            Record("EndContent", reason);
            if (completed)
            {
                plugin.EndOfContent();
            }
        }

        protected void Record(string name, object detail)
        {
            lock (Calls)
            {
                Calls.Add((detail == null) ? name : name + " " + detail);
            }
        }
    }

    /// <summary>
    /// A tracker of an element whose states are of type TState.
    /// </summary>
    public abstract class ElementTracker<TState> : Tracker
    {
        protected ElementTracker(AnalyticsPlugin plugin, object element, bool ignoreStop)
            : base(plugin, element, ignoreStop)
        {
        }

        public void SetLastState(TState state)
        {
            Record("SetLastState", state);
        }
    }

    public class MediaElementTracker : ElementTracker<MediaElementState>
    {
        public MediaElementTracker(AnalyticsPlugin plugin, MediaElement element, bool ignoreStop)
            : base(plugin, element, ignoreStop)
        {
        }
    }

    public class SmoothStreamingMediaElementTracker : ElementTracker<SmoothStreamingMediaElementState>
    {
        public SmoothStreamingMediaElementTracker(AnalyticsPlugin plugin, SmoothStreamingMediaElement element, bool ignoreStop)
            : base(plugin, element, ignoreStop)
        {
        }
    }
}
