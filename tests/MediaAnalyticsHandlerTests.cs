/*
 * Tests one MediaAnalyticsHandler at a time through HandlerRig. Each test creates a tracker on an
 * element and drives its state, position and frame rates. It then sleeps so the handler's polling
 * timer can notice the change, and calls Replay to push the queued calls into the plug-in object.
 * Finally it checks the first tracker's call strings or its typed events. Timing rests on sleeps:
 * about 100 ms before opening, for the startup tick, and about 300 ms after each change, for
 * polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xunit;

namespace Tests
{
    public class MediaAnalyticsHandlerTests
    {
        [Fact]
        public void PlayIsFoundByPollingOnceFramesMoveAndFrameRatesAreAveraged()
        {
            using (HandlerRig rig = new HandlerRig())
            {
                MediaElement me = new MediaElement();
                rig.Handler.CreateTracker(me);
                Thread.Sleep(100);
                me.CurrentState = MediaElementState.Opening;
                me.RaiseMediaOpened();
                // Playing with no rendered frames yet; the assertion below shows this alone is not
                // reported as a play.
                me.CurrentState = MediaElementState.Playing;
                Thread.Sleep(300);
                Assert.DoesNotContain("AddEvent Play", rig.Replay());

                // Once frames move, the next poll reports the play; 25 rendered and 2 dropped are
                // what the averages must show.
                me.RenderedFramesPerSecond = 25;
                me.DroppedFramesPerSecond = 2;
                Thread.Sleep(300);
                // Called directly so the averages are written into the plug-in's Data without
                // waiting for the handler to do it.
                rig.Handler.updateAverages((object)rig.Plugin);

                // Replay returns the tracker's whole call history, so Single proves the play was
                // added exactly once across both replays.
                Assert.Single(rig.Replay(), "AddEvent Play");
                Assert.All((IEnumerable<double>)rig.Plugin.Data["averageFPS"], fps => Assert.Equal(25, fps));
                Assert.All((IEnumerable<double>)rig.Plugin.Data["droppedFPS"], fps => Assert.Equal(2, fps));
            }
        }

        [Fact]
        public void OnlyAPositionJumpBeyondTheElapsedTimeIsASeek()
        {
            using (HandlerRig rig = new HandlerRig())
            {
                MediaElement me = new MediaElement { NaturalDuration = new Duration(TimeSpan.FromSeconds(60)) };
                rig.Handler.CreateTracker(me);
                Player.Play(me);
                // A 200 ms jump after about 400 ms of play is within the elapsed time, so no seek
                // is recorded.
                me.Position = TimeSpan.FromMilliseconds(200);
                Thread.Sleep(300);
                Assert.DoesNotContain("AddEvent Seek", rig.Replay());

                // Jumping to 40 s after well under a second of play exceeds the elapsed time, so
                // it is a seek from 200 ms to 40 s.
                me.Position = TimeSpan.FromSeconds(40);
                Thread.Sleep(300);
                rig.Replay();

                dynamic[] events = ((IEnumerable<dynamic>)rig.Plugin.TrackerHistory[0].Events).ToArray();
                dynamic seek = events.Single(e => e.Type.ToString() == "Seek");
                Assert.Equal(TimeSpan.FromMilliseconds(200), (TimeSpan)seek.StartPosition);
                Assert.Equal(TimeSpan.FromSeconds(40), (TimeSpan)seek.EndPosition);
            }
        }

        [Fact]
        public void APauseAtTheEndIsTheEndOfContent()
        {
            using (HandlerRig rig = new HandlerRig())
            {
                MediaElement me = new MediaElement { NaturalDuration = new Duration(TimeSpan.FromSeconds(10)) };
                rig.Handler.CreateTracker(me);
                Player.Play(me);
                // The first pause, at 5 s of 10, is an ordinary pause.
                me.Position = TimeSpan.FromSeconds(5);
                me.CurrentState = MediaElementState.Paused;
                me.CurrentState = MediaElementState.Playing;
                // Position equals NaturalDuration, so this pause counts as the end of content
                // (EndPause) and not as a second Pause.
                me.Position = TimeSpan.FromSeconds(10);
                me.CurrentState = MediaElementState.Paused;

                List<string> calls = rig.Replay();

                Player.AssertInOrder(calls, "AddEvent Pause", "AddEvent Play", "EndContent EndPause", "SetLastState Paused");
                Assert.Single(calls, "AddEvent Pause");
                // Ending the content also stops the polling timer.
                Assert.False(rig.Handler.pollingTimer.IsEnabled);
            }
        }

        [Fact]
        public void IgnoreStopKeepsAStoppedStateFromEndingTheContent()
        {
            foreach (bool ignoreStop in new[] { true, false })
            {
                // A fresh rig for each flag, so the two runs share no tracker or timer.
                using (HandlerRig rig = new HandlerRig())
                {
                    MediaElement me = new MediaElement();
                    rig.Handler.CreateTracker(me, ignoreStop);
                    Player.Play(me);
                    me.CurrentState = MediaElementState.Stopped;

                    List<string> calls = rig.Replay();

                    // Without ignoreStop, Stopped ends the content and stops polling; with it,
                    // neither happens and the timer keeps running.
                    Assert.Equal(!ignoreStop, calls.Contains("EndContent Stopped"));
                    Assert.Equal(ignoreStop, rig.Handler.pollingTimer.IsEnabled);
                }
            }
        }

        [Fact]
        public void EachCallShapeIsReplayedToTheTrackerInThePluginsTypes()
        {
            using (HandlerRig rig = new HandlerRig())
            {
                MediaElement me = new MediaElement();
                rig.Handler.CreateTracker(me);
                Thread.Sleep(100);
                // Full screen is on while the events are raised, which shows up as the "FS"
                // message on the Seek event. The finally block resets it because
                // Application.Current is shared by all tests.
                Application.Current.Host.Content.IsFullScreen = true;
                try
                {
                    me.CurrentState = MediaElementState.Opening;
                    me.RaiseMediaOpened();
                    me.RaiseMediaFailed(new InvalidOperationException("decode"));
                    rig.Handler.Seek(TimeSpan.FromSeconds(3));
                    rig.Handler.StreamPlayoutStopped("closed by user");
                }
                finally
                {
                    Application.Current.Host.Content.IsFullScreen = false;
                }

                List<string> calls = rig.Replay();

                Player.AssertInOrder(calls, "AddEvent Connect", "AddEvent Buffer", "FireEvent ItemOpen", "AddEvent Error",
                    "FireEvent Error System.Windows.ExceptionRoutedEventArgs", "AddEvent Seek", "EndContent closed by user");
                dynamic[] events = ((IEnumerable<dynamic>)rig.Plugin.TrackerHistory[0].Events).ToArray();
                // The replayed events are instances of the plug-in assembly's own event type, not
                // the handler's.
                Assert.Equal("com.Lorvetec.Analytics.MediaStateEvent", events[0].GetType().FullName);
                Assert.Same(me, events[0].MediaElement);
                Assert.Equal("decode", events[2].Error.Message);
                Assert.Equal("FS", events[3].Message);
                Assert.Equal(TimeSpan.FromSeconds(3), (TimeSpan)events[3].EndPosition);
                Assert.True((bool)events[0].Completed);
                // A plain MediaElement has no track bitrates, so the video bitrate reads 0.
                Assert.Equal(0L, (long)events[3].Bitrate[MediaStreamType.Video].Current);
            }
        }

        [Fact]
        public void AGapOfAMinuteBetweenPollsIsAddedToTheLastEventAsHibernation()
        {
            using (HandlerRig rig = new HandlerRig())
            {
                MediaElement me = new MediaElement();
                rig.Handler.CreateTracker(me);
                Player.Play(me);
                // Moving prevPollingTime 90 s into the past makes the next poll see a 90 s gap.
                // That is over a minute, so it is added to the last event as HibernateTime; 89 to
                // 92 s allows for the sleep and poll timing.
                FieldInfo prevPollingTime = typeof(org.OpenVideoPlayer.Handler.MediaAnalyticsHandler).GetField("prevPollingTime", BindingFlags.NonPublic | BindingFlags.Instance);
                prevPollingTime.SetValue(rig.Handler, DateTime.Now - TimeSpan.FromSeconds(90));
                Thread.Sleep(300);
                rig.Replay();

                dynamic play = ((IEnumerable<dynamic>)rig.Plugin.TrackerHistory[0].Events).Last();
                Assert.Equal("Play", play.Type.ToString());
                Assert.InRange(((TimeSpan)play.HibernateTime).TotalSeconds, 89, 92);
            }
        }
    }
}
