/*
 * Tests MediaAnalyticsHelper's static API through Analytics, which gives each test a fresh copy of
 * the library, so its one-time hand-over state starts clean. LoadMediaAnalytics takes the plug-in
 * URI, the configuration URI, an optional element and an optional delay in milliseconds. Until the
 * hand-over, the helper's own handler tracks the element and queues calls. Once the plug-in and
 * its configuration have loaded, the queue is replayed to the plug-in's tracker. The plug-in then
 * asks the player for data, and after the S-line ConfigurationLoaded reaches the player.
 * WaitForHandOver blocks on that, and later calls go straight to the plug-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Web.Media.SmoothStreaming;
using Xunit;

namespace Tests
{
    public class MediaAnalyticsHelperTests
    {
        /// <summary>
        /// Short aliases for the plug-in and configuration URIs that almost every call below
        /// passes.
        /// </summary>
        private static readonly Uri P = Analytics.PluginUri;
        private static readonly Uri C = Analytics.ConfigUri;

        /// <summary>
        /// Six cases: each element kind, or none, crossed with no delay or a 300 ms delay.
        /// </summary>
        [Theory]
        [InlineData("MediaElement", 0u)]
        [InlineData("MediaElement", 300u)]
        [InlineData("SmoothStreamingMediaElement", 0u)]
        [InlineData("SmoothStreamingMediaElement", 300u)]
        [InlineData("none", 0u)]
        [InlineData("none", 300u)]
        public void LoadMediaAnalyticsHandsOverToThePlugin(string element, uint delayMs)
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement();
            SmoothStreamingMediaElement ssme = new SmoothStreamingMediaElement();
            object subject = (element == "SmoothStreamingMediaElement") ? (object)ssme : me;

            // Arguments are appended only when present, because Call picks the overload by
            // argument count and runtime types. The delay must therefore be a boxed uint.
            List<object> args = new List<object> { P, C };
            if (element != "none")
            {
                args.Add(subject);
            }
            if (delayMs > 0)
            {
                args.Add(delayMs);
            }
            analytics.Call("LoadMediaAnalytics", args.ToArray());
            if (element == "none")
            {
                // Without an element the player hands one in once it knows it, here after the
                // plug-in has loaded its configuration.
                Assert.True(SpinWait.SpinUntil(() => analytics.PlayerEvents.Contains("DataRequest title"), 10000));
                // The player hands in the element once the plug-in has started asking for data,
                // here waiting up to 10 s for that.
                analytics.Call("SetMediaElement", me, false, false, "start");
            }
            if (subject == ssme)
            {
                // A SmoothStreamingMediaElement has its own state enum, so the generic Play is
                // given its opening and playing values.
                Player.Play(ssme, SmoothStreamingMediaElementState.Opening, SmoothStreamingMediaElementState.Playing);
            }
            else
            {
                Player.Play(me);
            }
            analytics.WaitForHandOver();

            Assert.NotNull(analytics.Plugin.Configuration);
            Assert.Contains("version=", (string)analytics.Plugin.ConfigPath.ToString());
            // The configuration path's query carries a version and the plug-in URI, escaped.
            Assert.Contains("pluginpath=" + Uri.EscapeDataString(P.ToString()), (string)analytics.Plugin.ConfigPath.ToString());
            Assert.Equal(1, (int)analytics.Plugin.TrackerHistory.Count);
            Assert.Same(subject, analytics.Plugin.TrackerHistory[0].Subject);
            // After the hand-over, the helper's own handler field is cleared.
            Assert.Null(analytics.Handler);
            if (delayMs > 0 && element != "none")
            {
                // Played during the delay, so tracked by the helper's handler and replayed.
                Assert.Contains("AddEvent Connect", analytics.TrackerCalls(0));
            }
        }

        [Fact]
        public void TracksAMediaElementAndReplaysItToThePluginsTracker()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement { NaturalDuration = new Duration(TimeSpan.FromSeconds(60)) };
            // A 1500 ms delay leaves time for the whole script below to run on the helper's
            // handler before the replay.
            analytics.Call("LoadMediaAnalytics", P, C, me, 1500u);

            Player.Play(me);
            // Each known tag becomes its own Combine call. The non-numeric c-bytes value shows up
            // below as CombineBytesLoaded 0.
            me.RaiseLogReady("<protocol>HTTP</protocol><transport>TCP</transport><filesize>1000</filesize><c-bytes>x</c-bytes>");
            me.DownloadProgress = 0.5;
            // Jumping to 30 s after about half a second of play is recorded as a seek ending at 30
            // s.
            me.Position = TimeSpan.FromSeconds(30);
            Thread.Sleep(300);
            me.CurrentState = MediaElementState.Paused;
            me.RaiseMediaFailed(new InvalidOperationException("decode"));
            me.RaiseMediaEnded();
            analytics.WaitForHandOver();

            Player.AssertInOrder(analytics.TrackerCalls(0),
                "ResetStats", "LogFullScreenState", "SetLastState Opening", "AddEvent Connect", "AddEvent Buffer", "FireEvent ItemOpen",
                "AddEvent Play", "CombineIISAdvLogData <protocol>", "CombineProtocol HTTP", "CombineTransport TCP",
                "CombineBytesTotal 1000", "CombineBytesLoaded 0", "CombineDownloadProgress 0.5", "AddEvent Seek",
                "SetLastState Paused", "AddEvent Pause", "AddEvent Error", "FireEvent Error System.Windows.ExceptionRoutedEventArgs",
                "EndContent Ended");
            dynamic seek = ((IEnumerable<dynamic>)analytics.Plugin.TrackerHistory[0].Events).First(e => e.Type.ToString() == "Seek");
            Assert.Equal(TimeSpan.FromSeconds(30), (TimeSpan)seek.EndPosition);
            // The first average is 24, the frame rate Player.Play sets.
            Assert.Equal(24.0, ((IEnumerable<double>)analytics.Plugin.Data["averageFPS"]).First());
            // Replaying the queue feeds the existing tracker and adds no second one.
            Assert.Equal(1, (int)analytics.Plugin.TrackerHistory.Count);
        }

        [Fact]
        public void TracksASmoothStreamingElementWithClipPlayLiveAndBitrates()
        {
            Analytics analytics = new Analytics();
            // Two video tracks at 500000 and 1000000 and one audio track at 64000, with playback
            // starting on the low video track.
            TrackInfo low = new TrackInfo { Bitrate = 500000 };
            TrackInfo high = new TrackInfo { Bitrate = 1000000 };
            SegmentInfo segment = new SegmentInfo();
            segment.AvailableStreams.Add(new StreamInfo { Type = MediaStreamType.Video, AvailableTracks = { low, high } });
            segment.AvailableStreams.Add(new StreamInfo { Type = MediaStreamType.Audio, AvailableTracks = { new TrackInfo { Bitrate = 64000 } } });
            // A live element whose position is already past its natural duration; the expected
            // calls below still end with a plain Pause.
            SmoothStreamingMediaElement ssme = new SmoothStreamingMediaElement
            {
                ManifestInfo = new ManifestInfo { Segments = { segment } },
                CurrentSegmentIndex = 0,
                VideoPlaybackTrack = low,
                IsLive = true,
                NaturalDuration = new Duration(TimeSpan.FromSeconds(10)),
                Position = TimeSpan.FromSeconds(20)
            };
            analytics.Call("LoadMediaAnalytics", P, C, ssme, 1500u);

            Player.Play(ssme, SmoothStreamingMediaElementState.Opening, SmoothStreamingMediaElementState.Playing);
            // The switch from the low to the high video track adds a second Play carrying previous
            // 500000 and current 1000000.
            ssme.RaisePlaybackTrackChanged(high);
            // An audio track change adds no third Play, since the count stays 2, yet the second
            // Play's audio bitrate reads 96000.
            ssme.RaisePlaybackTrackChanged(new TrackInfo { Bitrate = 96000 });
            ssme.RaiseLogReady("<filesize>2000</filesize>");
            // ClipPlaying is recorded as a ClipPlay event.
            ssme.CurrentState = SmoothStreamingMediaElementState.ClipPlaying;
            ssme.CurrentState = SmoothStreamingMediaElementState.Paused;
            analytics.WaitForHandOver();

            dynamic tracker = analytics.Plugin.TrackerHistory[0];
            Assert.Equal("com.Lorvetec.Analytics.Trackers.SmoothStreamingMediaElementTracker", tracker.GetType().FullName);
            Player.AssertInOrder(analytics.TrackerCalls(0), "AddEvent Connect", "AddEvent Buffer", "AddEvent Play", "AddEvent Play",
                "CombineBytesTotal 2000", "AddEvent ClipPlay", "AddEvent Pause");
            List<dynamic> plays = ((IEnumerable<dynamic>)tracker.Events).Where(e => e.Type.ToString() == "Play").ToList();
            Assert.Equal(500000L, (long)plays[1].Bitrate[MediaStreamType.Video].Previous);
            Assert.Equal(1000000L, (long)plays[1].Bitrate[MediaStreamType.Video].Current);
            Assert.Equal(2, plays.Count);
            Assert.Equal(96000L, (long)plays[1].Bitrate[MediaStreamType.Audio].Current);
        }

        [Fact]
        public void ChangingTheElementBeforeTheHandOverStopsOrSwitchesTheTracker()
        {
            Analytics analytics = new Analytics();
            MediaElement me1 = new MediaElement(), me2 = new MediaElement(), me3 = new MediaElement(), me4 = new MediaElement();
            // A 3000 ms delay keeps all four element changes before the hand-over.
            analytics.Call("LoadMediaAnalytics", P, C, me1, 3000u);

            Player.Play(me1);
            analytics.Call("SetMediaElement", me2, false, false, "next");
            Player.Play(me2);
            analytics.Call("AssignMediaElement", me3, true, false, "switch");
            Player.Play(me3);
            analytics.Call("SetMediaElement", me4, false, false, "again");
            Player.Play(me4);
            analytics.WaitForHandOver();

            // Every element got its own tracker, kept in TrackerHistory in order, while Trackers
            // holds only the last one, which is still active.
            List<object> subjects = ((IEnumerable<dynamic>)analytics.Plugin.TrackerHistory).Select(t => (object)t.Subject).ToList();
            Assert.Equal(new object[] { me1, me2, me3, me4 }, subjects);
            Assert.Equal(new object[] { me4 }, ((IEnumerable<dynamic>)analytics.Plugin.Trackers).Select(t => (object)t.Subject).ToArray());
            // The last tracker's opening state was set exactly once even though its calls were
            // replayed.
            Assert.Single(analytics.TrackerCalls(3), "SetLastState Opening");
            // Replacing the first element ends its content with the reason given to
            // SetMediaElement.
            Assert.Contains("EndContent next", analytics.TrackerCalls(0));
            Assert.True((bool)analytics.Plugin.TrackerHistory[2].IgnoreStop);
            // AssignMediaElement sets IgnoreStop on the new tracker and records transition events
            // instead of the usual Connect, Buffer and ItemOpen.
            Player.AssertInOrder(analytics.TrackerCalls(2), "AddEvent TransitionConnect", "AddEvent TransitionBuffer", "FireEvent ItemTransitionOpen");
            Assert.DoesNotContain("EndContent again", analytics.TrackerCalls(2));
        }

        [Fact]
        public void ChangingTheElementBetweenTheFirstReplayAndTheSLineReplaysOnlyWhatIsNew()
        {
            Analytics analytics = new Analytics();
            MediaElement me1 = new MediaElement(), me2 = new MediaElement();
            // Switches the element inside the window between the first replay and the S-line.
            analytics.DataRequested = () => analytics.Call("SetMediaElement", me2, false, false, "next");
            analytics.Call("LoadMediaAnalytics", P, C, me1, 1000u);
            Player.Play(me1);
            analytics.WaitForHandOver();

            Assert.Equal(new object[] { me1, me2 }, ((IEnumerable<dynamic>)analytics.Plugin.TrackerHistory).Select(t => (object)t.Subject).ToArray());
            // Connect appears once, so the replay after the switch sent only calls queued since
            // the first replay, ending with EndContent next.
            Assert.Single(analytics.TrackerCalls(0), "AddEvent Connect");
            Player.AssertInOrder(analytics.TrackerCalls(0), "AddEvent Play", "EndContent next");
        }

        [Fact]
        public void ChangingTheElementAfterTheHandOverGoesToThePlugin()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement(), next = new MediaElement();
            SmoothStreamingMediaElement ssme = new SmoothStreamingMediaElement(), ssme2 = new SmoothStreamingMediaElement();
            analytics.Call("LoadMediaAnalytics", P, C, me);
            Player.Play(me);
            analytics.WaitForHandOver();

            // After the hand-over, element changes reach the plug-in directly. Only this first
            // call adds a StreamPlayoutStopped entry to its calls.
            analytics.Call("SetMediaElement", next, false, true, "after");
            analytics.Call("SetMediaElement", ssme, false, false, "skipped");
            analytics.Call("AssignMediaElement", ssme2, true, true, "switch");

            Assert.Equal(new[] { "SLine", "StreamPlayoutStopped after" }, ((List<string>)analytics.Plugin.Calls).ToArray());
            Assert.True((bool)analytics.Plugin.TrackerHistory[1].IgnoreStop);
            Assert.Equal(1, (int)analytics.Plugin.Trackers.Count);
            Assert.Same(ssme2, analytics.Plugin.Trackers[0].Subject);
            // Each element still got a tracker, but only ssme2's remains active.
            Assert.Equal(new object[] { me, next, ssme, ssme2 }, ((IEnumerable<dynamic>)analytics.Plugin.TrackerHistory).Select(t => (object)t.Subject).ToArray());
        }

        [Fact]
        public void PlayerDataIsBufferedUntilThePluginExistsThenPassedOn()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement();
            // Before any plug-in exists, data is buffered; the second genre value replaces the
            // first.
            analytics.Call("SetData", "genre", "first");
            analytics.Call("SetData", "genre", "second");
            // A null value leaves no key at all in the plug-in's data.
            analytics.Call("SetData", "dropped", null);
            analytics.Call("SetViewerId", "ignored", "viewer-1");
            // An empty diagnostics id reaches the plug-in as "-".
            analytics.Call("SetViewerDiagnosticsId", "");
            analytics.Call("SetUri", new Uri("http://localhost/clip.ism"));
            analytics.Call("SetCDN", "cdn-a");
            // The viewer id is not readable before the hand-over.
            Assert.Null(analytics.Call("GetViewerId"));

            analytics.Call("LoadMediaAnalytics", P, C, me, 300u);
            Player.Play(me);
            analytics.WaitForHandOver();
            // After the hand-over, the new CDN goes straight to the plug-in and replaces the
            // buffered one.
            analytics.Call("SetCDN", "cdn-b");

            dynamic data = analytics.Plugin.Data;
            Assert.Equal("viewer-1", analytics.Call("GetViewerId"));
            Assert.Equal("second", data["genre"]);
            Assert.Equal("-", data["viewerDiagnosticsId"]);
            Assert.Equal(new Uri("http://localhost/clip.ism"), data["streamUrl"]);
            Assert.Equal("cdn-b", data["cdn"]);
            Assert.False((bool)data.ContainsKey("dropped"));
            // LoadTime covers at least the 300 ms delay.
            Assert.True((double)analytics.Plugin.LoadTime.TotalMilliseconds >= 300);
        }

        [Fact]
        public void AdsAreQueuedBeforeTheHandOverAndPassedOnAfterIt()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement();
            // Six ad entries are buffered, but the assertion below shows only the first five reach
            // the plug-in.
            for (int i = 1; i <= 6; i++)
            {
                analytics.Call("SetAdData", new Dictionary<string, string> { { "ad", i.ToString() } });
            }
            analytics.Call("LoadMediaAnalytics", P, C, me, 300u);
            // Ad notifications made before the hand-over are queued and replayed to the plug-in,
            // in order, ahead of the S-line.
            analytics.Call("HandleAdLoaded", new Dictionary<string, string> { { "ad", "1" } });
            // A null argument is logged as the bare name; a dictionary is logged as key=value.
            analytics.Call("HandleAdStarted", (object)null);
            analytics.Call("HandleAdFirstQuartile");
            analytics.Call("HandleAdMidPoint");
            analytics.Call("HandleAdThirdQuartile");
            analytics.Call("HandleAdComplete");
            Player.Play(me);
            analytics.WaitForHandOver();
            // After the hand-over, ad data and ad notifications go directly to the plug-in.
            analytics.Call("SetAdData", new Dictionary<string, string> { { "ad", "7" } });
            analytics.Call("HandleAdStopped");
            analytics.Call("HandleAdError", new Dictionary<string, string> { { "reason", "timeout" } });

            Assert.Equal(new[] { "1", "2", "3", "4", "5", "7" }, ((IEnumerable<dynamic>)analytics.Plugin.AdData).Select(d => (string)d["ad"]).ToArray());
            Assert.Equal(new[] { "HandleAdLoaded ad=1", "HandleAdStarted", "HandleAdFirstQuartile", "HandleAdMidPoint", "HandleAdThirdQuartile",
                "HandleAdComplete", "SLine", "HandleAdStopped", "HandleAdError reason=timeout" }, ((List<string>)analytics.Plugin.Calls).ToArray());
        }

        [Fact]
        public void PlayerNotificationsGoToTheHandlerThenToThePlugin()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement();
            analytics.Call("LoadMediaAnalytics", P, C, me, 1000u);
            Player.Play(me);
            // Before the hand-over, these notifications become tracker events and do not appear in
            // the plug-in's calls. The same calls after the hand-over reach the plug-in directly.
            analytics.Call("Seek", TimeSpan.FromSeconds(10));
            analytics.Call("StreamPlayoutStopped", "user stop");
            analytics.Call("HandleError", "bad");
            analytics.Call("OnBeforeUnload");
            analytics.WaitForHandOver();
            analytics.Call("Seek", TimeSpan.FromSeconds(20));
            analytics.Call("HandleError", "late");
            analytics.Call("StreamPlayoutStopped", "closed");
            // After the hand-over, OnBeforeUnload reaches the plug-in as Closing.
            analytics.Call("OnBeforeUnload");

            Player.AssertInOrder(analytics.TrackerCalls(0), "AddEvent Play", "AddEvent Seek", "EndContent user stop", "AddEvent Error", "FireEvent Error bad");
            Assert.Equal(new[] { "SLine", "Seek 00:00:20", "HandleError late", "StreamPlayoutStopped closed", "Closing" }, ((List<string>)analytics.Plugin.Calls).ToArray());
        }

        [Fact]
        public void TheHandOverWaitsForTheSLineAndThePluginAsksForData()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement();
            // With no delay, the hand-over follows the plug-in's loading alone.
            analytics.Call("LoadMediaAnalytics", P, C, me);
            analytics.WaitForHandOver();

            // The plug-in asks for data after its own ConfigurationLoaded, so the player's comes
            // only with the S-line's answer.
            Assert.Equal(new[] { "DataRequest title", "ConfigurationLoaded" }, analytics.PlayerEvents.ToArray());
            // The title was answered by the OnDataRequest handler in Analytics, which calls
            // SetData.
            Assert.Equal("answer to title", analytics.Plugin.Data["title"]);
            Assert.Equal(new[] { "SLine" }, ((List<string>)analytics.Plugin.Calls).ToArray());
            Assert.Equal(1, (int)analytics.Plugin.TrackerHistory.Count);
        }

        [Fact]
        public void TheEndOfContentReachesThePlayerAsStreamEnded()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement();
            analytics.Call("LoadMediaAnalytics", P, C, me, 1000u);
            Player.Play(me);
            // The end of media before the hand-over reaches the player as StreamEnded and leaves
            // the plug-in with no active tracker.
            me.RaiseMediaEnded();
            analytics.WaitForHandOver();

            Assert.Contains("StreamEnded", analytics.PlayerEvents);
            Assert.Equal(0, (int)analytics.Plugin.Trackers.Count);
        }

        [Fact]
        public void APluginThatFailsToLoadStopsTracking()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement();
            // The plug-in URI resolves next to the configuration file and points at no assembly,
            // so loading fails; PluginLoadDone is still signalled.
            analytics.Call("LoadMediaAnalytics", new Uri(C, "missing.dll"), C, me);
            Assert.True(analytics.PluginLoadDone.Wait(TimeSpan.FromSeconds(10)));
            Player.Play(me);
            analytics.Call("HandleAdComplete");

            Assert.Null(analytics.Plugin);
            // The helper keeps its handler, flagged as failed, and the plug-in stays null.
            Assert.True((bool)analytics.Handler.PluginFailed);
            // The handler's queue holds only the later ad call.
            Assert.Equal(new[] { "HandleAdComplete" }, ((IEnumerable<dynamic>)analytics.Handler.functions).Select(f => (string)f.name).ToArray());
            Assert.Null(analytics.Call("GetViewerId"));
            Assert.Empty(analytics.PlayerEvents);
        }

        [Fact]
        public void AConfigurationThatFailsToDownloadStopsTracking()
        {
            Analytics analytics = new Analytics();
            MediaElement me = new MediaElement();
            // The plug-in loads, but the configuration download fails; ConfigFailed is polled for
            // up to 10 s.
            analytics.Call("LoadMediaAnalytics", P, new Uri(C, "missing.xml"), me);
            Assert.True(analytics.PluginLoadDone.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(SpinWait.SpinUntil(() => (bool)analytics.Handler.ConfigFailed, 10000));
            Player.Play(me);

            Assert.Null(analytics.Plugin.Configuration);
            // With the configuration failed, the queue stays empty and the player hears nothing.
            Assert.Empty((IEnumerable<dynamic>)analytics.Handler.functions);
            Assert.Empty(analytics.PlayerEvents);
        }
    }
}
