using System;
using System.Windows.Controls;
using Microsoft.Web.Media.SmoothStreaming;

namespace com.Lorvetec.Analytics.Static
{
    /// <summary>
    /// One state of the media (connect, buffer, play, pause, seek, error...) as the handler records
    /// it before the plug-in takes over. It starts when it is made and ends when the next one comes.
    /// </summary>
    public class MediaStateEvent
    {
        public MediaStateEvent()
        {
            StartTime = DateTime.Now;
            Bitrate = new BitrateCollection();
        }

        public MediaElement MediaElement { get; set; }

        public SmoothStreamingMediaElement SmoothStreamingMediaElement { get; set; }

        public EventType Type { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimeSpan StartPosition { get; set; }

        public TimeSpan EndPosition { get; set; }

        public string Message { get; set; }

        public BitrateCollection Bitrate { get; private set; }

        public TimeSpan HibernateTime { get; set; }

        public Exception Error { get; set; }

        public string SwitchReason { get; set; }

        public bool Completed { get; set; }

        /// <summary>
        /// Ends this event because an event of the next type follows. Returns false if it had
        /// already ended; the end time is kept where one was set.
        /// </summary>
        public bool Complete(EventType nextType)
        {
            if (Completed)
            {
                return false;
            }
            if (EndTime == default(DateTime))
            {
                EndTime = DateTime.Now;
            }
            Completed = true;
            return true;
        }
    }
}
