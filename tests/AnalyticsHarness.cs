using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Web.Media.SmoothStreaming;
using org.OpenVideoPlayer;
using org.OpenVideoPlayer.Handler;
using org.OpenVideoPlayer.Util;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A copy of the analytics library of its own, loaded into its own context, so that each test
    /// starts MediaAnalyticsHelper from clean static state: its hand-over happens once per copy.
    /// The stand-in runtime types are shared with the test, so the test's elements can be handed in.
    /// What reaches the player (ConfigurationLoaded, StreamEnded, data requests) is recorded.
    /// </summary>
    internal sealed class Analytics
    {
        public static readonly Uri PluginUri = new Uri(Path.Combine(AppContext.BaseDirectory, "AnalyticsPlugin.dll"));
        public static readonly Uri ConfigUri = new Uri(Path.Combine(AppContext.BaseDirectory, "analytics-config.xml"));

        private readonly Type helper;

        public readonly ManualResetEventSlim PluginLoadDone = new ManualResetEventSlim();
        public readonly ManualResetEventSlim ConfigurationLoaded = new ManualResetEventSlim();
        public readonly List<string> PlayerEvents = new List<string>();

        /// <summary>
        /// Run after each data request has been answered, between the plug-in's first replay and
        /// its S-line.
        /// </summary>
        public Action DataRequested = () => { };

        public Analytics()
        {
            Assembly library = new AssemblyLoadContext(null).LoadFromAssemblyPath(typeof(MediaAnalyticsHelper).Assembly.Location);
            helper = library.GetType(typeof(MediaAnalyticsHelper).FullName);
            On(library.GetType(typeof(PluginManager).FullName), "PluginLoaded", (sender, args) =>
            {
                Plugin = (args == null) ? null : ((dynamic)args).Plugin;
                PluginLoadDone.Set();
            });
            On(helper, "ConfigurationLoaded", (sender, e) =>
            {
                PlayerEvents.Add("ConfigurationLoaded");
                ConfigurationLoaded.Set();
            });
            On(helper, "StreamEnded", (sender, e) => PlayerEvents.Add("StreamEnded"));
            On(helper, "OnDataRequest", (sender, e) =>
            {
                string name = ((dynamic)e).MetricName;
                PlayerEvents.Add("DataRequest " + name);
                Call("SetData", name, "answer to " + name);
                DataRequested();
            });
        }

        /// <summary>
        /// The stand-in plug-in object, once loaded.
        /// </summary>
        public dynamic Plugin { get; private set; }

        /// <summary>
        /// The copy's MediaAnalyticsHandler, null after the hand-over.
        /// </summary>
        public dynamic Handler
        {
            get { return helper.GetField("_mediaAnalyticsHandler", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>
        /// Calls the copy's MediaAnalyticsHelper method of that name that takes these arguments.
        /// </summary>
        public object Call(string name, params object[] args)
        {
            MethodInfo method = helper.GetMethods().Single(m => m.Name == name && m.GetParameters().Length == args.Length
                && m.GetParameters().Zip(args, (p, a) => (a == null) ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(fits => fits));
            return method.Invoke(null, args);
        }

        public void WaitForHandOver()
        {
            Assert.True(ConfigurationLoaded.Wait(TimeSpan.FromSeconds(15)), "ConfigurationLoaded did not reach the player");
        }

        /// <summary>
        /// The calls received by the plug-in's n-th tracker, removed or not.
        /// </summary>
        public List<string> TrackerCalls(int n)
        {
            return new List<string>(Plugin.TrackerHistory[n].Calls);
        }

        private static void On(Type owner, string eventName, Action<object, object> action)
        {
            EventInfo info = owner.GetEvent(eventName);
            info.AddEventHandler(null, Delegate.CreateDelegate(info.EventHandlerType, action.Target, action.Method));
        }
    }

    /// <summary>
    /// A MediaAnalyticsHandler of its own with a stand-in plug-in object to replay its queue to.
    /// </summary>
    internal sealed class HandlerRig : IDisposable
    {
        private static readonly Lazy<Assembly> PluginAssembly = new Lazy<Assembly>(() =>
        {
            Assembly assembly = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            PluginManager.PluginEventHandler loaded = (sender, args) =>
            {
                assembly = args.Assembly;
                done.Set();
            };
            PluginManager.PluginLoaded += loaded;
            PluginManager.LoadPlugin(Analytics.PluginUri);
            done.Wait(TimeSpan.FromSeconds(10));
            PluginManager.PluginLoaded -= loaded;
            return assembly;
        });

        public readonly MediaAnalyticsHandler Handler = new MediaAnalyticsHandler();
        public readonly dynamic Plugin;

        public HandlerRig()
        {
            Assembly assembly = PluginAssembly.Value;
            Handler.TrackerEventType = assembly.GetType("com.Lorvetec.Analytics.TrackerEvent");
            Handler.MediaStateEventType = assembly.GetType("com.Lorvetec.Analytics.MediaStateEvent");
            Handler.BitrateType = assembly.GetType("com.Lorvetec.Analytics.Bitrate");
            Handler.EventTypeType = assembly.GetType("com.Lorvetec.Analytics.EventType");
            Plugin = Activator.CreateInstance(assembly.GetType("com.Lorvetec.Analytics.AnalyticsPlugin"));
        }

        /// <summary>
        /// Replays what was queued since the last replay, and returns the calls the first tracker
        /// has received.
        /// </summary>
        public List<string> Replay()
        {
            Handler.callFunctions((object)Plugin);
            return new List<string>(Plugin.TrackerHistory[0].Calls);
        }

        public void Dispose()
        {
            Handler.StopAnalyticsTracking();
        }
    }

    internal static class Player
    {
        public static void Play(MediaElement me)
        {
            Play(me, MediaElementState.Opening, MediaElementState.Playing);
        }

        /// <summary>
        /// Waits for the handler's startup tick, opens and plays the element, and gives the
        /// handler's polling time to find the play.
        /// </summary>
        public static void Play<TState>(MediaElementBase<TState> element, TState opening, TState playing)
        {
            Thread.Sleep(100);
            element.CurrentState = opening;
            element.RaiseMediaOpened();
            element.RenderedFramesPerSecond = 24;
            element.CurrentState = playing;
            Thread.Sleep(400);
        }

        /// <summary>
        /// Asserts that the expected calls appear in this order, others between them allowed.
        /// </summary>
        public static void AssertInOrder(List<string> calls, params string[] expected)
        {
            int at = 0;
            foreach (string call in expected)
            {
                int found = calls.FindIndex(at, c => c.StartsWith(call, StringComparison.Ordinal));
                Assert.True(found >= 0, "missing in order: " + call + " in [" + string.Join(", ", calls) + "]");
                at = found + 1;
            }
        }
    }
}
