// Stand-in for the Silverlight browser runtime and the IIS Smooth Streaming client, which do not run
// here and which no registry serves. It holds only the members that the analytics library calls,
// plus what a test or an example needs to play the media's part: set the state, position, duration
// and frame rates, and raise the element's events. It plays no media.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;

namespace System.Windows
{
    public class Application
    {
        private static readonly Application current = new Application();

        public static Application Current { get { return current; } }

        public SilverlightHost Host { get; } = new SilverlightHost();
    }

    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
    }

    public class Content
    {
        public bool IsFullScreen { get; set; }
    }

    public struct Duration
    {
        private readonly TimeSpan? timeSpan;

        public Duration(TimeSpan timeSpan)
        {
            this.timeSpan = timeSpan;
        }

        /// <summary>
        /// A duration not known yet: it has no TimeSpan.
        /// </summary>
        public static Duration Automatic { get { return new Duration(); } }

        public bool HasTimeSpan { get { return timeSpan.HasValue; } }

        public TimeSpan TimeSpan
        {
            get
            {
                if (!timeSpan.HasValue)
                {
                    throw new InvalidOperationException("Duration has no TimeSpan.");
                }
                return timeSpan.Value;
            }
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }
}

namespace System.Windows.Media
{
    public enum MediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped
    }

    public enum MediaStreamType
    {
        Audio,
        Video,
        Script
    }

    public class LogReadyRoutedEventArgs : RoutedEventArgs
    {
        public string Log { get; set; }
    }

    public delegate void LogReadyRoutedEventHandler(object sender, LogReadyRoutedEventArgs e);
}

namespace System.Windows.Threading
{
    /// <summary>
    /// Ticks for real on one dispatcher thread shared by every timer, as Silverlight's timers all
    /// tick on the UI thread: one tick at a time, every Interval, until stopped.
    /// </summary>
    public class DispatcherTimer
    {
        private static readonly List<DispatcherTimer> running = new List<DispatcherTimer>();
        private static Thread dispatcher;
        private DateTime due;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get
            {
                lock (running)
                {
                    return running.Contains(this);
                }
            }
        }

        public event EventHandler Tick;

        public void Start()
        {
            lock (running)
            {
                due = DateTime.UtcNow + Interval;
                if (!running.Contains(this))
                {
                    running.Add(this);
                }
                if (dispatcher == null)
                {
                    dispatcher = new Thread(Dispatch) { IsBackground = true, Name = "Dispatcher" };
                    dispatcher.Start();
                }
                Monitor.PulseAll(running);
            }
        }

        public void Stop()
        {
            lock (running)
            {
                running.Remove(this);
            }
        }

        private static void Dispatch()
        {
            while (true)
            {
                DispatcherTimer next;
                lock (running)
                {
                    next = running.OrderBy(t => t.due).FirstOrDefault();
                    TimeSpan wait = (next == null) ? Timeout.InfiniteTimeSpan : next.due - DateTime.UtcNow;
                    if (next == null || wait > TimeSpan.Zero)
                    {
                        Monitor.Wait(running, wait);
                        continue;
                    }
                    next.due = DateTime.UtcNow + next.Interval;
                }
                EventHandler tick = next.Tick;
                if (tick != null && next.IsEnabled)
                {
                    tick(next, EventArgs.Empty);
                }
            }
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// What the media element and the Smooth Streaming element share. Setting CurrentState or
    /// DownloadProgress raises its change event; the Raise methods raise the others.
    /// </summary>
    public abstract class MediaElementBase<TState>
    {
        private TState currentState;
        private double downloadProgress;

        public TState CurrentState
        {
            get { return currentState; }
            set
            {
                if (EqualityComparer<TState>.Default.Equals(currentState, value))
                {
                    return;
                }
                currentState = value;
                Raise(CurrentStateChanged);
            }
        }

        public double DownloadProgress
        {
            get { return downloadProgress; }
            set
            {
                downloadProgress = value;
                Raise(DownloadProgressChanged);
            }
        }

        public double RenderedFramesPerSecond { get; set; }

        public double DroppedFramesPerSecond { get; set; }

        public TimeSpan Position { get; set; }

        public Duration NaturalDuration { get; set; }

        public event RoutedEventHandler CurrentStateChanged;
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler BufferingProgressChanged;
        public event RoutedEventHandler DownloadProgressChanged;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public void RaiseMediaOpened()
        {
            Raise(MediaOpened);
        }

        public void RaiseBufferingProgressChanged()
        {
            Raise(BufferingProgressChanged);
        }

        public void RaiseMediaEnded()
        {
            Raise(MediaEnded);
        }

        public void RaiseMediaFailed(Exception error)
        {
            EventHandler<ExceptionRoutedEventArgs> failed = MediaFailed;
            if (failed != null)
            {
                failed(this, new ExceptionRoutedEventArgs(error));
            }
        }

        private void Raise(RoutedEventHandler handler)
        {
            if (handler != null)
            {
                handler(this, new RoutedEventArgs());
            }
        }
    }

    public class MediaElement : MediaElementBase<MediaElementState>
    {
        public event LogReadyRoutedEventHandler LogReady;

        public void RaiseLogReady(string log)
        {
            LogReadyRoutedEventHandler ready = LogReady;
            if (ready != null)
            {
                ready(this, new LogReadyRoutedEventArgs { Log = log });
            }
        }
    }
}

namespace Microsoft.Web.Media.SmoothStreaming
{
    using System.Windows;
    using System.Windows.Controls;

    public enum SmoothStreamingMediaElementState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        ClipPlaying
    }

    public class SmoothStreamingMediaElement : MediaElementBase<SmoothStreamingMediaElementState>
    {
        public bool IsLive { get; set; }

        public ManifestInfo ManifestInfo { get; set; }

        public int? CurrentSegmentIndex { get; set; }

        public TrackInfo VideoPlaybackTrack { get; set; }

        public event EventHandler<TrackChangedEventArgs> PlaybackTrackChanged;

        public event EventHandler<SSMELogReadyRoutedEventArgs> LogReady;

        public void RaisePlaybackTrackChanged(TrackInfo newTrack)
        {
            EventHandler<TrackChangedEventArgs> changed = PlaybackTrackChanged;
            if (changed != null)
            {
                changed(this, new TrackChangedEventArgs { NewTrack = newTrack });
            }
        }

        public void RaiseLogReady(string log)
        {
            EventHandler<SSMELogReadyRoutedEventArgs> ready = LogReady;
            if (ready != null)
            {
                ready(this, new SSMELogReadyRoutedEventArgs { Log = log });
            }
        }
    }

    public class ManifestInfo
    {
        public IList<SegmentInfo> Segments { get; } = new List<SegmentInfo>();
    }

    public class SegmentInfo
    {
        public IList<StreamInfo> AvailableStreams { get; } = new List<StreamInfo>();
    }

    public class StreamInfo
    {
        public MediaStreamType Type { get; set; }

        public IList<TrackInfo> AvailableTracks { get; } = new List<TrackInfo>();
    }

    public class TrackInfo
    {
        public ulong Bitrate { get; set; }
    }

    public class TrackChangedEventArgs : RoutedEventArgs
    {
        public TrackInfo NewTrack { get; set; }
    }

    public class SSMELogReadyRoutedEventArgs : RoutedEventArgs
    {
        public string Log { get; set; }
    }
}
