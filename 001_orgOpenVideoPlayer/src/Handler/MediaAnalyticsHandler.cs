/*
 * Collects playback analytics from either a plain MediaElement or a SmoothStreamingMediaElement
 * and queues them as named calls for a separately loaded analytics plug-in. CreateTracker and
 * SwitchTracker store the element, queue a matching call and arm a 10 ms startup timer; its tick
 * hooks the element's events, choosing transition handlers after a switch so that counts are
 * measured from a snapshot. The handlers build MediaStateEvent records for state changes, opening,
 * failure, end, logs and bitrate switches, keep them in the local events list and mirror them
 * through AddFunction, which appends the time and position to each call. A 100 ms polling timer
 * started when media opens detects playback starts and seeks and averages frame rates. The host
 * later passes the plug-in object to callFunctions, which replays the calls not yet sent by
 * reflection and converts events into the plug-in's own types, and to updateAverages, which pushes
 * the frame-rate averages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using com.Lorvetec.Analytics.Static;
using Microsoft.Web.Media.SmoothStreaming;
using org.OpenVideoPlayer.Util;

namespace org.OpenVideoPlayer.Handler
{
    /// <summary>
    /// Holds one tracking session. The element references and the plug-in Type fields are static,
    /// so all instances share them and a value set through one instance changes it for every other.
    /// The event history, call queue, averages and timers belong to each instance.
    /// </summary>
    public class MediaAnalyticsHandler
    {

        static MediaAnalyticsHandler() {}
        
        // ReSharper disable InconsistentNaming
        private static MediaElement _me;
        /// <summary>
        /// Readers check _me first and use _ssme only when _me is null, so if both were set the
        /// plain element would be the one tracked, polled and unhooked.
        /// </summary>
        private static SmoothStreamingMediaElement _ssme;
        // ReSharper restore InconsistentNaming

        private static Type _trackerEventType;

        /// <summary>
        /// Plug-in enum used when FireEvent is replayed: its field named by the first recorded
        /// argument, such as Error or ItemOpen, becomes the event value, and the type also selects
        /// the tracker's FireEvent overload.
        /// </summary>
        public Type TrackerEventType
        {
            get { return _trackerEventType; }
            set { _trackerEventType = value; }
        }

        private static Type _mediaStateEventType;

        /// <summary>
        /// Plug-in event class that CreateMediaStateEvent instantiates and fills by property name;
        /// the replay also uses it as the first parameter type when it looks up a tracker's
        /// AddEvent.
        /// </summary>
        public Type MediaStateEventType
        {
            get { return _mediaStateEventType; }
            set { _mediaStateEventType = value; }
        }

        private static Type _bitrateType;

        /// <summary>
        /// Plug-in bitrate class with settable Current and Previous properties; CreateBitrate
        /// builds one per stream, and the indexer setter on the plug-in event's Bitrate collection
        /// is looked up with this as its value type.
        /// </summary>
        public Type BitrateType
        {
            get { return _bitrateType; }
            set { _bitrateType = value;  }
        }

        private static Type _eventTypeType;
        
        /// <summary>
        /// Plug-in counterpart of EventType; CreateEventType reads from it the field whose name
        /// matches each local event type.
        /// </summary>
        public Type EventTypeType
        {
            get { return _eventTypeType; }
            set { _eventTypeType = value; }
        }

        private static Type _dataRequestEventArgsType;
        
        public Type DataRequestEventArgsType
        {
            get { return _dataRequestEventArgsType; }
            set { _dataRequestEventArgsType = value; }
        }

        /// <summary>
        /// An instance field named Debug is found before the System.Diagnostics type during name
        /// lookup, so the Debug.WriteLine calls in this class go through this wrapper.
        /// </summary>
        private DebugWrapper Debug = new DebugWrapper();  

        /// <summary>
        /// Session history in arrival order. The newest entry drives duplicate suppression and
        /// bitrate carry-over, and the history is cleared when the element enters Opening or when a
        /// reopen finds more than two events.
        /// </summary>
        private List<MediaStateEvent> events = new List<MediaStateEvent>();
        
        /// <summary>
        /// Position and wall-clock time saved at the end of each Tick; the next Tick compares
        /// against them to spot jumps, and Seek reports lastPosition as its start.
        /// </summary>
        private TimeSpan lastPosition;
        private DateTime lastTick;

        /// <summary>
        /// Last MediaElement state seen by the state handlers. It starts at Stopped, so a first
        /// notification of Stopped is dropped as a repeat.
        /// </summary>
        private MediaElementState lastState = MediaElementState.Stopped;
        
        private SmoothStreamingMediaElementState lastSSMEState = SmoothStreamingMediaElementState.Stopped;

        /// <summary>
        /// End time of the previous polling tick; the media-opened handlers reset it so that idle
        /// time before playback isn't counted as hibernation.
        /// </summary>
        private DateTime prevPollingTime;

        /// <summary>
        /// Frame-rate running averages keyed averageFPS and droppedFPS, filled by PollValues and
        /// read by updateAverages; they are cleared with the history whenever a new stream starts.
        /// </summary>
        public Dictionary<string, AveragingList> averages = new Dictionary<string, AveragingList>();

        /// <summary>
        /// One-shot timer that defers hooking a newly assigned element to a tick 10 ms later; each
        /// startup handler stops it and removes itself before hooking.
        /// </summary>
        private DispatcherTimer startupTimer = new DispatcherTimer();         
        /// <summary>
        /// Drives Tick every pollingPeriod milliseconds from media open until an end, stop, close
        /// or failure handler stops it.
        /// </summary>
        public DispatcherTimer pollingTimer = new DispatcherTimer();
        private double pollingPeriod;
        
        /// <summary>
        /// Evaluated on every access, so it moves as soon as AddEvent appends; null while the
        /// history is empty.
        /// </summary>
        private MediaStateEvent lastEvent
        {
            get { return events.LastOrDefault(); }
        }

        private MediaStateEvent lastPlayEvent
        {
            get { return events.Where(e => e.Type == EventType.Play).LastOrDefault(); }
        }

        /// <summary>
        /// For a plain element, a known duration counts as live only when it is zero while playback
        /// is active, and an Automatic or Forever duration always counts as live. For Smooth
        /// Streaming the element's own IsLive property is read by reflection. With no element it is
        /// false. For example, a known 0 s duration with Play as the newest event is live, while a
        /// 90 s duration never is.
        /// </summary>
        private bool IsLive
        {
            get
            {
                if (_me != null) return NaturalDuration.HasTimeSpan ? NaturalDuration.TimeSpan == TimeSpan.Zero && IsActive() : true;
                if (_ssme != null)
                {
                    var p = _ssme.GetType().GetProperty("IsLive");
                    return (bool)p.GetValue(_ssme, null);
                }
                return false;
            }
        }

        /// <summary>
        /// Set to true by the SwitchTracker overloads. While it is true, hooking records a snapshot
        /// of the event counts and attaches the transition handlers, and unhooking removes those
        /// same handlers.
        /// </summary>
        private bool continuingSession = false;

        /// <summary>
        /// When true, a Stopped state produces nothing: no EndContent is queued, the event stays
        /// Unknown and polling keeps running.
        /// </summary>
        private bool ignoreStop = false;

        /// <summary>
        /// When set, the startup tick skips hooking, so the element's state changes, logs and
        /// failures are never seen.
        /// </summary>
        private bool _configFailed = false;

        public bool ConfigFailed
        {
            get { return _configFailed; }
            set { _configFailed = value; }
        }

        /// <summary>
        /// Checked together with ConfigFailed before hooking; either one blocks all event gathering
        /// for the element.
        /// </summary>
        private bool _pluginFailed = false;
        
        public bool PluginFailed
        {
            get { return _pluginFailed; }
            set { _pluginFailed = value; }
        }

        /// <summary>
        /// Read by property name through ReflectionHelper. An exception or the lack of an element
        /// yields zero, which the seek check in Tick then sees as position 0.
        /// </summary>
        private TimeSpan Position
        {
            get
            {
                try
                {
                    if (_me != null) return (TimeSpan) ReflectionHelper.GetValue(_me, "Position");
                    if (_ssme != null) return (TimeSpan) ReflectionHelper.GetValue(_ssme, "Position");
                    return new TimeSpan(0);
                }
                catch
                {
                    return new TimeSpan(0);
                }
            }
        }

        /// <summary>
        /// Falls back to Duration.Automatic on failure or when there is no element. Automatic has
        /// no TimeSpan, so IsLive then treats a plain element as live and the end-of-content test
        /// on Paused is skipped.
        /// </summary>
        private Duration NaturalDuration
        {
            get
            {
                try
                {
                    if (_me != null) return (Duration) ReflectionHelper.GetValue(_me, "NaturalDuration");
                    if (_ssme != null) return (Duration) ReflectionHelper.GetValue(_ssme, "NaturalDuration");
                    return Duration.Automatic;
                }
                catch
                {
                    return Duration.Automatic;
                }
            }
        }
       
        /// <summary>
        /// tickLock keeps Tick from overlapping itself; the two timer locks serialize the startup
        /// ticks for each element kind.
        /// </summary>
        private readonly object tickLock = new object();
        private object meTimerLock = new object();
        private object ssmeTimerLock = new object();

        /// <summary>
        /// Queue of plug-in calls in the order they were made. AddFunction and callFunctions take
        /// Monitor on the list itself, and callFunctions replays it starting at SLineSentPoint.
        /// </summary>
        public List<FnNameArguments> functions = new List<FnNameArguments>();

        /// <summary>
        /// Only wires the polling handler and picks a 100 ms period; the media-opened handlers
        /// apply the interval and start the timer.
        /// </summary>
        public MediaAnalyticsHandler()
        {
            pollingTimer.Tick += new EventHandler(pollingTimer_Tick);
            pollingPeriod = 100;
        }

        /// <summary>
        /// Appends under a lock on the list and gives up silently after 500 ms. Null and Unknown
        /// events are dropped here, which is how a handler that leaves its event Unknown logs
        /// nothing.
        /// </summary>
        public void AddEvent(MediaStateEvent mse)
        {
            

            if (mse == null) return;
            if (mse.Type == EventType.Unknown) return;

            if (!Monitor.TryEnter(events, 500))
            {
                return;
            }

            try
            {
                // When a seek follows a Play that lastEvent.Complete accepts for the new type, the
                // play segment's end is pinned to where the seek began. For example, a Play
                // followed by a seek from 42 s to 90 s gets an EndPosition of 42 s.
                if (lastEvent != null && lastEvent.Complete(mse.Type) && lastEvent.Type == EventType.Play && mse.Type == EventType.Seek)
                {
                        lastEvent.EndPosition = mse.StartPosition;
                }

                events.Add(mse);
            }
            finally
            {
                Monitor.Exit(events);
            }
        }

        /// <summary>
        /// Creates the list on the first use of a key, then adds the sample.
        /// </summary>
        private void AddAverage(string metricType, double val)
        {
            if (!averages.ContainsKey(metricType))
            {
                averages[metricType] = new AveragingList();
            }
            averages[metricType].Add(val);
        }

        /// <summary>
        /// Records a call for later replay. The first argc arguments are copied into a new array,
        /// and the current time and playback position are appended, so argc grows by two. For
        /// example, EndContent with {"Stopped", false} is stored with argc 4 and argv {"Stopped",
        /// false, now, position}. A call with argc 0 and a null argv stores only the two appended
        /// values.
        /// </summary>
        private void AddFunction(string name, int argc, object[] argv)
        {
            String args = "";
            int i;
            // argv is read only up to argc, so a null argv is accepted when argc is 0.
            for (i = 0; i < argc; i++)
            {
                args += argv[i] + " ";
            }

               Debug.WriteLine("AddFunction : " + name + " Args : " + args);
            
            FnNameArguments fn = new FnNameArguments();

            fn.name = name;
            fn.argc = argc + 2;
            // The copy lets callers reuse their argument array after this returns, as several
            // handlers do, without changing the queued entry.
            fn.argv = new object[argc + 2];

            for (i = 0; i < argc; i++)
            {
                fn.argv[i] = argv[i];
            }
            // i equals argc after the copy loop, so the time and position take the last two slots.
            fn.argv[i++] = DateTime.Now;
            fn.argv[i] = Position;

            // If a replay holds the queue for more than 500 ms, the call is lost, and only the
            // debug line above shows that it was made.
            if (!Monitor.TryEnter(functions,500))
            {
                return;
            }

            try
            {
                functions.Add(fn);
            }
            catch ( Exception e )
            {
                Debug.WriteLine("Exception in AddFuction" + e.StackTrace);
            }

            finally
            {
                Monitor.Exit(functions);
            }
        }

        /// <summary>
        /// Samples frame rates only while the element is playing, or clip-playing for Smooth
        /// Streaming. Zero readings are not averaged, so pauses and stalls don't pull the averages
        /// down.
        /// </summary>
        private void PollValues()
        {
            double renderedVal = 0;
            double droppedVal = 0;

            // Only update stats for play states.
            if (_me != null)
            {
                    if (_me.CurrentState == MediaElementState.Playing)
                    {
                        renderedVal = _me.RenderedFramesPerSecond;
                        droppedVal = _me.DroppedFramesPerSecond;
                    }
            }
            else if (_ssme != null)
            {
                    if (_ssme.CurrentState == SmoothStreamingMediaElementState.Playing ||
                        _ssme.CurrentState == SmoothStreamingMediaElementState.ClipPlaying)
                    {
                        renderedVal = _ssme.RenderedFramesPerSecond;
                        droppedVal = _ssme.DroppedFramesPerSecond;
                    }
            }
            else
            {
                return;
            }

            if (renderedVal > 0)
            {
                AddAverage("averageFPS", renderedVal);
            }

            if (droppedVal > 0)
            {
                AddAverage("droppedFPS", droppedVal);
            }
        }

        /// <summary>
        /// True only when the newest event is Play and no End event exists anywhere in the history.
        /// A Seek, Buffer or Pause as the newest event makes it false, which sends Tick to the
        /// play-detection branch.
        /// </summary>
        private bool IsActive()
        {
            if (events.Count > 0 && events.Last().Type == EventType.Play)
            {
                return events.Where(mse => mse.Type == EventType.End).Count() == 0;
            }
            return false;          
        }

        /// <summary>
        /// Needs both a playing state and a nonzero rendered or dropped frame rate, so a state
        /// change alone, before any frame is shown, does not count as playback.
        /// </summary>
        private bool CheckIfPlaying()
        {
            if (_me != null)
            {
                return _me.CurrentState == MediaElementState.Playing && (_me.DroppedFramesPerSecond > 0 || _me.RenderedFramesPerSecond > 0);
            }
            if (_ssme != null)
            {
                return ((_ssme.CurrentState == SmoothStreamingMediaElementState.Playing ||
                            _ssme.CurrentState == SmoothStreamingMediaElementState.ClipPlaying) &&
                            (_ssme.DroppedFramesPerSecond > 0 || _ssme.RenderedFramesPerSecond > 0));
            }
            return false;
        }

        /// <summary>
        /// Each poll takes one of two paths. While playback is active, it samples frame rates and
        /// logs position jumps as seeks. Otherwise it logs a Play or ClipPlay once frames flow
        /// again, which is how playback after opening, buffering or a pause is detected. Nothing
        /// happens once an End event is on record.
        /// </summary>
        private void Tick()
        {
            object[] arguments = null;
            Debug.WriteLine(DateTime.Now + " : Polling Timer Tick()");
            if (lastEvent != null && lastEvent.Type == EventType.End)
            {
                return;
            }
            // Summed only for Smooth Streaming with a Play on record; a plain element gives 0 here
            // and skips the repair below.
            long totalStreamBitrates = (lastPlayEvent == null || _ssme == null) ? 0 : (lastPlayEvent.Bitrate[MediaStreamType.Video].Current + lastPlayEvent.Bitrate[MediaStreamType.Audio].Current + lastPlayEvent.Bitrate[MediaStreamType.Script].Current);

            //If the bitrate clearly is wrong, get the bitrates from the current segment
            if (_ssme != null && totalStreamBitrates == 0 && lastPlayEvent != null)
            {
                // The audio bitrate is the sum over every track of the current segment's audio
                // stream, so tracks of 64000 and 128000 give 192000. With no segment or no audio
                // stream it stays 0.
                StreamInfo audioStream = null;
                if (CurrentSegment != null)
                {
                    audioStream = CurrentSegment.AvailableStreams.Where(s => s.Type == MediaStreamType.Audio).FirstOrDefault();
                }
                ulong audioBitrate = 0;
                if (audioStream != null)
                {
                    foreach (TrackInfo audioTrack in audioStream.AvailableTracks)
                    {
                        audioBitrate += audioTrack.Bitrate;
                    }
                }

                // These writes go to lastPlayEvent, whose bitrates were found wrong above.
                lastPlayEvent.Bitrate[MediaStreamType.Audio].Current = lastPlayEvent.Bitrate[MediaStreamType.Audio].Previous = (long)audioBitrate;

                // Video takes the bitrate of the track now playing, or 0 when there is none, with
                // Previous equal to Current so that no switch is implied.
                lastPlayEvent.Bitrate[MediaStreamType.Video].Previous = _ssme.VideoPlaybackTrack == null ? 0 : (long)_ssme.VideoPlaybackTrack.Bitrate;
                lastPlayEvent.Bitrate[MediaStreamType.Video].Current = lastPlayEvent.Bitrate[MediaStreamType.Video].Previous;
            }
            
           
            if (IsActive())
            {
                PollValues(); 

                // A seek is a position change larger than the wall time elapsed plus 500 ms. At a
                // 100 ms period, normal play moves about 0.1 s against an allowance of 0.6 s,
                // while a jump from 10 s to 40 s moves 30 s and is logged as a seek from 10 s to
                // 40 s. Backward jumps count too, since Duration() takes the absolute value.
                long positionChange = (this.Position - this.lastPosition).Duration().Ticks;
                long elapsedTime = (DateTime.Now - this.lastTick).Ticks;
                long triggerSeekThreshold = TimeSpan.FromMilliseconds(500).Ticks;

                // On a live stream a position of zero is not taken as a seek target.
                if (positionChange > elapsedTime + triggerSeekThreshold && (!IsLive || this.Position != TimeSpan.Zero ) )
                {
                    MediaStateEvent seekMse;

                    if ( _me != null )
                    {
                        // Message is FS in full-screen mode and empty otherwise, the marker used
                        // throughout this class.
                        seekMse = new MediaStateEvent
                        {
                            MediaElement = _me,
                            StartTime = DateTime.Now,
                            EndTime = DateTime.Now,
                            Type = EventType.Seek,
                            StartPosition = this.lastPosition,
                            EndPosition = this.Position,
                            Message = Application.Current.Host.Content.IsFullScreen ? "FS": ""
                        };
                    }
                    else if ( _ssme != null)
                    {
                        seekMse = new MediaStateEvent
                        {
                            SmoothStreamingMediaElement = _ssme,
                            StartTime = DateTime.Now,
                            EndTime = DateTime.Now,
                            Type = EventType.Seek,
                            StartPosition = this.lastPosition,
                            EndPosition = this.Position,
                            Message = Application.Current.Host.Content.IsFullScreen ? "FS": ""
                        };
                    }
                    else
                    {
                        return;
                    }
                    
                    // The seek inherits the current bitrate of each stream from the newest event,
                    // with Previous set to Current.
                    if (lastEvent != null)
                    {
                        foreach (MediaStreamType streamType in lastEvent.Bitrate.Keys)
                        {
                            seekMse.Bitrate.Combine(streamType,
                                                    new Bitrate
                                                    {
                                                        Current = lastEvent.Bitrate[streamType].Current,
                                                        Previous = lastEvent.Bitrate[streamType].Current
                                                    });
                        }
                    }

                    // The seek goes into the local history and the plug-in queue alike, so the
                    // next polls measure from the new position.
                    AddEvent(seekMse);

                    //Call this addEvent function on the plugin side
                    arguments = new object[] { seekMse };
                    AddFunction("AddEvent", 1, arguments);
                }
            }
            else if (CheckIfPlaying())
            {
                MediaStateEvent playMse;

                if (_me != null)
                {
                    playMse = new MediaStateEvent
                                  {
                                      MediaElement = _me,
                                      Type = EventType.Play,
                                      Message = Application.Current.Host.Content.IsFullScreen ? "FS": ""
                                  };
                }
                else if (_ssme != null)
                {
                    playMse = new MediaStateEvent
                                  {
                                      SmoothStreamingMediaElement = _ssme,
                                      Message = Application.Current.Host.Content.IsFullScreen ? "FS": ""
                                  };

                    // ClipPlaying maps to ClipPlay, which keeps clip playback apart from the main
                    // content in the history.
                    playMse.Type = (_ssme.CurrentState == SmoothStreamingMediaElementState.ClipPlaying)
                                       ? EventType.ClipPlay
                                       : EventType.Play;
                }
                else
                {
                    return;
                }
                // The bitrates are carried over the same way as for seeks, before the type check
                // below decides whether the event is logged.
                if (lastEvent != null)
                {
                    foreach (MediaStreamType streamType in lastEvent.Bitrate.Keys)
                    {
                        playMse.Bitrate.Combine(streamType,
                                                new Bitrate
                                                    {
                                                        Current = lastEvent.Bitrate[streamType].Current,
                                                        Previous = lastEvent.Bitrate[streamType].Current
                                                    });
                    }
                }
                // Logged only when it changes the event type, so a Play already on record is not
                // repeated, and with an empty history nothing is logged. After media opens the
                // newest event is Buffer, so the first rendered frames produce the first Play
                // here, and the state handlers wait for that Play before logging anything else.
                if (lastEvent != null && lastEvent.Type != playMse.Type)
                {
                    //Call this addEvent function on the plugin side
                    arguments = new object[] { playMse };
                    AddFunction("AddEvent", 1, arguments);

                    AddEvent(playMse);

                }
            }

          
            // Saved whether or not a seek was found, so each comparison covers a single polling
            // interval.
            lastPosition = Position;
            lastTick = DateTime.Now;           
        }
 
        /// <summary>
        /// Skips this tick if the previous one still holds tickLock after 50 ms. An exception from
        /// Tick is logged, the thread pauses for 200 ms, and finally still releases the lock.
        /// </summary>
        private void DoTick()
        {
            if (!Monitor.TryEnter(tickLock, 50))
            {
                return;
            }
            try
            {
                Tick();
            }
            catch ( Exception e )
            {
                Debug.WriteLine("Exception in Polling timer, sleeping for 2s" + e);

                Thread.Sleep(200);

                return;
            }
            finally
            {
                Monitor.Exit(tickLock);
            }
        }

        /// <summary>
        /// A gap of 60 s or more between ticks, against a 100 ms period, is added to the newest
        /// event's HibernateTime; a 75 s gap adds 75 s, and shorter gaps add nothing.
        /// prevPollingTime is taken after DoTick, so the next gap is measured from the end of this
        /// tick.
        /// </summary>
        private void pollingTimer_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;

            MediaStateEvent lastEvent = events.LastOrDefault();
            
            if (lastEvent != null)
            {
                if ((now - prevPollingTime).TotalMilliseconds >= 60000)
                {
                    lastEvent.HibernateTime += (now - prevPollingTime);
                }
            }
            DoTick();
            prevPollingTime = DateTime.Now;
        }

        /// <summary>
        /// Stores the element and queues CreateTracker for the plug-in at once, but its events are
        /// hooked only on the startup tick 10 ms later, by SetMediaElement.
        /// </summary>
        public void CreateTracker(MediaElement me, bool ignoreStop = false)
        {
            this.ignoreStop = ignoreStop;
            object[] arguments = null;
            
            _me = me;
              
            //Call this function on the plugin side
            arguments = new object[2];
            arguments[0] = me;
            arguments[1] = ignoreStop;
            AddFunction("CreateTracker", 2, arguments);
            
            Debug.WriteLine("CreateTracker " + DateTime.Now + "." + DateTime.Now.Millisecond);
            startupTimer.Tick += new EventHandler(startupMETimer_Tick);
            startupTimer.Interval = TimeSpan.FromMilliseconds(10);            
            startupTimer.Start();            
        }

        /// <summary>
        /// Queues RemoveTracker and then unhooks while _me is still set, because unHookMediaElement
        /// reaches the handlers through that field; clearing the field first would leave them
        /// attached.
        /// </summary>
        public void RemoveTracker(MediaElement me)
        {
              
            //Call this function on the plugin side
            AddFunction("RemoveTracker", 1, new object[]{me});

            unHookMediaElement();
            _me = null;
        }

        /// <summary>
        /// Logs a seek reported by the player, from the position saved at the last polling tick to
        /// seekTo, and queues it for the plug-in; with no element it does nothing.
        /// </summary>
        public void Seek(TimeSpan seekTo)
        {
            MediaStateEvent seekMse;

            if ( _me != null )
            {
                seekMse = new MediaStateEvent
                              {
                                  MediaElement = _me,
                                  Type = EventType.Seek,
                                  StartPosition = lastPosition,
                                  EndPosition = seekTo,
                                  StartTime = DateTime.Now,
                                  EndTime = DateTime.Now,
                                  Message = Application.Current.Host.Content.IsFullScreen ? "FS" : ""
                              };
            } else if ( _ssme != null)
            {
                seekMse = new MediaStateEvent
                              {
                                  SmoothStreamingMediaElement = _ssme,
                                  Type = EventType.Seek,
                                  StartPosition = lastPosition,
                                  EndPosition = seekTo,
                                  StartTime = DateTime.Now,
                                  EndTime = DateTime.Now,
                                  Message = Application.Current.Host.Content.IsFullScreen ? "FS":""
                              };
            }
            else
            {
                return;
            }
            if (lastEvent != null)
            {
                foreach (MediaStreamType streamType in lastEvent.Bitrate.Keys)
                {
                    seekMse.Bitrate.Combine(streamType,
                                            new Bitrate
                                                {
                                                    Current = lastEvent.Bitrate[streamType].Current,
                                                    Previous = lastEvent.Bitrate[streamType].Current
                                                });
                }
            }
            
            AddEvent(seekMse);

            //Call this addEvent function on the plugin side
            object[] arguments = {seekMse};
            AddFunction("AddEvent", 1, arguments);
        }

        /// <summary>
        /// Logs an Error event without an exception object and queues it, then queues FireEvent
        /// with three arguments. With the two appended values argc becomes 5, which the replay maps
        /// to a call that passes the message along.
        /// </summary>
        public void HandleError(string errorMesg)
        {
            MediaStateEvent playMse = new MediaStateEvent {Type = EventType.Error};
            if (_me != null)
            {
                playMse.MediaElement = _me;
            }
            else if (_ssme != null)
            {
                playMse.SmoothStreamingMediaElement = _ssme;
            }
            else
            {
                return;
            }

            object[] arguments = null;

            AddEvent(playMse);

            arguments = new object[]{playMse};
            AddFunction("AddEvent", 1, arguments);

            arguments = new object[] { "Error", errorMesg, null };
            AddFunction("FireEvent", 3, arguments);
            
        }

        /// <summary>
        /// Only queued; the replay calls the plug-in's GetConfigPath with the URI.
        /// </summary>
        public void GetConfigPath(Uri configUrl)
        {
            object[] arguments = null;

            arguments = new object[] { configUrl };
            AddFunction("GetConfigPath", 1, arguments);
            
        }

        /// <summary>
        /// The ad calls are queued like the rest but replayed straight on the plug-in object, not
        /// on a tracker. The zero-argument ones pass null, since AddFunction copies nothing when
        /// argc is 0.
        /// </summary>
        public void HandleAdLoaded(Dictionary<string,string> adObject)
        {
            object[] arguments = null;

            arguments = new object[]{adObject};
            AddFunction("HandleAdLoaded", 1, arguments);

        }

        public void HandleAdStarted(Dictionary<string,string> adObject)
        {
            object[] arguments = null;

            arguments = new object[] { adObject };
            AddFunction("HandleAdStarted", 1, arguments);
        }


        public void HandleAdComplete()
        {
            AddFunction("HandleAdComplete", 0, null);
        }

        public void HandleAdStopped()
        {
            AddFunction("HandleAdStopped", 0, null);
        }

        public void HandleAdError(Dictionary<string,string> endReason)
        {
            object[] arguments = null;

            arguments = new object[]{endReason};
            AddFunction("HandleAdError", 1, arguments);
        }

        public void HandleAdFirstQuartile()
        {
            AddFunction("HandleAdFirstQuartile", 0, null);
        }

        public void HandleAdMidPoint()
        {
            AddFunction("HandleAdMidPoint", 0, null);
        }

        public void HandleAdThirdQuartile()
        {
            AddFunction("HandleAdThirdQuartile", 0, null);
        }

        /// <summary>
        /// Queues EndContent with the caller's reason and false, the shape used for Stopped and
        /// Closed; no End event enters the local history.
        /// </summary>
        public void StreamPlayoutStopped(string endReason)
        {
            object[] arguments = null;
            arguments = new object[] { endReason, false };
            AddFunction("EndContent", 2, arguments);
        }

        /// <summary>
        /// Event totals captured by RecordEventsState when a switched element is hooked; the
        /// transition handlers subtract them to see what happened since the switch.
        /// </summary>
        private int numOldEvents = 0;
        private int numOldPlayEvents = 0;
        private int numOldEndEvents = 0;

        /// <summary>
        /// numPlayEventsSeen counts Play events replayed to trackers; SLineSentPoint is the index
        /// in functions where the next replay begins.
        /// </summary>
        private int numPlayEventsSeen = 0;
        private int SLineSentPoint = 0;
        
        /// <summary>
        /// For example, a switch made with 7 events, 2 of them Play and none End, records 7, 2 and
        /// 0. A later total of 3 Play then tells the transition handlers that the new element has
        /// played.
        /// </summary>
        protected void RecordEventsState()
        {
            numOldEvents = events.Count;
            numOldPlayEvents = events.Where(mse => mse.Type == EventType.Play).Count();
            numOldEndEvents = events.Where(e => e.Type == EventType.End).Count();
        }

        /// <summary>
        /// The event history and averages are left in place, and the element fields keep their
        /// references.
        /// </summary>
        public void StopAnalyticsTracking()
        {
            Debug.WriteLine("StopAnalyticsTracking : StopPollingTimer");

            // Tracking stops with polling halted and the element unhooked, and all queued calls
            // not yet replayed are discarded, so the next replay begins at the start of the queue.
            stopPollingTimer();
            unHookMediaElement();
            functions.Clear();
            SLineSentPoint = 0;
            numPlayEventsSeen = 0;
        }

        /// <summary>
        /// Carries the current bitrate of each stream from the newest event into mse, with Previous
        /// equal to Current, so a state change never looks like a bitrate switch; with an empty
        /// history mse is left as it is.
        /// </summary>
        private void CopyLastEventBitrates(MediaStateEvent mse)
        {
            if (lastEvent != null)
            {
                foreach (MediaStreamType streamType in lastEvent.Bitrate.Keys)
                {
                    mse.Bitrate.Combine(streamType, new Bitrate
                    {
                        Current = lastEvent.Bitrate[streamType].Current,
                        Previous = lastEvent.Bitrate[streamType].Current
                    });
                }
            }
        }

        /// <summary>
        /// Separate fields per element kind let each state handler compare only against states of
        /// its own enum.
        /// </summary>
        private void SetLastState(MediaElementState state)
        {
            lastState = state;
        }

        private void SetLastState(SmoothStreamingMediaElementState state)
        {
            lastSSMEState = state;
        }

        #region Methods and Event Handlers For MediaElement
        /// <summary>
        /// Stops only a running timer, so repeated end notifications stop and log just once.
        /// </summary>
        private void stopPollingTimer()
        {
            if (pollingTimer.IsEnabled)
            {
                pollingTimer.Stop();
                Debug.WriteLine("Stopping PollingTimer");
            }
        }

        /// <summary>
        /// Runs from the startup tick. After a switch it first snapshots the event counts and
        /// attaches the transition handlers, otherwise it attaches the normal ones; the log,
        /// progress, end and failure handlers are the same either way. An exception is logged, and
        /// the hooking stops wherever it failed.
        /// </summary>
        private void SetMediaElement()
        {
            object[] arguments = null;

            if ( ConfigFailed || PluginFailed )
            {
                return;
            }

            Debug.WriteLine("SetMediaElement");
            try
            {
                if (continuingSession)
                {
                    RecordEventsState();
                    _me.CurrentStateChanged += transition_mediaElement_CurrentStateChanged;
                    _me.MediaOpened += transition_mediaElement_MediaOpened;
                }
                else
                {
                    _me.CurrentStateChanged += mediaElement_CurrentStateChanged;
                    _me.MediaOpened += mediaElement_MediaOpened;
                }

                _me.LogReady += mediaElementWrapper_NewLog;
                _me.BufferingProgressChanged += mediaElement_BufferingProgressChanged;
                _me.DownloadProgressChanged += mediaElement_DownloadProgressChanged;
                _me.MediaEnded += mediaElement_MediaEnded;
                _me.MediaFailed += mediaElement_MediaFailed;


                // An element not in Stopped or Closed has already opened before these handlers
                // existed, so a connect event is logged first and the catch-up calls below follow
                // it in the history.
                if (continuingSession)
                {
                    if (_me.CurrentState != MediaElementState.Stopped && _me.CurrentState != MediaElementState.Closed)
                    {
                        Debug.WriteLine(  "SetMediaElement:Post Transition play already in progress... with state : " + _me.CurrentState);

                        MediaStateEvent connectEvent = new MediaStateEvent
                                                           {
                                                               MediaElement = _me,
                                                               Type = EventType.TransitionConnect
                                                           };

                        AddEvent(connectEvent);

                        //Call this addEvent function on the plugin side
                        arguments = new object[] { connectEvent };
                        AddFunction("AddEvent", 1, arguments);


                        //Don't just report, manually simulate the play state change
                        transition_mediaElement_MediaOpened(this, new RoutedEventArgs());
                        transition_mediaElement_CurrentStateChanged(this, new RoutedEventArgs());
                    }
                }
                else
                {
                    if (_me.CurrentState != MediaElementState.Stopped && _me.CurrentState != MediaElementState.Closed)
                    {
                        Debug.WriteLine("SetMediaElement:Initial Play already in progress..");

                        MediaStateEvent connectEvent = new MediaStateEvent
                        {
                            MediaElement = _me,
                            Type = EventType.Connect
                        };

                        AddEvent(connectEvent);

                        //Call this addEvent function on the plugin side
                        arguments = new object[] { connectEvent };
                        AddFunction("AddEvent", 1, arguments);

                        //Don't just report, manually simulate the play state change
                        mediaElement_MediaOpened(this, new RoutedEventArgs());
                        mediaElement_CurrentStateChanged(this, new RoutedEventArgs());
                    }
                }


            }
             catch (Exception error)
            {
                Debug.WriteLine("Failed to properly set media element. Error: {0}", error);
            }
        }

        /// <summary>
        /// Ignores a tick that arrives after the timer was stopped. Stopping the timer and removing
        /// the handler before hooking makes each arming hook once, and any exception is swallowed.
        /// </summary>
        private void startupMETimer_Tick(object sender, EventArgs e)
        {
            if (!startupTimer.IsEnabled)
            {
                return;
            }

            Debug.WriteLine("startupMETimer_Tick");

            lock (meTimerLock)
            {
                try
                {
                    startupTimer.Stop();
                    startupTimer.Tick -= startupMETimer_Tick;

                    SetMediaElement();
                }
                catch (Exception)
                {
                }
            }
        }
 
        /// <summary>
        /// Maps a state change to an event, ignoring repeats of the last state. Opening starts a
        /// fresh session: the local history and averages are cleared and the plug-in is told to
        /// reset. Other states are ignored until Tick has logged a Play, and again once an End
        /// exists. The new state is then queued as SetLastState before the event itself.
        /// </summary>
        private void mediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            if (_me.CurrentState == lastState)
            {
                return;
            }

            object[] arguments = null;

            MediaStateEvent mse = new MediaStateEvent { MediaElement = _me };
            mse.Type = EventType.Unknown;

            if (_me.CurrentState == MediaElementState.Opening)
            {
                events.Clear();
                averages.Clear();

                AddFunction("ResetStats", 0, null);
                AddFunction("LogFullScreenState", 0, null);

                mse.Type = EventType.Connect;
            }
            else
            {
                if (events.Where(se => se.Type == EventType.Play).Count() <= 0)
                {
                    return; //It may be a preroll.
                }
                if (events.Where(se => se.Type == EventType.End).Count() != 0)
                {
                    return; //It may be that the clip finished playing and this event is getting called spuriously.
                }

                switch (_me.CurrentState)
                {
                    case MediaElementState.Playing:
                        {
                            mse.Type = EventType.Play;
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    // Buffering right after a seek becomes BufferAfterSeek; with an empty history
                    // it is treated as Connect.
                    case MediaElementState.Buffering:
                        {
                            mse.Type = lastEvent == null
                                            ? EventType.Connect
                                            : (lastEvent.Type == EventType.Seek ? EventType.BufferAfterSeek : EventType.Buffer);
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    // On on-demand media, a pause at or past the known duration is reported as the
                    // end of content rather than a pause, and mse stays Unknown so no event is
                    // logged. For example, with a 120 s duration a pause at 120 s queues
                    // EndContent with EndPause and true and stops polling.
                    case MediaElementState.Paused:
                        {
                            if (IsLive)
                            {
                                mse.Type = EventType.Pause;
                                mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            }
                            else
                            {
                                if (NaturalDuration.HasTimeSpan && Position >= NaturalDuration.TimeSpan)
                                {
                                    arguments = new object[] { "EndPause", true };
                                    AddFunction("EndContent", 2, arguments);

                                    stopPollingTimer();
                                }
                                else
                                {
                                    mse.Type = EventType.Pause;
                                    mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                                }
                            }
                            break;
                        }
                    // With ignoreStop set the stop produces nothing: mse stays Unknown and polling
                    // keeps running.
                    case MediaElementState.Stopped:
                        {
                            if (!ignoreStop)
                            {
                                arguments = new object[] { "Stopped", false };
                                AddFunction("EndContent", 2, arguments);

                                stopPollingTimer();
                            }
                            break;
                        }
                    // Closed always ends the content and polling, whatever ignoreStop says.
                    case MediaElementState.Closed:
                        {
                            arguments = new object[] { "Closed", false };
                            AddFunction("EndContent", 2, arguments);

                            stopPollingTimer();
                            break;
                        }
                }
            }

            CopyLastEventBitrates(mse);

            //Call the SetLastState function on the plugin side
            arguments = new object[] { _me.CurrentState };
            AddFunction("SetLastState", 1, arguments);

            SetLastState(_me.CurrentState);

            // A Play directly after a Play is dropped; Tick may already have logged it when frames
            // began.
            if (mse.Type == EventType.Play && lastEvent != null && lastEvent.Type == EventType.Play)
            {
                return;
            }

            if (mse.Type != EventType.Unknown)
            {
                // Overwrites the array just queued for SetLastState. AddFunction copied its
                // contents, so the queued entry keeps the state while this one carries the event.
                arguments[0] = mse;
                AddFunction("AddEvent", 1, arguments);
                AddEvent(mse);
            }
        }

        /// <summary>
        /// Ignored once a Play exists. If more than two events have gathered, such as Connect,
        /// Buffer and Pause, the history is reset and restarted with Connect. It then logs Buffer,
        /// fires ItemOpen and starts polling, and Tick turns that Buffer into Play once frames
        /// render.
        /// </summary>
        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            //Don't hook up twice.
            int playEventsCount = events.Where(evt => evt.Type == EventType.Play).Count();
            if (playEventsCount > 0)
            {
                return;
            }

            object[] arguments = null;

            if (events.Count > 2)
            {
                events.Clear();
                averages.Clear();
                AddFunction("ResetStats", 0, null);

                MediaStateEvent connectEvent = new MediaStateEvent
                                                   {
                                                       MediaElement = _me,
                                                       Type = EventType.Connect
                                                   };

                AddEvent(connectEvent);

                //Call this addEvent function on the plugin side
                arguments = new object[] {connectEvent};
                AddFunction("AddEvent", 1, arguments);
            }

            MediaStateEvent mse = new MediaStateEvent
                                      {
                                          MediaElement = _me,
                                          Type = EventType.Buffer
                                      };

            AddEvent(mse);

            //Call this addEvent function on the plugin side
            arguments = new object[] { mse };
            AddFunction("AddEvent", 1, arguments);

            arguments = new object[]{"ItemOpen"};
            AddFunction("FireEvent", 1, arguments);
            // Reset here so the first polling tick doesn't count the idle time before opening as
            // hibernation.
            prevPollingTime = DateTime.Now;

            pollingTimer.Interval = TimeSpan.FromMilliseconds(pollingPeriod);
            pollingTimer.Start();
        }

        /// <summary>
        /// Logs the failure with its exception and queues it. It then fires Error with the event
        /// args' text and exception, which gives argc 5 after the appended values, and stops
        /// polling.
        /// </summary>
        private void mediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            object[] arguments = null;

            MediaStateEvent mse = new MediaStateEvent
                                      {
                                          MediaElement = _me,
                                          Type = EventType.Error,
                                          Error = e.ErrorException
                                      };

            AddEvent(mse);

            //Call this addEvent function on the plugin side
            arguments = new object[]{mse};
            AddFunction("AddEvent", 1, arguments);

            arguments = new object[] { "Error", e.ToString(), e.ErrorException };
            AddFunction("FireEvent", 3, arguments);

            stopPollingTimer();
        }

        /// <summary>
        /// Only EndContent with Ended and true is queued; no End event enters the local history,
        /// and stopping the polling timer is what ends Tick.
        /// </summary>
        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            object[] arguments = null;
          
            arguments = new object[]{"Ended", true};
            AddFunction("EndContent", 2, arguments);

            stopPollingTimer();
        }

        /// <summary>
        /// Queues the raw log, then four values that Section cuts out between tag pairs: protocol,
        /// transport, file size and client bytes, the last two converted with StringToLong(0). An
        /// exception part-way leaves the earlier calls queued and drops the rest.
        /// </summary>
        private void mediaElementWrapper_NewLog(object sender, LogReadyRoutedEventArgs e)
        {
            object[] arguments = null;

            string log = e.Log;
            try
            {
                arguments = new object[] {log};
                AddFunction("CombineIISAdvLogData", 1, arguments);

                arguments = new object[] { log.Section("<protocol>", "</protocol>") };
                AddFunction("CombineProtocol", 1, arguments);
                
                arguments = new object[] { log.Section("<transport>", "</transport>") };
                AddFunction("CombineTransport", 1, arguments);

                arguments = new object[] { log.Section("<filesize>", "</filesize>").StringToLong(0) };
                AddFunction("CombineBytesTotal", 1, arguments);

                arguments = new object[] { log.Section("<c-bytes>", "</c-bytes>").StringToLong(0) };                    
                AddFunction("CombineBytesLoaded", 1, arguments);
                
            }
            catch(Exception ex)
            {
                Debug.WriteLine("Error getting log stat. Error: {0}", ex);
            }
        }

        /// <summary>
        /// String overload with the same extraction; a subscription to LogReady binds to whichever
        /// overload matches the event's delegate signature.
        /// </summary>
        private void mediaElementWrapper_NewLog(string s)
        {
            object[] arguments = null;

            try
            {
                arguments = new object[] { s };
                AddFunction("CombineIISAdvLogData", 1, arguments);

                arguments = new object[] { s.Section("<protocol>", "</protocol>") };
                AddFunction("CombineProtocol", 1, arguments);

                arguments = new object[] { s.Section("<transport>", "</transport>") };
                AddFunction("CombineTransport", 1, arguments);

                arguments = new object[] { s.Section("<filesize>", "</filesize>").StringToLong(0) };
                AddFunction("CombineBytesTotal", 1, arguments);

                arguments = new object[] { s.Section("<c-bytes>", "</c-bytes>").StringToLong(0) };
                AddFunction("CombineBytesLoaded", 1, arguments);

            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error getting log stat. Error: {0}", ex);
            }
        }
        
        private void mediaElement_BufferingProgressChanged(object sender, RoutedEventArgs e)
        {
            //Nothing to do here. The pollingTimer keeps tabs on buffering (well, 
            //checking to see if we're still playing) and starts us again.
        }

        /// <summary>
        /// Queues the download progress at each change; at replay only that first argument reaches
        /// the tracker's CombineDownloadProgress.
        /// </summary>
        private void mediaElement_DownloadProgressChanged(object sender, RoutedEventArgs e)
        {
            object[] arguments = null;
            
            arguments = new object[] { _me.DownloadProgress };
            AddFunction("CombineDownloadProgress", 1, arguments);
        }
        #endregion

        //This set of methods/eventhandlers will be used for transitions between two streams.
        #region Methods and Eventhandlers For MediaElement (Transition)

        private void transition_mediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            // Transition variant used after SwitchTracker. Opening logs TransitionConnect without
            // clearing the history, there is no wait for a first Play, and the early return below
            // compares the Play and End totals against the switch snapshot instead of the whole
            // history.
            if (_me.CurrentState == lastState)
            {
                return;
            }

            Debug.WriteLine("transition_mediaElement_CurrentStateChanged: me = " + _me + " ");

            object[] arguments = null;

            Debug.WriteLine("transition_mediaElement_CurrentStateChanged: CurrentState = " + _me.CurrentState);

            MediaStateEvent mse = new MediaStateEvent {MediaElement = _me};

            mse.Type = EventType.Unknown;

            if (_me.CurrentState == MediaElementState.Opening)
            {
                mse.Type = EventType.TransitionConnect;
            }
            else
            {
                // Returns when a Play has been logged since the switch and no End has. For
                // example, with a snapshot of 2 Play and 0 End, a total of 3 Play and 0 End is
                // ignored, so once the new element plays only Opening gets through.
                int newPlayEvents = events.Where(se => se.Type == EventType.Play).Count();
                int newEndEvents = events.Where(se => se.Type == EventType.End).Count();

                //We already appended a play event
                if (newPlayEvents - numOldPlayEvents > 0 && newEndEvents - numOldEndEvents == 0 )
                {
                    return;
                }

                switch (_me.CurrentState)
                {
                    case MediaElementState.Playing:
                        {
                            mse.Type = EventType.Play;
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    case MediaElementState.Buffering:
                        {
                            mse.Type = lastEvent == null
                                            ? EventType.Connect
                                            : (lastEvent.Type == EventType.Seek ? EventType.BufferAfterSeek : EventType.Buffer);
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    case MediaElementState.Paused:
                        {
                            if (IsLive)
                            {
                                mse.Type = EventType.Pause;
                                mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            }
                            else
                            {
                                if (NaturalDuration.HasTimeSpan && Position >= NaturalDuration.TimeSpan)
                                {
                                    arguments = new object[] { "EndPause", true };
                                    AddFunction("EndContent", 2, arguments);

                                    stopPollingTimer();
                                }
                                else
                                {
                                    mse.Type = EventType.Pause;
                                    mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                                }
                            }
                            break;
                        }
                    case MediaElementState.Stopped:
                        {
                            if (!ignoreStop)
                            {
                                arguments = new object[] { "Stopped", false };
                                AddFunction("EndContent", 2, arguments);

                                stopPollingTimer();
                            }
                            break;
                        }
                    case MediaElementState.Closed:
                        {
                            arguments = new object[] { "Closed", false };
                            AddFunction("EndContent", 2, arguments);

                            stopPollingTimer();
                            break;
                        }
                }
            }

            // The bitrate carry-over, state tracking and Play-after-Play suppression from here on
            // match the non-transition handler.
            CopyLastEventBitrates(mse);
            SetLastState(_me.CurrentState);
            //Call the SetLastState function on the plugin side
            arguments = new object[] { _me.CurrentState };
            AddFunction("SetLastState", 1, arguments);

            if (mse.Type == EventType.Play && lastEvent !=null && lastEvent.Type == EventType.Play)
            {
                return;
            }

            if (mse.Type != EventType.Unknown)
            {
                arguments[0] = mse;
                AddFunction("AddEvent", 1, arguments);
                AddEvent(mse);
            }
        }

        /// <summary>
        /// Returns once a Play has been logged since the switch. More than two events since the
        /// snapshot add a TransitionConnect without clearing the history; then TransitionBuffer and
        /// ItemTransitionOpen follow. It does not start pollingTimer, so polling goes on only if it
        /// is already running.
        /// </summary>
        private void transition_mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (events.Where(evt => evt.Type == EventType.Play).Count() - numOldPlayEvents > 0)
            {
                return;
            }

            Debug.WriteLine("transition_mediaElement_MediaOpened");
            object[] arguments = null;

            if (events.Count - numOldEvents > 2)
            {

                MediaStateEvent theMSE = new MediaStateEvent
                                             {
                                                 MediaElement = _me,
                                                 Type = EventType.TransitionConnect
                                             };

                AddEvent(theMSE);

                //Call this addEvent function on the plugin side
                arguments = new object[] { theMSE };
                AddFunction("AddEvent", 1, arguments);
            }

            MediaStateEvent mseIt = new MediaStateEvent {MediaElement = _me, Type = EventType.TransitionBuffer};

            AddEvent(mseIt);

            //Call this addEvent function on the plugin side
            arguments = new object[] { mseIt };
            AddFunction("AddEvent", 1, arguments);

            arguments = new object[] { "ItemTransitionOpen" };
            AddFunction("FireEvent", 1, arguments);
        }
        #endregion
        
        #region Methods and Eventhandlers For SMOOTHSTREAMING
        
        /// <summary>
        /// Order matters here. unHookMediaElement runs while the old element field is still set and
        /// before continuingSession turns true, because the flag picks which handler set it
        /// removes. On a first switch, flipping the flag first would target transition handlers
        /// that were never attached and leave the normal ones in place.
        /// </summary>
        public void SwitchTracker(SmoothStreamingMediaElement oldSsme, SmoothStreamingMediaElement newSsme, bool ignoreStop = false)
        {
            //Unhook the tracker from the oldSsme.
            unHookMediaElement();
            // _ssme is cleared and then set to the new element, while _me is left as it is.
            _ssme = null;

            this.ignoreStop = ignoreStop;

            continuingSession = true;
            object[] arguments = null;   
            
            _ssme = newSsme;

            //Call this function on the plugin side.
            arguments = new object[3];
            arguments[0] = oldSsme;
            arguments[1] = newSsme;
            arguments[2] = ignoreStop;
            AddFunction("SwitchTracker", 3, arguments);
            
            Debug.WriteLine("SwitchTracker " + DateTime.Now + "." + DateTime.Now.Millisecond);

            // Any pending startup tick is stopped before the timer is re-armed with this element
            // kind's handler.
            if (startupTimer.IsEnabled)
            {
                startupTimer.Stop();
            }

            startupTimer.Tick += startupSSMETimer_Tick;
            startupTimer.Interval = TimeSpan.FromMilliseconds(10);
            startupTimer.Start();
            
        }

        /// <summary>
        /// Switches from a Smooth Streaming element to a plain one: _ssme is cleared, _me takes the
        /// new element, and startupMETimer_Tick does the hooking.
        /// </summary>
        public void SwitchTracker(SmoothStreamingMediaElement oldSsme, MediaElement newMe, bool ignoreStop = false)
        {
            //Unhook the tracker from the oldSsme.
            unHookMediaElement();
            _ssme = null;

            this.ignoreStop = ignoreStop;

            continuingSession = true;

            object[] arguments = null;

            _me = newMe;

            //Call this function on the plugin side.
            arguments = new object[3];
            arguments[0] = oldSsme;
            arguments[1] = newMe;
            arguments[2] = ignoreStop;
            AddFunction("SwitchTracker", 3, arguments);
            
            Debug.WriteLine("SwitchTracker " + DateTime.Now + "." + DateTime.Now.Millisecond);

            if (startupTimer.IsEnabled)
            {
                startupTimer.Stop();
            }

            startupTimer.Tick += startupMETimer_Tick;
            startupTimer.Interval = TimeSpan.FromMilliseconds(10);
            startupTimer.Start();
       }

        /// <summary>
        /// Plain-to-plain switch with the same unhook-then-flag order; the new element is hooked by
        /// startupMETimer_Tick with the transition handlers.
        /// </summary>
        public void SwitchTracker(MediaElement oldMe, MediaElement newMe, bool ignoreStop = false)
        {
            //Unhook the tracker from the oldMe.
            unHookMediaElement();
            _me = null;

            this.ignoreStop = ignoreStop;

            continuingSession = true;

            object[] arguments = null;

            _me = newMe;

            //Call this function on the plugin side.
            arguments = new object[3];
            arguments[0] = oldMe;
            arguments[1] = newMe;
            arguments[2] = ignoreStop;
            AddFunction("SwitchTracker", 3, arguments);
            
            Debug.WriteLine("SwitchTracker " + DateTime.Now + "." + DateTime.Now.Millisecond);

            if (startupTimer.IsEnabled)
            {
                startupTimer.Stop();
            }

            startupTimer.Tick += startupMETimer_Tick;
            startupTimer.Interval = TimeSpan.FromMilliseconds(10);
            startupTimer.Start();
        }

        /// <summary>
        /// Plain-to-Smooth Streaming switch: _me is cleared, _ssme takes the new element, and
        /// startupSSMETimer_Tick does the hooking.
        /// </summary>
        public void SwitchTracker(MediaElement oldMe, SmoothStreamingMediaElement newSsme, bool ignoreStop = false)
        {
            //Unhook the tracker from the oldMe.
            unHookMediaElement();
            _me = null;

            this.ignoreStop = ignoreStop;

            continuingSession = true;

            object[] arguments = null;

            _ssme = newSsme;

            //Call this function on the plugin side.
            arguments = new object[3];
            arguments[0] = oldMe;
            arguments[1] = newSsme;
            arguments[2] = ignoreStop;
            AddFunction("SwitchTracker", 3, arguments);
            
            if (startupTimer.IsEnabled)
            {
                startupTimer.Stop();
            }

            startupTimer.Tick += startupSSMETimer_Tick;
            startupTimer.Interval = TimeSpan.FromMilliseconds(10);
            startupTimer.Start();
        }


        /// <summary>
        /// Smooth Streaming counterpart of CreateTracker. It leaves continuingSession untouched, so
        /// after an earlier switch the transition handlers are still chosen when hooking.
        /// </summary>
        public void CreateTracker(SmoothStreamingMediaElement ssme, bool ignoreStop = false)
        {
            this.ignoreStop = ignoreStop;

            object[] arguments = null;
            
            _ssme = ssme;
 
            //Call this function on the plugin side
            arguments = new object[2];
            arguments[0] = ssme;
            arguments[1] = ignoreStop;
            AddFunction("CreateTracker", 2, arguments);
            
            Debug.WriteLine("CreateTracker " + DateTime.Now + "." + DateTime.Now.Millisecond);
            if (startupTimer.IsEnabled)
            {
                startupTimer.Stop();
            }

            startupTimer.Tick += startupSSMETimer_Tick;
            startupTimer.Interval = TimeSpan.FromMilliseconds(10);
            startupTimer.Start();
        }

        /// <summary>
        /// Same pattern as SetMediaElement, plus PlaybackTrackChanged, which feeds bitrate switches
        /// into the history and has no plain-element counterpart.
        /// </summary>
        private void SetSmoothStreamingMediaElement()
        {
            object[] arguments = null;

            if (ConfigFailed || PluginFailed)
            {
                return;
            }

            Debug.WriteLine("SetSmoothStreamingMediaElement");
            try
            {
                Debug.WriteLine("SSME : " + _ssme);
                if (continuingSession)
                {
                    RecordEventsState();
                    _ssme.CurrentStateChanged += transition_ssMediaElement_CurrentStateChanged;
                    _ssme.MediaOpened += transition_ssMediaElement_MediaOpened;
                }
                else
                {
                    _ssme.CurrentStateChanged += ssMediaElement_CurrentStateChanged;
                    _ssme.MediaOpened += ssMediaElement_MediaOpened;
                }

                _ssme.LogReady += ssMediaElementWrapper_NewLog;
                _ssme.BufferingProgressChanged += ssMediaElement_BufferingProgressChanged;
                _ssme.DownloadProgressChanged += ssMediaElement_DownloadProgressChanged;
                _ssme.MediaEnded += ssMediaElement_MediaEnded;
                _ssme.MediaFailed += ssMediaElement_MediaFailed;
                _ssme.PlaybackTrackChanged += ssMediaElement_PlaybackBitrateChanged;

                if (continuingSession)
                {
                    if (_ssme.CurrentState != SmoothStreamingMediaElementState.Stopped && _ssme.CurrentState != SmoothStreamingMediaElementState.Closed)
                    {
                        Debug.WriteLine("SetSmoothStreamingMediaElement:Post transition play already in progress with state" + _ssme.CurrentState);

                        MediaStateEvent connectEvent = new MediaStateEvent
                        {
                            SmoothStreamingMediaElement = _ssme,
                            Type = EventType.TransitionConnect
                        };

                        AddEvent(connectEvent);

                        //Call this addEvent function on the plugin side
                        arguments = new object[] { connectEvent };
                        AddFunction("AddEvent", 1, arguments);

                        //Don't just report, manually simulate the play state change
                        transition_ssMediaElement_MediaOpened(this, new RoutedEventArgs());
                        transition_ssMediaElement_CurrentStateChanged(this, new RoutedEventArgs());
                    }
                }
                else
                {
                    if (_ssme.CurrentState != SmoothStreamingMediaElementState.Stopped && _ssme.CurrentState != SmoothStreamingMediaElementState.Closed)
                    {
                        Debug.WriteLine("SetSmoothStreamingMediaElement:Initial Play already in progress..");

                        MediaStateEvent connectEvent = new MediaStateEvent
                        {
                            SmoothStreamingMediaElement = _ssme,
                            Type = EventType.Connect
                        };

                        AddEvent(connectEvent);

                        //Call this addEvent function on the plugin side
                        arguments = new object[] { connectEvent };
                        AddFunction("AddEvent", 1, arguments);

                        //Don't just report, manually simulate the play state change
                        ssMediaElement_MediaOpened(this, new RoutedEventArgs());
                        ssMediaElement_CurrentStateChanged(this, new RoutedEventArgs());
                    }
                }

            }
            catch (Exception error)
            {
                Debug.WriteLine("Error hooking up SSME :" + error.StackTrace);
            }
        }

        /// <summary>
        /// As with the plain element, the unhook runs before the field is cleared so that the
        /// handlers can still be reached.
        /// </summary>
        public void RemoveTracker(SmoothStreamingMediaElement ssme)
        {
            object[] arguments = null;

            //Call this function on the plugin side
            arguments = new object[] { ssme };
            AddFunction("RemoveTracker", 1, arguments);

            unHookMediaElement();
            _ssme = null;
        }

        /// <summary>
        /// Same one-shot pattern as startupMETimer_Tick, except that errors are logged instead of
        /// swallowed.
        /// </summary>
        private void startupSSMETimer_Tick(object sender, EventArgs e)
        {
            if (!startupTimer.IsEnabled)
            {
                return;
            }

            Debug.WriteLine("startupSSMETimer_Tick");

            lock (ssmeTimerLock)
            {
                try
                {
                    startupTimer.Stop();
                    startupTimer.Tick -= startupSSMETimer_Tick;
                    
                    SetSmoothStreamingMediaElement();

                }
                catch (Exception error)
                {
                    Debug.WriteLine("Error constructing tracker: " + error);
                }
            }
        }

        /// <summary>
        /// Mirrors mediaElement_CurrentStateChanged with an extra ClipPlaying case, but its
        /// duplicate check is broader: any event whose type equals the newest event's is dropped,
        /// for example Pause after Pause or Buffer after Buffer, not only Play after Play.
        /// </summary>
        private void ssMediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("ssMediaElement_CurrentStateChanged");
            object[] arguments = null;

            if (_ssme.CurrentState == lastSSMEState)
            {
                return;
            }


            MediaStateEvent mse = new MediaStateEvent {SmoothStreamingMediaElement = _ssme};
            mse.Type = EventType.Unknown;

            if (_ssme.CurrentState == SmoothStreamingMediaElementState.Opening)
            {
                events.Clear();
                averages.Clear();

                AddFunction("ResetStats", 0, null);
                AddFunction("LogFullScreenState", 0, null);

                mse.Type = EventType.Connect;
            }
            else
            {
                if (events.Where(se => se.Type == EventType.Play).Count() <= 0)
                {
                    return; //It may be a preroll.
                }
                if (events.Where(se => se.Type == EventType.End).Count() != 0)
                {
                    return; //It may be that the clip finished playing and this event is getting called spuriously.
                }

                switch (_ssme.CurrentState)
                {
                    case SmoothStreamingMediaElementState.ClipPlaying:
                        {
                            mse.Type = EventType.ClipPlay;
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    case SmoothStreamingMediaElementState.Playing:
                        {
                            mse.Type = EventType.Play;
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    case SmoothStreamingMediaElementState.Buffering:
                        {
                            mse.Type = lastEvent == null
                                            ? EventType.Connect
                                            : (lastEvent.Type == EventType.Seek ? EventType.BufferAfterSeek : EventType.Buffer);
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    case SmoothStreamingMediaElementState.Paused:
                        {
                            if (IsLive)
                            {
                                mse.Type = EventType.Pause;
                                mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            }
                            else
                            {
                                if (NaturalDuration.HasTimeSpan && Position >= NaturalDuration.TimeSpan)
                                {
                                    arguments = new object[] { "EndPause", true };
                                    AddFunction("EndContent", 2, arguments);
                                    
                                    stopPollingTimer();
                                }
                                else
                                {
                                    mse.Type = EventType.Pause;
                                    mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                                }
                            }
                            break;
                        }
                    case SmoothStreamingMediaElementState.Stopped:
                        {
                            if (!ignoreStop)
                            {
                                arguments = new object[] { "Stopped", false };
                                AddFunction("EndContent", 2, arguments);

                                stopPollingTimer();
                            }
                            break;
                        }
                    case SmoothStreamingMediaElementState.Closed:
                        {
                            arguments = new object[] { "Closed", false };
                            AddFunction("EndContent", 2, arguments);
                            stopPollingTimer();
                            break;
                        }
                }
            }

            CopyLastEventBitrates(mse);
            SetLastState(_ssme.CurrentState);
            //Call the SetLastState function on the plugin side
            arguments = new object[] { _ssme.CurrentState };
            AddFunction("SetLastState", 1, arguments);

            // An empty history lets any known type through; otherwise only a change of type is
            // logged.
            if (lastEvent == null || lastEvent.Type != mse.Type)
            {
                if (mse.Type != EventType.Unknown)
                {
                    AddEvent(mse);
                    arguments[0] = mse;
                    AddFunction("AddEvent", 1, arguments);
                }
            }
        }

        /// <summary>
        /// Same steps as mediaElement_MediaOpened: return once a Play exists, reset after more than
        /// two events, then log Buffer, fire ItemOpen and start polling.
        /// </summary>
        private void ssMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("ssMediaElement_MediaOpened");
            //Hook up once.
            int playEventsCount = events.Where(evt => evt.Type == EventType.Play).Count();

            if (playEventsCount > 0)
            {
                return;
            }

            object[] arguments = null;

            if (events.Count > 2)
            {
                events.Clear();
                averages.Clear();

                AddFunction("ResetStats", 0, null);

                MediaStateEvent connectEvent = new MediaStateEvent
                {
                    SmoothStreamingMediaElement = _ssme,
                    Type = EventType.Connect
                };

                AddEvent(connectEvent);

                //Call this addEvent function on the plugin side
                arguments = new object[] { connectEvent };
                AddFunction("AddEvent", 1, arguments);
            }

            MediaStateEvent mse = new MediaStateEvent
            {
                SmoothStreamingMediaElement = _ssme,
                Type = EventType.Buffer
            };

            AddEvent(mse);

            //Call this addEvent function on the plugin side
            arguments = new object[] { mse };
            AddFunction("AddEvent", 1, arguments);

            // Reuses the array already queued for AddEvent; the queued entry holds its own copy,
            // so it still carries the event.
            arguments[0] = "ItemOpen";
            AddFunction("FireEvent", 1, arguments);

            prevPollingTime = DateTime.Now;

            pollingTimer.Interval = TimeSpan.FromMilliseconds(pollingPeriod);
            pollingTimer.Start();
        }

        /// <summary>
        /// Same as the plain-element failure handler: an Error event with its exception, FireEvent
        /// with three arguments, and then polling stops.
        /// </summary>
        private void ssMediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Debug.WriteLine("ssMediaElement_MediaFailed");
            object[] arguments = null;
            MediaStateEvent mse = new MediaStateEvent
            {
                SmoothStreamingMediaElement = _ssme,
                Type = EventType.Error,
                Error = e.ErrorException
            };

            AddEvent(mse);

            //Call this addEvent function on the plugin side
            arguments = new object[] { mse };
            AddFunction("AddEvent", 1, arguments);

            arguments = new object[] { "Error", e.ToString(), e.ErrorException };
            AddFunction("FireEvent", 3, arguments);

            stopPollingTimer();
        }

        /// <summary>
        /// Queues EndContent with Ended and true and stops polling, without adding an End event
        /// locally.
        /// </summary>
        private void ssMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("ssMediaElement_MediaEnded");
            object[] arguments = null;
            arguments = new object[]{"Ended", true };
            AddFunction("EndContent", 2, arguments);

            stopPollingTimer();
        }

        /// <summary>
        /// The current segment being played by the Smooth Streaming media element.
        /// </summary>
        private SegmentInfo CurrentSegment
        {
            get
            {
                // Null when there is no manifest or the index is missing or negative, which the
                // callers treat as having no stream information.
                if (_ssme == null || _ssme.ManifestInfo == null || _ssme.CurrentSegmentIndex == null || _ssme.CurrentSegmentIndex < 0)
                    return null;

                return _ssme.ManifestInfo.Segments[_ssme.CurrentSegmentIndex.Value];
            }
        }

        //Useful for keeping track of bitrates.
        private void ssMediaElement_PlaybackBitrateChanged(object sender, TrackChangedEventArgs e)
        {
            //lastEvent should not be null, but just in case.
            //Sometimes, the e.NewTrack can be null.
            if (lastEvent == null || e.NewTrack == null)
                return;

            object[] arguments;

            // A new track counts as video only if its bitrate equals that of some track in the
            // current segment's video stream; the ascending order doesn't change the outcome, and
            // with no segment nothing matches.
            bool bIsValidTrack = false;

            var availableVideoStream = (CurrentSegment != null) ? CurrentSegment.AvailableStreams.Where(s => s.Type == MediaStreamType.Video).FirstOrDefault() : null;

            if (availableVideoStream != null)
            {
                foreach (var trackBitrate in (from track in availableVideoStream.AvailableTracks
                                              orderby track.Bitrate ascending
                                              select track.Bitrate).ToList())
                {
                    //Find this bitrate case
                    long longVersionTrackBitrate = (long) trackBitrate;
                    if (longVersionTrackBitrate == (long)e.NewTrack.Bitrate)
                    {
                        bIsValidTrack = true;
                        break;
                    }
                }
            }

            // An unmatched bitrate is taken as an audio change and written into the newest event
            // in place, without logging a new event.
            if (bIsValidTrack == false)
            {
                //Change the last event bitrate if it is not in the available streams.
                lastEvent.Bitrate[MediaStreamType.Audio].Current = lastEvent.Bitrate[MediaStreamType.Audio].Previous = (long)e.NewTrack.Bitrate;
                return;
            }

            // A matched bitrate logs a new Play event holding the switch: audio carried over,
            // video Previous taken from the newest event and Current from the new track, for
            // example 1500000 to 3000000. It is added even when the newest event is already a
            // Play.
            MediaStateEvent newBitrateMSE = new MediaStateEvent
                                                {
                                                    SmoothStreamingMediaElement = _ssme,
                                                    Type = EventType.Play,
                                                    Message = lastEvent.Message
                                                };


            newBitrateMSE.Bitrate[MediaStreamType.Audio].Current = newBitrateMSE.Bitrate[MediaStreamType.Audio].Previous
                                                                       = lastEvent.Bitrate[MediaStreamType.Audio].Current;
            newBitrateMSE.Bitrate[MediaStreamType.Video].Previous
                = lastEvent.Bitrate[MediaStreamType.Video].Current;
            newBitrateMSE.Bitrate[MediaStreamType.Video].Current = (long)e.NewTrack.Bitrate;

            AddEvent(newBitrateMSE);

            //Call the AddEvent function on the plugin side
            arguments = new object[] { newBitrateMSE };
            AddFunction("AddEvent", 1, arguments);
        }

        /// <summary>
        /// String form of the Smooth Streaming log handler, extracting the same values as the one
        /// hooked to LogReady.
        /// </summary>
        private void ssMediaElementWrapper_NewLog(string s)
        {
            object[] arguments = null;
            try
            {
                arguments = new object[] { s };
                AddFunction("CombineIISAdvLogData", 1, arguments);

                arguments = new object[] { s.Section("<protocol>", "</protocol>") };
                AddFunction("CombineProtocol", 1, arguments);

                arguments = new object[] { s.Section("<transport>", "</transport>") };
                AddFunction("CombineTransport", 1, arguments);

                arguments = new object[] { s.Section("<filesize>", "</filesize>").StringToLong(0) };
                AddFunction("CombineBytesTotal", 1, arguments);

                arguments = new object[] { s.Section("<c-bytes>", "</c-bytes>").StringToLong(0) };
                AddFunction("CombineBytesLoaded", 1, arguments);

            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error getting log stat. Error: {0}", ex);
            }
        }

        /// <summary>
        /// Smooth Streaming log handler: it queues the raw log and the same four extracted values
        /// as the plain-element handler, and an exception drops the remaining calls.
        /// </summary>
        private void ssMediaElementWrapper_NewLog(object sender, SSMELogReadyRoutedEventArgs e)
        {
            object[] arguments = null;

            string log = e.Log;
            try
            {
                arguments = new object[] { log };
                AddFunction("CombineIISAdvLogData", 1, arguments);

                arguments = new object[] { log.Section("<protocol>", "</protocol>") };
                AddFunction("CombineProtocol", 1, arguments);

                arguments = new object[] { log.Section("<transport>", "</transport>") };
                AddFunction("CombineTransport", 1, arguments);

                arguments = new object[] { log.Section("<filesize>", "</filesize>").StringToLong(0) };
                AddFunction("CombineBytesTotal", 1, arguments);

                arguments = new object[] { log.Section("<c-bytes>", "</c-bytes>").StringToLong(0) };
                AddFunction("CombineBytesLoaded", 1, arguments);

            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error getting log stat. Error: {0}", ex);
            }
        }

        private void ssMediaElement_BufferingProgressChanged(object sender, RoutedEventArgs e)
        {
            //Nothing to do here. The pollingTimer keeps tabs on buffering (well, 
            //checking to see if we're still playing) and starts us again.
        }

        /// <summary>
        /// Queues the Smooth Streaming element's download progress at each change.
        /// </summary>
        private void ssMediaElement_DownloadProgressChanged(object sender, RoutedEventArgs e)
        {
            object[] arguments = null;
            arguments = new object[] { _ssme.DownloadProgress };
            AddFunction("CombineDownloadProgress", 1, arguments);
        }

        #endregion

        //This set of methods/eventhandlers will be used for transitions between two streams.
        #region Methods and Eventhandlers For SMOOTHSTREAMING (Transition)

        private void transition_ssMediaElement_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            object[] arguments = null;

            // Same as the plain transition handler plus ClipPlaying, and like the other Smooth
            // Streaming handler it drops any event whose type equals the newest event's.
            if (_ssme.CurrentState == lastSSMEState)
            {
                return;
            }

            Debug.WriteLine("transition_ssMediaElement_CurrentStateChanged: ssme = " + _ssme + " ");

            Debug.WriteLine("transition_ssMediaElement_CurrentStateChanged: CurrentState = " + _ssme.CurrentState);

            MediaStateEvent mse = new MediaStateEvent { SmoothStreamingMediaElement = _ssme };

            mse.Type = EventType.Unknown;

            if (_ssme.CurrentState == SmoothStreamingMediaElementState.Opening)
            {
                mse.Type = EventType.TransitionConnect;

            }
            else
            {
                // Counts since the switch snapshot: once a Play has been logged and no End has,
                // everything except Opening is ignored.
                int newPlayEvents = events.Where(se => se.Type == EventType.Play).Count();
                int newEndEvents = events.Where(se => se.Type == EventType.End).Count();

                //We already appended a play event
                if (newPlayEvents - numOldPlayEvents > 0 && newEndEvents - numOldEndEvents == 0)
                {
                    return;
                }

                switch (_ssme.CurrentState)
                {
                    case SmoothStreamingMediaElementState.ClipPlaying:
                        {
                            mse.Type = EventType.ClipPlay;
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    case SmoothStreamingMediaElementState.Playing:
                        {
                            mse.Type = EventType.Play;
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    case SmoothStreamingMediaElementState.Buffering:
                        {
                            mse.Type = lastEvent == null
                                            ? EventType.Connect
                                            : (lastEvent.Type == EventType.Seek ? EventType.BufferAfterSeek : EventType.Buffer);
                            mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            break;
                        }
                    case SmoothStreamingMediaElementState.Paused:
                        {
                            if (IsLive)
                            {
                                mse.Type = EventType.Pause;
                                mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                            }
                            else
                            {
                                if (NaturalDuration.HasTimeSpan && Position >= NaturalDuration.TimeSpan)
                                {
                                    arguments = new object[] { "EndPause", true };
                                    AddFunction("EndContent", 2, arguments);

                                    stopPollingTimer();
                                }
                                else
                                {
                                    mse.Type = EventType.Pause;
                                    mse.Message = Application.Current.Host.Content.IsFullScreen ? "FS":"";
                                }
                            }
                            break;
                        }
                    case SmoothStreamingMediaElementState.Stopped:
                        {
                            if (!ignoreStop)
                            {
                                arguments = new object[] { "Stopped", false };
                                AddFunction("EndContent", 2, arguments);

                                stopPollingTimer();
                            }
                            break;
                        }
                    case SmoothStreamingMediaElementState.Closed:
                        {
                            arguments = new object[] { "Closed", false };
                            AddFunction("EndContent", 2, arguments);
                            stopPollingTimer();
                            break;
                        }
                }
            }

            CopyLastEventBitrates(mse);
            SetLastState(_ssme.CurrentState);
            //Call the SetLastState function on the plugin side
            arguments = new object[] { _ssme.CurrentState };
            AddFunction("SetLastState", 1, arguments);

            if (lastEvent == null || lastEvent.Type != mse.Type)
            {
                if (mse.Type != EventType.Unknown)
                {
                    AddEvent(mse);
                    arguments[0] = mse;
                    AddFunction("AddEvent", 1, arguments);
                }
            }
        }

        private void transition_ssMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("ssMediaElement_MediaOpened");

            // Same steps as transition_mediaElement_MediaOpened, measured against the snapshot
            // taken when the element was hooked.
            int playEventsCount = events.Where(evt => evt.Type == EventType.Play).Count();
            if (playEventsCount - numOldPlayEvents > 0)
            {
                return;
            }

            Debug.WriteLine("transition_ssMediaElement_MediaOpened");
            object[] arguments = null;

            if (events.Count - numOldEvents > 2)
            {
                MediaStateEvent mseT = new MediaStateEvent
                {
                    SmoothStreamingMediaElement = _ssme,
                    Type = EventType.TransitionConnect
                };

                AddEvent(mseT);

                //Call this addEvent function on the plugin side
                arguments = new object[] { mseT };
                AddFunction("AddEvent", 1, arguments);
            }

            MediaStateEvent mseIt = new MediaStateEvent
            {
                SmoothStreamingMediaElement = _ssme,
                Type = EventType.TransitionBuffer
            };

            AddEvent(mseIt);

            //Call this addEvent function on the plugin side
            arguments = new object[] { mseIt };
            AddFunction("AddEvent", 1, arguments);

            arguments[0] = "ItemTransitionOpen";
            AddFunction("FireEvent", 1, arguments);
        }

        #endregion

        /// <summary>
        /// Maps a local EventType to the plug-in enum value of the same member name, so
        /// EventType.Seek reads the field Seek, and Activator supplies an instance for GetValue. A
        /// name missing on the plug-in type leaves f null and the call throws.
        /// </summary>
        public object CreateEventType(Type eventTypeType, EventType et)
        {
            FieldInfo f = eventTypeType.GetField(et.ToString());
            object o = f.GetValue(Activator.CreateInstance(eventTypeType));
            return o;
        }

        /// <summary>
        /// Builds the plug-in's bitrate object and copies Current and Previous by property name;
        /// any failure gives null, which is then stored as that stream's entry.
        /// </summary>
        public object CreateBitrate(Type bitrateType, Bitrate b)
        {
            try
            {
                object returnObject = Activator.CreateInstance(bitrateType);
                PropertyInfo pi1 = bitrateType.GetProperty("Current");
                pi1.SetValue(returnObject, b.Current, null);
                PropertyInfo pi2 = bitrateType.GetProperty("Previous");
                pi2.SetValue(returnObject, b.Previous, null);
                return returnObject;
            }
            catch ( Exception )
            {
                return null;
            }
        }

        /// <summary>
        /// Rebuilds a local event as an instance of the plug-in's event class by setting each
        /// property by name. The Bitrate collection is read from the new object and filled through
        /// its indexer setter, set_Item, keyed by MediaStreamType. Any missing property or failed
        /// set makes the whole result null, and the tracker's AddEvent then receives null.
        /// </summary>
        private object CreateMediaStateEvent(Type mediaStateEventType, MediaStateEvent mse)
        {
            object returnObject;
            try
            {
                returnObject = Activator.CreateInstance(mediaStateEventType);
                object o = CreateEventType(EventTypeType, mse.Type);
                PropertyInfo pi1 = mediaStateEventType.GetProperty("Type");
                pi1.SetValue(returnObject, o, null);
                PropertyInfo switchReason = mediaStateEventType.GetProperty("SwitchReason");
                switchReason.SetValue( returnObject, mse.SwitchReason, null );
                object oo = null;
                PropertyInfo pi2 = mediaStateEventType.GetProperty("Bitrate");
                oo = pi2.GetValue(returnObject, null);
                foreach (KeyValuePair<MediaStreamType, Bitrate> pair in mse.Bitrate)
                {
                    object bitR = CreateBitrate(BitrateType, pair.Value);
                    MethodInfo mi1 = oo.GetType().GetMethod("set_Item", new Type[] { typeof(MediaStreamType), BitrateType });
                    mi1.Invoke(oo, new object[] { pair.Key, bitR });
                }
                PropertyInfo pi3 = mediaStateEventType.GetProperty("Error");
                pi3.SetValue(returnObject, mse.Error, null);
                PropertyInfo pi4 = mediaStateEventType.GetProperty("Message");
                pi4.SetValue(returnObject, mse.Message, null);
                PropertyInfo pi5 = mediaStateEventType.GetProperty("StartTime");
                pi5.SetValue(returnObject, mse.StartTime, null);
                PropertyInfo pi6 = mediaStateEventType.GetProperty("StartPosition");
                pi6.SetValue(returnObject, mse.StartPosition, null);
                PropertyInfo pi7 = mediaStateEventType.GetProperty("HibernateTime");
                pi7.SetValue(returnObject, mse.HibernateTime, null);
                PropertyInfo pi8 = mediaStateEventType.GetProperty("MediaElement");
                pi8.SetValue(returnObject, mse.MediaElement, null);
                PropertyInfo pi9 = mediaStateEventType.GetProperty("SmoothStreamingMediaElement");
                pi9.SetValue(returnObject, mse.SmoothStreamingMediaElement, null);
                PropertyInfo pii = mediaStateEventType.GetProperty("EndTime");
                pii.SetValue(returnObject, mse.EndTime, null);
                PropertyInfo piii = mediaStateEventType.GetProperty("EndPosition");
                piii.SetValue(returnObject, mse.EndPosition, null);
                PropertyInfo piv = mediaStateEventType.GetProperty("Completed");
                piv.SetValue(returnObject, mse.Completed, null);
            }
            catch (Exception)
            {
                returnObject = null;
            }

            return returnObject;
        }

        /// <summary>
        /// Replays the queued calls not yet sent, in order, on the plug-in object passed in.
        /// Lifecycle and ad calls go to the plug-in's own methods, and the rest go to the first
        /// entry in its Trackers list whose runtime type name matches one of the two names below. A
        /// missing method is skipped quietly, and if the queue lock is not taken within 500 ms
        /// nothing is replayed this time.
        /// </summary>
        public void callFunctions(object AnalyticsPlugin)
        {
            Debug.WriteLine("CallFunctions #functions=" + functions.Count);
            if (!Monitor.TryEnter(functions, 500))
            {
                Debug.WriteLine("CallFunctions didnt acquire lock, so returning");
                return;
            }

            try
            {
                int count = 0;
                // Replay starts at SLineSentPoint, which StopAnalyticsTracking resets to 0 with
                // the queue. With 0 the whole queue is replayed from the start.
                if (SLineSentPoint == 0)
                    count = 0;
                else
                    count = SLineSentPoint;
                // Entries can't be added while this loop runs, since AddFunction needs the same
                // lock.
                for (int counter = count; counter < functions.Count; counter++)
                {
                    FnNameArguments fn = functions[counter];
                    Debug.WriteLine("####" + counter + " Function : " + fn.name + "#args = " + fn.argc);
                    foreach (Object o in fn.argv)
                    {
                        Debug.WriteLine("Arg : " + o);
                    }

                    // Lifecycle calls pass only the arguments their public methods recorded and
                    // ignore the time and position appended by AddFunction.
                    if (fn.name.Equals("CreateTracker"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("CreateTracker");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, new object[] { fn.argv[0], fn.argv[1] });
                        }
                    }
                    else if (fn.name.Equals("RemoveTracker"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("RemoveTracker");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, new object[] { fn.argv[0] });
                        }
                    }
                    else if (fn.name.Equals("SwitchTracker"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("SwitchTracker");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, new object[] { fn.argv[0], fn.argv[1], fn.argv[2] });
                        }
                    }
                    else if (fn.name.Equals("AssignHLSPlayback"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("AssignHLSPlayback");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, new object[] { fn.argv[0], fn.argv[1] });
                        }
                    }
                    else if (fn.name.Equals("GetConfigPath"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("GetConfigPath");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, new object[]{ fn.argv[0]});
                        }
                    }
                    else if (fn.name.Equals("HandleAdLoaded"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("HandleAdLoaded");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, new object[] { fn.argv[0] });
                        }
                    }
                    else if (fn.name.Equals("HandleAdStarted"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("HandleAdStarted");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, new object[] { fn.argv[0] });
                        }                       
                    }
                    else if (fn.name.Equals("HandleAdComplete"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("HandleAdComplete");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, null);
                        }
                    }
                    else if (fn.name.Equals("HandleAdStopped"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("HandleAdStopped");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, null);
                        }
                    }
                    else if (fn.name.Equals("HandleAdError"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("HandleAdError");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, new object[] { fn.argv[0] });
                        }
                    }
                    else if (fn.name.Equals("HandleAdFirstQuartile"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("HandleAdFirstQuartile");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, null);
                        }
                    }
                    else if (fn.name.Equals("HandleAdMidPoint"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("HandleAdMidPoint");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, null);
                        }
                    }
                    else if (fn.name.Equals("HandleAdThirdQuartile"))
                    {
                        MethodInfo g = AnalyticsPlugin.GetType().GetMethod("HandleAdThirdQuartile");
                        if (g != null)
                        {
                            g.Invoke(AnalyticsPlugin, null);
                        }
                    }
                    else
                    {
                        // Anything else goes to a tracker; each branch that handles a call breaks
                        // out, so only the first matching tracker receives it.
                        PropertyInfo pi = AnalyticsPlugin.GetType().GetProperty("Trackers");
                        if (pi != null)
                        {
                            System.Collections.IList iList = (System.Collections.IList)pi.GetValue(AnalyticsPlugin, null);
                            if (iList != null)
                            {
                                foreach (object o in iList)
                                {
                                    // Runtime type names are compared as full strings, so other
                                    // entries in the list are passed over.
                                    if (o.GetType().ToString().Equals("com.Lorvetec.Analytics.Trackers.MediaElementTracker") || o.GetType().ToString().Equals("com.Lorvetec.Analytics.Trackers.SmoothStreamingMediaElementTracker"))
                                    {
                                        // Reset and full-screen calls take no arguments.
                                        if (fn.name.Equals("ResetStats") || fn.name.Equals("LogFullScreenState"))
                                        {
                                            MethodInfo g = o.GetType().GetMethod(fn.name);
                                            if (g != null)
                                            {
                                                g.Invoke(o, null);
                                            }
                                            break;
                                        }
                                        else if (fn.name.Contains("Combine") ||  fn.name.Equals("SetLastState"))
                                        {

                                            // Combine calls and SetLastState pass only the first
                                            // recorded argument and drop the appended time and
                                            // position.
                                            MethodInfo g = o.GetType().GetMethod(fn.name);
                                            if (g != null)
                                            {
                                                g.Invoke(o, new object[] { fn.argv[0] });
                                            }
                                            break;
                                        }
                                        else if (fn.name.Equals("FireEvent"))
                                        {
                                            // The name in argv[0] selects a TrackerEventType
                                            // field, such as ItemOpen. argc 3 means one recorded
                                            // argument, so the message and exception are null;
                                            // argc 5 means three, as queued by HandleError and the
                                            // failure handlers. For any other count no call is
                                            // made and the loop moves on to the next tracker.
                                            MethodInfo g = o.GetType().GetMethod(fn.name, new Type[]{TrackerEventType, typeof(String), typeof(Exception)});
                                            FieldInfo fieldInfo = TrackerEventType.GetField((string)fn.argv[0]);

                                            object eventType = fieldInfo.GetValue(Activator.CreateInstance(TrackerEventType));
                                            if (fn.argc == 3)
                                            {
                                                if (g != null)
                                                    g.Invoke(o, new object[] { eventType, null, null });
                                                break;
                                            }
                                            else if (fn.argc == 5)
                                            {
                                                if (g != null)
                                                    g.Invoke(o, new object[] { eventType, fn.argv[1], fn.argv[2] });
                                                break;
                                            }
                                        }
                                        else if (fn.name.Equals("EndContent"))
                                        {
                                            // EndContent receives the full recorded array of
                                            // reason, flag, time and position, matching the
                                            // four-parameter overload looked up here.
                                            MethodInfo g = o.GetType().GetMethod(fn.name, new Type[] { typeof(String), typeof(Boolean), typeof(DateTime), typeof(TimeSpan) });
                                            if (g != null)
                                            {
                                                g.Invoke(o, fn.argv);
                                            }
                                            break;
                                        }
                                        else if (fn.name.Equals("AssignHLSPlayback"))
                                        {
                                                MethodInfo g = o.GetType().GetMethod(fn.name, new Type[] { typeof(String), typeof(Boolean), typeof(DateTime), typeof(TimeSpan) });
                                                if (g != null)
                                                {
                                                    g.Invoke(o, fn.argv);
                                                }
                                                break;
                                        }
                                        else if (fn.name.Equals("GetConfigPath"))
                                        {
                                            MethodInfo g = o.GetType().GetMethod(fn.name, new Type[] {typeof(String),
                                                typeof(Boolean),typeof(DateTime),typeof(TimeSpan)});
                                            if (g != null)
                                            {
                                                g.Invoke(o, fn.argv);
                                            }
                                            break;
                                        }
                                        else if (fn.name.Equals("AddEvent"))
                                        {
                                            // The local event is converted at replay time, so
                                            // changes made to it after queuing, such as an
                                            // EndPosition set by AddEvent, reach the plug-in.
                                            MediaStateEvent mse = (MediaStateEvent)fn.argv[0];

                                            object newmse = CreateMediaStateEvent(MediaStateEventType, mse);
                                            // The converted object goes into a copy of argv, so
                                            // the queued entry keeps this assembly's event.
                                            object[] argv = (object[])fn.argv.Clone();
                                            argv[0] = newmse;
                                            try
                                            {
                                                MediaStateEvent omse = ((MediaStateEvent)mse);
                                                if (omse.Type == EventType.Play)
                                                {
                                                    numPlayEventsSeen++;
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Debug.WriteLine("Exception in casting : " + e);
                                            }
                                            // The plug-in's AddEvent takes the event plus the
                                            // DateTime and TimeSpan that AddFunction appended, so
                                            // the three-element argv is passed as it is.
                                            MethodInfo g = o.GetType().GetMethod(fn.name, new Type[] { MediaStateEventType, typeof(DateTime), typeof(TimeSpan) });
                                            if (g != null)
                                            {
                                                g.Invoke(o, argv);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The next pass, after the S-line, starts where this one stopped.
                SLineSentPoint = functions.Count;
              
            }

            catch ( Exception e )
            {
                // An exception ends the pass before SLineSentPoint moves, so the next pass starts
                // again from the same index and replays the entries already sent in this one.
                Debug.WriteLine("Exception in callFuctions" + e.StackTrace);
            }
            finally
            {
                Debug.WriteLine("In finally block");
                Monitor.Exit(functions);
            }
        }

        /// <summary>
        /// Pushes each averages entry through the plug-in's SetData(String, Object), passing the
        /// AveragingList object itself; nothing happens if SetData isn't found.
        /// </summary>
        public void updateAverages(object AnalyticsPlugin)
        {
            MethodInfo g = AnalyticsPlugin.GetType().GetMethod("SetData", new Type[] {typeof( String ), typeof( Object )});

            if (g != null)
            {
                foreach (string key in averages.Keys)
                {
                    g.Invoke(AnalyticsPlugin, new object[] { key, averages[key]  });
                }
            }
        }

        /// <summary>
        /// Removes the handler set that the hook chose, selected by continuingSession, so the flag
        /// must still hold the value it had at hooking. Only one element is handled: _me if it is
        /// set, otherwise _ssme.
        /// </summary>
        public void unHookMediaElement()
        {
           Debug.WriteLine("UnHookMediaElement me:" + _me + " ssme:" + _ssme);
            if (_me != null)
            {
                if (continuingSession)
                {
                    _me.CurrentStateChanged -= transition_mediaElement_CurrentStateChanged;
                    _me.MediaOpened -= transition_mediaElement_MediaOpened;
                }
                else
                {
                    _me.CurrentStateChanged -= mediaElement_CurrentStateChanged;
                    _me.MediaOpened -= mediaElement_MediaOpened;
                }
                _me.LogReady -= mediaElementWrapper_NewLog; 
                _me.BufferingProgressChanged -= mediaElement_BufferingProgressChanged;
                _me.DownloadProgressChanged -= mediaElement_DownloadProgressChanged;
                _me.MediaEnded -= mediaElement_MediaEnded;
                _me.MediaFailed -= mediaElement_MediaFailed;
            }
            else if (_ssme != null)
            {
                if (continuingSession)
                {
                    _ssme.CurrentStateChanged -= transition_ssMediaElement_CurrentStateChanged;
                    _ssme.MediaOpened -= transition_ssMediaElement_MediaOpened;
                }
                else
                {
                    _ssme.CurrentStateChanged -= ssMediaElement_CurrentStateChanged;
                    _ssme.MediaOpened -= ssMediaElement_MediaOpened;
                }
                _ssme.LogReady -= ssMediaElementWrapper_NewLog;
                _ssme.BufferingProgressChanged -= ssMediaElement_BufferingProgressChanged;
                _ssme.DownloadProgressChanged -= ssMediaElement_DownloadProgressChanged;
                _ssme.MediaEnded -= ssMediaElement_MediaEnded;
                _ssme.MediaFailed -= ssMediaElement_MediaFailed;
                _ssme.PlaybackTrackChanged -= ssMediaElement_PlaybackBitrateChanged;
            }
        }
    }
}
