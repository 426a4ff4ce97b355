/*
 * Routes media-analytics calls either to a plugin that is loaded at run time or, until that plugin
 * is loaded and configured, to a local MediaAnalyticsHandler that receives the same calls.
 * LoadMediaAnalytics stores the plugin and config URIs and subscribes to
 * PluginManager.PluginLoaded. It then starts the plugin load and the config XML download, either
 * at once or after sleepTimer fires. Those two operations can finish in either order, so each
 * handler stores its result under _asyncLock, and whichever runs second sends the configuration.
 * Data, ad data and trackers set before the plugin exists are buffered in static fields and
 * replayed in maPlugin_ConfigurationLoaded. After that replay the local handler is retired by
 * setting it to null, which switches later calls over to AnalyticsPlugin.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Threading;
using System.Linq;
using Microsoft.Web.Media.SmoothStreaming;


using org.OpenVideoPlayer.Handler;
using org.OpenVideoPlayer.Util;


namespace org.OpenVideoPlayer
{
    /// <summary>
    /// All state is static, so every caller in the process shares one plugin, one local handler and
    /// one current media element.
    /// </summary>
    public class MediaAnalyticsHelper
    {
        /// <summary>
        /// Holds the ignoreStop value from the previous SetMediaElement or
        /// SetSmoothStreamingMediaElement call. While it is false, the next non-continuing switch
        /// reports StreamPlayoutStopped before removing the old tracker.
        /// </summary>
        private static bool currIgnoreStop = false;

        /// <summary>
        /// Backed by the public _asm field and set from the assembly that comes with the
        /// PluginLoaded event.
        /// </summary>
        public static Assembly MediaAnalyticsAssembly
        {
            get
            {
                return _asm;
            }

            set
            {
                _asm = value;
            }
        }


        /// <summary>
        /// Current plain media element. The Set methods clear the old element after moving its
        /// tracker, then store the new one. HandleError, StreamPlayoutStopped and
        /// maPlugin_StreamEnded set it back to null.
        /// </summary>
        private static MediaElement _mediaElement = null;
        /// <summary>
        /// Current smooth-streaming element, kept in the same way as _mediaElement.
        /// </summary>
        private static SmoothStreamingMediaElement _ssMediaElement = null;
        private static Uri _pluginUri = null;
        private static Uri _configUri = null;
        private static string _configXml = null;
        /// <summary>
        /// Serializes the plugin-loaded handler and the config-download handler, whose completion
        /// order is not fixed.
        /// </summary>
        private static readonly object _asyncLock = new object();
        /// <summary>
        /// Guards SLineCallBackAdded. When that flag is true, maPlugin_ConfigurationLoaded leaves
        /// the local handler active and maPlugin_SLineSent retires it later.
        /// </summary>
        public static readonly object SLineCallbackLock = new object();
        public static bool SLineCallBackAdded = false;
        private static MAPluginWrapper _maPlugin = null;
        /// <summary>
        /// Metric values set before the plugin exists, keyed by metric name so that the last value
        /// wins. They are replayed in maPlugin_ConfigurationLoaded.
        /// </summary>
        private static Dictionary<string, object> tempData = new Dictionary<string, object>();
        /// <summary>
        /// Fixed buffer of ad-data dictionaries. Only slots 0 to tempAdDataCount-1 are filled, and
        /// calls after the fifth are dropped.
        /// </summary>
        private static Dictionary<string, string>[] tempAdData = new Dictionary<string, string>[5];
        private static int tempAdDataCount = 0;
        private const int TEMP_AD_DATA_MAX = 5;
        /// <summary>
        /// Tracker subjects queued by the private CreateTracker while no plugin exists. Each
        /// subject appears once.
        /// </summary>
        private static List<Object> tempTrackerData = new List<object>();

        /// <summary>
        /// Receives calls until the plugin's configuration is loaded. Once it is set to null, the
        /// routing in SetMediaElement and SetSmoothStreamingMediaElement moves to AnalyticsPlugin
        /// for good.
        /// </summary>
        private static MediaAnalyticsHandler _mediaAnalyticsHandler = new MediaAnalyticsHandler();

        public static Assembly _asm = null;

        /// <summary>
        /// Set by every LoadMediaAnalytics overload. For example, a start at 12.0 s and a
        /// configuration load at 14.5 s report a load time of 2.5 s through SetLoadTime.
        /// </summary>
        public static DateTime loadStartTime;


        private static DebugWrapper Debug = new DebugWrapper();


        /// <summary>
        /// Raised for each non-null data request from the plugin, with AnalyticsPlugin as the
        /// sender.
        /// </summary>
        public static event EventHandler<DataRequestEventArgs> OnDataRequest;

        /// <summary>
        /// Raised after maPlugin_StreamEnded has removed the current tracker.
        /// </summary>
        public static event EventHandler StreamEnded;

        /// <summary>
        /// Raised once the local handler has handed its work to the plugin and been retired,
        /// whether in maPlugin_ConfigurationLoaded or in maPlugin_SLineSent.
        /// </summary>
        public static event EventHandler ConfigurationLoaded;

        /// <summary>
        /// Stays null until PluginManager_PluginLoaded has wrapped a successfully loaded plugin.
        /// Most public methods test it to choose between the plugin and the local handler.
        /// </summary>
        public static MAPluginWrapper AnalyticsPlugin
        {
            get
            {
                return _maPlugin;
            }
        }



        /// <summary>
        /// Starts the plugin load and the config download at once, with a tracker already on the
        /// local handler. This means playback is tracked while both operations are still pending.
        /// </summary>
        public static void LoadMediaAnalytics(Uri pluginUri, Uri configUri, MediaElement me)
        {
            _mediaElement = me; //now global
            _pluginUri = pluginUri;
            _configUri = configUri;
            Debug.CheckCsmadebug(configUri); // Check ConfigUrl for csmadebug settings.
            loadStartTime = DateTime.Now;
            // Setup temporary place holder
            _mediaAnalyticsHandler.CreateTracker(me);
            // Add Plugin loaded event handler to PluginManager
            PluginManager.PluginLoaded -= new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            // Removing the handler before adding it keeps exactly one subscription, even when
            // LoadMediaAnalytics is called more than once.
            PluginManager.PluginLoaded += new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            // Load the plugin		
            PluginManager.LoadPlugin(pluginUri);
            // Download the config XML document
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            // The result arrives in wc_DownloadStringCompleted, which may run before or after
            // PluginManager_PluginLoaded.
            wc.DownloadStringAsync(configUri);
        }

        /// <summary>
        /// Shared by every delayed overload. Each call replaces its interval and restarts it.
        /// </summary>
        public static DispatcherTimer sleepTimer = new DispatcherTimer();
        /// <summary>
        /// Stops the timer first so that it fires only once. It reads the stored _pluginUri and
        /// _configUri, so the URIs from the most recent load call are used.
        /// </summary>
        private static void sleepTimer_Tick(object sender, EventArgs e)
        {
            Debug.WriteLine("Loading the Plugin " + DateTime.Now);
            sleepTimer.Stop();
            // Load the plugin		
            PluginManager.LoadPlugin(_pluginUri);
            // Download the config XML document
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            wc.DownloadStringAsync(_configUri);
        }
        /// <summary>
        /// Same as the undelayed overload, except that the tracker is created at once while loading
        /// waits. For example, sleepTimeMs 2000 starts the plugin load and the download about 2 s
        /// later, and 0 starts them immediately.
        /// </summary>
        public static void LoadMediaAnalytics(Uri pluginUri, Uri configUri, MediaElement me, uint sleepTimeMs)
        {
            _mediaElement = me; //now global
            _pluginUri = pluginUri;
            _configUri = configUri;
            Debug.CheckCsmadebug(configUri); // Check ConfigUrl for csmadebug settings.
            loadStartTime = DateTime.Now;
            // Setup temporary place holder
            _mediaAnalyticsHandler.CreateTracker(me);
            // Add Plugin loaded event handler to PluginManager
            PluginManager.PluginLoaded -= new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            PluginManager.PluginLoaded += new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            if (sleepTimeMs > 0)
            {
                // Removing before adding keeps one tick handler attached, so repeated calls do not
                // load the plugin twice per tick.
                sleepTimer.Tick -= new EventHandler(sleepTimer_Tick);
                sleepTimer.Tick += new EventHandler(sleepTimer_Tick);
                sleepTimer.Interval = TimeSpan.FromMilliseconds(sleepTimeMs);
                sleepTimer.Start();
            }
            else
            {
                // Load the plugin		
                PluginManager.LoadPlugin(pluginUri);
                // Download the config XML document
                WebClient wc = new WebClient();
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
                wc.DownloadStringAsync(configUri);
            }
        }
        /// <summary>
        /// Sets only _ssMediaElement and leaves any earlier _mediaElement in place.
        /// </summary>
        public static void LoadMediaAnalytics(Uri pluginUri, Uri configUri, SmoothStreamingMediaElement ssme)
        {
            _ssMediaElement = ssme; //now global
            _pluginUri = pluginUri;
            _configUri = configUri;
            Debug.CheckCsmadebug(configUri); // Check ConfigUrl for csmadebug settings.



            loadStartTime = DateTime.Now;
            // Setup temporary place holder
            _mediaAnalyticsHandler.CreateTracker(ssme);
            // Add Plugin loaded event handler to PluginManager
            PluginManager.PluginLoaded -= new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            PluginManager.PluginLoaded += new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            // Load the plugin		
            PluginManager.LoadPlugin(pluginUri);
            // Download the config XML document
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            wc.DownloadStringAsync(configUri);
        }
        /// <summary>
        /// Smooth-streaming version of the delayed load. A zero delay starts the loading at once.
        /// </summary>
        public static void LoadMediaAnalytics(Uri pluginUri, Uri configUri, SmoothStreamingMediaElement ssme, uint sleepTimeMs)
        {
            _ssMediaElement = ssme; //now global
            _pluginUri = pluginUri;
            _configUri = configUri;
            Debug.CheckCsmadebug(configUri); // Check ConfigUrl for csmadebug settings.
            loadStartTime = DateTime.Now;
            // Setup temporary place holder
            _mediaAnalyticsHandler.CreateTracker(ssme);
            // Add Plugin loaded event handler to PluginManager
            PluginManager.PluginLoaded -= new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            PluginManager.PluginLoaded += new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            if (sleepTimeMs > 0)
            {
                sleepTimer.Tick -= new EventHandler(sleepTimer_Tick);
                sleepTimer.Tick += new EventHandler(sleepTimer_Tick);
                sleepTimer.Interval = TimeSpan.FromMilliseconds(sleepTimeMs);
                sleepTimer.Start();
            }
            else
            {
                // Load the plugin		
                PluginManager.LoadPlugin(pluginUri);
                // Download the config XML document
                WebClient wc = new WebClient();
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
                wc.DownloadStringAsync(configUri);
            }
        }

        // For cases when you don't know any attributes of the media element currently, and it's not needed to start load of plugin
        public static void LoadMediaAnalytics(Uri pluginUri, Uri configUri)
        {
            // No tracker is created on the local handler here; one is added later through
            // SetMediaElement or SetSmoothStreamingMediaElement.
            _pluginUri = pluginUri;
            _configUri = configUri;
            Debug.CheckCsmadebug(configUri); // Check ConfigUrl for csmadebug settings.
            loadStartTime = DateTime.Now;
            // Add Plugin loaded event handler to PluginManager
            PluginManager.PluginLoaded -= new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            PluginManager.PluginLoaded += new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            // Load the plugin		
            PluginManager.LoadPlugin(pluginUri);
            // Download the config XML document
            WebClient wc = new WebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
            wc.DownloadStringAsync(configUri);
        }

        /// <summary>
        /// Delayed load with no media element. As in the other overloads, a sleepTimeMs of 0 skips
        /// the timer.
        /// </summary>
        public static void LoadMediaAnalytics(Uri pluginUri, Uri configUri, uint sleepTimeMs)
        {
            _pluginUri = pluginUri;
            _configUri = configUri;
            Debug.CheckCsmadebug(configUri); // Check ConfigUrl for csmadebug settings.
            loadStartTime = DateTime.Now;
            Debug.WriteLine("Sleep time = " + sleepTimeMs + "ms, loadStartTime = " + DateTime.Now);
            // Add Plugin loaded event handler to PluginManager
            PluginManager.PluginLoaded -= new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            PluginManager.PluginLoaded += new PluginManager.PluginEventHandler(PluginManager_PluginLoaded);
            if (sleepTimeMs > 0)
            {
                sleepTimer.Tick -= new EventHandler(sleepTimer_Tick);
                sleepTimer.Tick += new EventHandler(sleepTimer_Tick);
                sleepTimer.Interval = TimeSpan.FromMilliseconds(sleepTimeMs);
                sleepTimer.Start();
            }
            else
            {
                // Load the plugin		
                PluginManager.LoadPlugin(pluginUri);
                // Download the config XML document
                WebClient wc = new WebClient();
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);
                wc.DownloadStringAsync(configUri);
            }
        }


        /// <summary>
        /// Moves tracking to meNew. The previous element, plain or smooth-streaming, decides which
        /// tracker is replaced. For example, if the previous call passed ignoreStop false and
        /// continuingSession is false, the code reports StreamPlayoutStopped(reason), removes the
        /// old tracker and creates a new one. If continuingSession is true, SwitchTracker carries
        /// the session over and no stop is reported.
        /// </summary>
        public static void SetMediaElement(MediaElement meNew, bool continuingSession, bool ignoreStop, string reason)
        {
            Debug.WriteLine("Entering SetMediaElement, ME : " + _mediaElement + ", SSME : " + _ssMediaElement);
            Debug.WriteLine("mediaAnalyticsHandler : " + _mediaAnalyticsHandler + " , AnalyticsPlugin: " + AnalyticsPlugin);
            Debug.WriteLine("currIgnoreStop=" + currIgnoreStop + ", continuingSession=" + continuingSession);

            // A null local handler means it has been retired, so the same steps go to
            // AnalyticsPlugin instead.
            if (_mediaAnalyticsHandler == null) //SLine callback is set
            {
                if (_mediaElement != null)
                {
                    if (!continuingSession)
                    {
                        // Uses the flag from the previous call, not the current ignoreStop. The
                        // current value only takes effect on the next switch.
                        if (currIgnoreStop == false) // last time called ignoreStop == honor Stop
                        {
                            // stream stopped for every content change
                            AnalyticsPlugin.StreamPlayoutStopped(reason);
                        }
                        AnalyticsPlugin.RemoveTracker(_mediaElement);
                        AnalyticsPlugin.CreateTracker(meNew, ignoreStop);
      
                    }
                    else
                    {
                        AnalyticsPlugin.SwitchTracker(_mediaElement, meNew, ignoreStop);
                    }
                    _mediaElement = null;
                }
                else if (_ssMediaElement != null)
                {
                    if (!continuingSession)
                    {
                        if (currIgnoreStop == false) // last time called ignoreStop == honor Stop
                        {
                            // stream stopped for every content change
                            AnalyticsPlugin.StreamPlayoutStopped(reason);
                        }
                        AnalyticsPlugin.RemoveTracker(_ssMediaElement);
                        AnalyticsPlugin.CreateTracker(meNew, ignoreStop);
 
                    }
                    else
                    {
                        AnalyticsPlugin.SwitchTracker(_ssMediaElement, meNew, ignoreStop);
                    }
                    _ssMediaElement = null;
                }
                else
                {
                    // With no previous element there is nothing to stop or switch, so only a
                    // tracker is created.
                    AnalyticsPlugin.CreateTracker(meNew, ignoreStop);
                }
            }
            
            else
            {
                // Same three cases as above, sent to the local handler before the plugin is
                // configured.
                if (_mediaElement != null)
                {
                    if (!continuingSession)
                    {
                        if (currIgnoreStop == false) // last time called ignoreStop == honor Stop
                        {
                            // stream stopped for every content change
                            _mediaAnalyticsHandler.StreamPlayoutStopped(reason);
                        }
                        _mediaAnalyticsHandler.RemoveTracker(_mediaElement);
                        _mediaAnalyticsHandler.CreateTracker(meNew, ignoreStop);
                       
                    }
                    else
                    {
                        _mediaAnalyticsHandler.SwitchTracker(_mediaElement, meNew, ignoreStop);
                    }
                    _mediaElement = null;
                }
                else if (_ssMediaElement != null)
                {
                    if (!continuingSession)
                    {
                        if (currIgnoreStop == false) // last time called ignoreStop == honor Stop
                        {
                            // stream stopped for every content change
                            _mediaAnalyticsHandler.StreamPlayoutStopped(reason);
                        }
                        _mediaAnalyticsHandler.RemoveTracker(_ssMediaElement);
                        _mediaAnalyticsHandler.CreateTracker(meNew, ignoreStop);
                       
                    }
                    else
                    {
                        _mediaAnalyticsHandler.SwitchTracker(_ssMediaElement, meNew, ignoreStop);
                    }
                    _ssMediaElement = null;
                }
                else
                {
                    _mediaAnalyticsHandler.CreateTracker(meNew, ignoreStop);
                }
            }
            // Stores the new element and the current ignoreStop value for the next call. Any
            // _ssMediaElement is cleared only by the branch at 313.
            _mediaElement = meNew;
            currIgnoreStop = ignoreStop;
        }


        /// <summary>
        /// Overload that forwards to SetSmoothStreamingMediaElement, so both names behave the same.
        /// </summary>
        public static void SetMediaElement(SmoothStreamingMediaElement ssmeNew, bool continuingSession, bool ignoreStop, string reason)
        {
            SetSmoothStreamingMediaElement(ssmeNew, continuingSession, ignoreStop, reason);
        }

        /// <summary>
        /// Mirror of SetMediaElement, except that the new element is stored in _ssMediaElement at
        /// the end.
        /// </summary>
        public static void SetSmoothStreamingMediaElement(SmoothStreamingMediaElement ssmeNew, bool continuingSession, bool ignoreStop, string reason)
        {
            if (_mediaAnalyticsHandler == null) //SLine callback is set
            {
                if (_mediaElement != null)
                {
                    if (!continuingSession)
                    {
                        if (currIgnoreStop == false) // last time called ignoreStop == honor Stop
                        {
                            // stream stopped for every content change
                            AnalyticsPlugin.StreamPlayoutStopped(reason);
                        }
                        AnalyticsPlugin.RemoveTracker(_mediaElement);
                        AnalyticsPlugin.CreateTracker(ssmeNew, ignoreStop);
  
                    }
                    else
                    {
                        AnalyticsPlugin.SwitchTracker(_mediaElement, ssmeNew, ignoreStop);
                    }
                    _mediaElement = null;
                }
                else if (_ssMediaElement != null)
                {
                    if (!continuingSession)
                    {
                        if (currIgnoreStop == false) // last time called ignoreStop == honor Stop
                        {
                            // stream stopped for every content change
                            AnalyticsPlugin.StreamPlayoutStopped(reason);
                        }
                        AnalyticsPlugin.RemoveTracker(_ssMediaElement);
                        AnalyticsPlugin.CreateTracker(ssmeNew, ignoreStop);
  
                    }
                    else
                    {
                        AnalyticsPlugin.SwitchTracker(_ssMediaElement, ssmeNew, ignoreStop);
                    }
                    _ssMediaElement = null;
                }
                else
                {
                    AnalyticsPlugin.CreateTracker(ssmeNew, ignoreStop);
                }
            }
            else
            {
                if (_mediaElement != null)
                {
                    if (!continuingSession)
                    {
                        if (currIgnoreStop == false) // last time called ignoreStop == honor Stop
                        {
                            // stream stopped for every content change
                            _mediaAnalyticsHandler.StreamPlayoutStopped(reason);
                        }
                        _mediaAnalyticsHandler.RemoveTracker(_mediaElement);
                        _mediaAnalyticsHandler.CreateTracker(ssmeNew, ignoreStop);
                        
                    }
                    else
                    {
                        _mediaAnalyticsHandler.SwitchTracker(_mediaElement, ssmeNew, ignoreStop);
                    }
                    _mediaElement = null;
                }
                else if (_ssMediaElement != null)
                {
                    if (!continuingSession)
                    {
                        if (currIgnoreStop == false) // last time called ignoreStop == honor Stop
                        {
                            // stream stopped for every content change
                            _mediaAnalyticsHandler.StreamPlayoutStopped(reason);
                        }
                        _mediaAnalyticsHandler.RemoveTracker(_ssMediaElement);
                        _mediaAnalyticsHandler.CreateTracker(ssmeNew, ignoreStop);
                        
                    }
                    else
                    {
                        _mediaAnalyticsHandler.SwitchTracker(_ssMediaElement, ssmeNew, ignoreStop);
                    }
                    _ssMediaElement = null;
                }
                else
                {
                    _mediaAnalyticsHandler.CreateTracker(ssmeNew, ignoreStop);
                }
            }
            // Leaves _mediaElement null only when the first branch ran, because only that branch
            // clears it.
            _ssMediaElement = ssmeNew;
            currIgnoreStop = ignoreStop;
        }

        

        /// <summary>
        /// Inverts honorStop into ignoreStop. For example, honorStop true becomes ignoreStop false,
        /// so the next non-continuing switch reports a stop.
        /// </summary>
        public static void AssignMediaElement(MediaElement meNew, bool continuingSession, bool honorStop, string desc)
        {
            //ignoreStop is in the opposite sense as honorStop, and is the input to the actual function.
            SetMediaElement(meNew, continuingSession, !honorStop, desc);
        }


        

        public static void AssignMediaElement(SmoothStreamingMediaElement ssmeNew, bool continuingSession, bool honorStop, string desc)
        {
            //ignoreStop is in the opposite sense as honorStop, and is the input to the actual function.
            SetMediaElement(ssmeNew, continuingSession, !honorStop, desc);
        }

        /// <summary>
        /// Same path as AssignMediaElement for a MediaElement.
        /// </summary>
        public static void AssignHLSMediaElement(MediaElement meNew, bool continuingSession, bool honorStop, string desc)
        {
            //ignoreStop is in the opposite sense as honorStop, and is the input to the actual function.
            SetMediaElement(meNew, continuingSession, !honorStop, desc);
        }


        /// <summary>
        /// Appends the assembly version and the escaped plugin URI as query values. A config URL
        /// without '?' gets '?version=V&amp;pluginpath=P', and one with a query already gets
        /// '&amp;version=V&amp;pluginpath=P'. The result goes to the plugin if it is loaded,
        /// otherwise to the local handler.
        /// </summary>
        public static void GetConfigPath(Uri configUrl)
        {
            //Add Version here	
            string version = ReflectionHelper.GetAssemblyVersion().ToString();
            string url = null;
            // _pluginUri is escaped as a query value, and is null if no load has run yet.
            string pPath = "&pluginpath=" + ((_pluginUri == null) ? "" : Uri.EscapeDataString(_pluginUri.ToString()));
            if (configUrl.ToString().Contains("?"))
            {
                url = configUrl.ToString() + "&version=" + version + pPath;
            }
            else
            {
                url = configUrl.ToString() + "?version=" + version + pPath;
            }
            // Only the local parameter is replaced; _configUri keeps the URL without the added
            // parameters.
            configUrl = new Uri(url);
            //Send to Plugin
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.GetConfigPath(configUrl);
            }
            else
            {
                _mediaAnalyticsHandler.GetConfigPath(configUrl);
            }

        }

        /// <summary>
        /// Returns null until the plugin is loaded. The local handler is not asked.
        /// </summary>
        public static string GetViewerId()
        {
            string viewerId = null;
            if (AnalyticsPlugin != null)
            {
                viewerId = AnalyticsPlugin.GetViewerId();
            }
            return viewerId;
        }

        /// <summary>
        /// Each ad event below is forwarded to the plugin once it exists, and to the local handler
        /// before that.
        /// </summary>
        public static void HandleAdLoaded(Dictionary<String, String> adObject)
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleAdLoaded(adObject);
            }
            else
            {
                _mediaAnalyticsHandler.HandleAdLoaded(adObject);
            }
        }

        /// <summary>
        /// A missing ad dictionary is passed on as null.
        /// </summary>
        public static void HandleAdStarted(Dictionary<String, String> adObject = null)
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleAdStarted(adObject);
            }
            else
            {
                _mediaAnalyticsHandler.HandleAdStarted(adObject);
            }
        }
        public static void HandleAdComplete()
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleAdComplete();
            }
            else
            {
                _mediaAnalyticsHandler.HandleAdComplete();
            }

        }

        public static void HandleAdStopped()
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleAdStopped();
            }
            else
            {
                _mediaAnalyticsHandler.HandleAdStopped();
            }
        }

        /// <summary>
        /// The optional reason dictionary is passed on as null when omitted.
        /// </summary>
        public static void HandleAdError(Dictionary<String, String> endReason = null)
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleAdError(endReason);
            }
            else
            {
                _mediaAnalyticsHandler.HandleAdError(endReason);
            }
        }

        public static void HandleAdFirstQuartile()
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleAdFirstQuartile();
            }
            else
            {
                _mediaAnalyticsHandler.HandleAdFirstQuartile();
            }
        }

        public static void HandleAdMidPoint()
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleAdMidPoint();
            }
            else
            {
                _mediaAnalyticsHandler.HandleAdMidPoint();
            }
        }

        public static void HandleAdThirdQuartile()
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleAdThirdQuartile();
            }
            else
            {
                _mediaAnalyticsHandler.HandleAdThirdQuartile();
            }
        }
        /// <summary>
        /// Runs when the config download finishes. On an error or an empty result it marks
        /// ConfigFailed and stops local tracking, and the plugin then never receives a
        /// configuration.
        /// </summary>
        private static void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // If error or nothing returned, fall back to defaults (comes after trackers, which is the default operation)
                if (e.Error != null || String.IsNullOrEmpty(e.Result))
                {
                    _mediaAnalyticsHandler.ConfigFailed = true;
                    _mediaAnalyticsHandler.StopAnalyticsTracking();
                    return;
                }

                // If the plugin is already wrapped, the configuration goes out here. Otherwise
                // PluginManager_PluginLoaded finds _configXml and sends it. Both checks run under
                // the same lock, so for one load only the second of the two to run sends it.
                lock (_asyncLock)
                {
                    _configXml = e.Result;
                    if (_maPlugin != null)
                    {
                        GetConfigPath(_configUri);
                        _maPlugin.LoadConfiguration(_configXml);
                    }
                }


            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Queues subject until the plugin exists. The Contains check keeps a subject from being
        /// replayed twice in maPlugin_ConfigurationLoaded.
        /// </summary>
        private static void CreateTracker(Object subject)
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.CreateTracker(subject);
            }
            else
            {
                if (!tempTrackerData.Contains(subject))
                {
                    tempTrackerData.Add(subject);
                }
            }
        }

        /// <summary>
        /// A null metric name or null data is ignored without any effect. For example,
        /// SetData("cdn", "A") then SetData("cdn", "B") before the plugin loads replays only "B".
        /// </summary>
        public static void SetData(string metricName, object data)
        {

            if (metricName == null || data == null)
            {
                return;
            }

            if (AnalyticsPlugin != null)
            {

                AnalyticsPlugin.SetData(metricName, data);
            }
            else
            {
                //Temp
                if (tempData.ContainsKey(metricName))
                {
                    tempData[metricName] = data;
                }
                else
                {
                    tempData.Add(metricName, data);
                }
            }
        }

        /// <summary>
        /// Forwards data to SetViewerId(object).
        /// </summary>
        public static void SetViewerId(string viewerId, object data)
        {
           SetViewerId(data);
        }
        /// <summary>
        /// A null value is replaced by "-" before it is stored. The same value is then set as both
        /// viewerId and viewerDiagnosticsId.
        /// </summary>
        public static void SetViewerId(object data)
        {
            if (data == null || data == (object)"")
            {
                data = "-";
            }		
            SetData("viewerId", data);
            SetViewerDiagnosticsId(data);
        }

        /// <summary>
        /// Uses the same "-" substitution as SetViewerId.
        /// </summary>
        public static void SetViewerDiagnosticsId(object data)
        {
            if (data == null || data == (object)"")
            {
                data = "-";
            }

            SetData("viewerDiagnosticsId", data);
        }

        /// <summary>
        /// Before the plugin loads, only the first five dictionaries are kept. For example, six
        /// calls keep calls one to five and replay them in that order.
        /// </summary>
        public static void SetAdData(Dictionary<String, String> nvPairs)
        {
            System.Console.WriteLine("in setAdData...");
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.SetAdData(nvPairs);
            }
            else
            {
                System.Console.WriteLine("AnalyticsPlugin not yet loaded...tempAdDataCount: " + tempAdDataCount);
                if (tempAdDataCount < TEMP_AD_DATA_MAX)
                {
                    tempAdData[tempAdDataCount] = nvPairs;
                    tempAdDataCount++;
                }
            }
        }

        /// <summary>
        /// Stored under the metric name "streamUrl", so it is buffered like any other SetData
        /// value.
        /// </summary>
        public static void SetUri(Object uri)
        {
            SetData("streamUrl", uri);
        }
        /// <summary>
        /// Stored under the metric name "cdn".
        /// </summary>
        public static void SetCDN(Object cdn)
        {
            SetData("cdn", cdn);
        }
        /// <summary>
        /// Goes to the plugin once it exists, otherwise to the local handler.
        /// </summary>
        public static void Seek(TimeSpan seekTo)
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.Seek(seekTo);
            }
            else
            {
                _mediaAnalyticsHandler.Seek(seekTo);
            }
        }

        /// <summary>
        /// After reporting the error, it forgets the current element: _mediaElement if that is set,
        /// otherwise _ssMediaElement. The next SetMediaElement therefore treats the session as new.
        /// </summary>
        public static void HandleError(String errorMesg)
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.HandleError(errorMesg);
            }
            else
            {
                _mediaAnalyticsHandler.HandleError(errorMesg);
            }

            if (_mediaElement != null)
            {
                _mediaElement = null;
            }
            else if (_ssMediaElement != null)
            {
                _ssMediaElement = null;
            }
        }


        /// <summary>
        /// Forgets the current element in the same order as HandleError, so the following Set call
        /// skips the stop, remove and switch steps for it.
        /// </summary>
        public static void StreamPlayoutStopped(String endReason)
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.StreamPlayoutStopped(endReason);
            }
            else
            {
                _mediaAnalyticsHandler.StreamPlayoutStopped(endReason);
            }

            if (_mediaElement != null)
            {
                _mediaElement = null;
            }
            else if (_ssMediaElement != null)
            {
                _ssMediaElement = null;
            }
        }

        /// <summary>
        /// Only the plugin is told about closing. Before the plugin loads, this does nothing.
        /// </summary>
        public static void OnBeforeUnload()
        {
            if (AnalyticsPlugin != null)
            {
                AnalyticsPlugin.Closing();
            }
        }

        

        /// <summary>
        /// A null args value means the load failed. The local handler is then flagged and its
        /// tracking stopped, and AnalyticsPlugin stays null.
        /// </summary>
        private static void PluginManager_PluginLoaded(object sender, PluginEventArgs args)
        {
            if (args == null)
            {
                Debug.WriteLine("Plugin Load Failed");
                _mediaAnalyticsHandler.PluginFailed = true;
                _mediaAnalyticsHandler.StopAnalyticsTracking();
                return;
            }
            Debug.WriteLine("Plugin Loaded Succeeded");
            string plugin_str = args.Plugin.GetType().ToString();
           
            MediaAnalyticsAssembly = args.Assembly;

            // Each type is looked up by its full name in the plugin assembly and given to the
            // local handler. Assembly.GetType returns null for a name it does not find.
            Type type = MediaAnalyticsAssembly.GetType("com.Lorvetec.Analytics.TrackerEvent");
            _mediaAnalyticsHandler.TrackerEventType = type;

            type = MediaAnalyticsAssembly.GetType("com.Lorvetec.Analytics.MediaStateEvent");
            _mediaAnalyticsHandler.MediaStateEventType = type;

            type = MediaAnalyticsAssembly.GetType("com.Lorvetec.Analytics.Bitrate");
            _mediaAnalyticsHandler.BitrateType = type;

            type = MediaAnalyticsAssembly.GetType("com.Lorvetec.Analytics.EventType");
            _mediaAnalyticsHandler.EventTypeType = type;

            type = MediaAnalyticsAssembly.GetType("com.Lorvetec.Analytics.DataRequestEventArgs");
            _mediaAnalyticsHandler.DataRequestEventArgsType = type;

            try
            {
                // Wrapping, subscribing and the configuration check share _asyncLock with
                // wc_DownloadStringCompleted.
                lock (_asyncLock)
                {
                    MAPluginWrapper maPlugin2 = new MAPluginWrapper(args.Plugin);

                    if (maPlugin2 != null)
                    {
                        
                        _maPlugin = maPlugin2;
                        maPlugin2.ConfigurationLoaded += new EventHandler(maPlugin_ConfigurationLoaded);
                        maPlugin2.StreamEnded += new EventHandler(maPlugin_StreamEnded);
                        maPlugin2.DataRequest += new EventHandler<DataRequestEventArgs>(maPlugin_DataRequest);
                        // The configuration is sent only if the download has already stored XML
                        // and has not been marked failed. Otherwise the later download handler
                        // sends it.
                        if (_configXml != null && (_mediaAnalyticsHandler.ConfigFailed == false))
                        {
                            GetConfigPath(_configUri);
                            maPlugin2.LoadConfiguration(_configXml);
                        }
                    }
                }
				
            }
            catch (Exception e2)
            {
                string random = e2.StackTrace;
                Debug.WriteLine("Caught Exception : " + e2.StackTrace);
            }
        }

        /// <summary>
        /// Public so that outside code can attach it. If the local handler is already null, the
        /// handover has taken place and this returns.
        /// </summary>
        public static void maPlugin_SLineSent(object sender, EventArgs e)
        {
            Debug.WriteLine("maPlugin_SLineSent:_mediaAnalyticsHandler : " + _mediaAnalyticsHandler);
            if (_mediaAnalyticsHandler == null)
            {

                return;
            }
            try
            {
                //New code changes for calling functions after plugin is initialized.  
                _mediaAnalyticsHandler.callFunctions(AnalyticsPlugin);

                if (_mediaAnalyticsHandler.pollingTimer.IsEnabled)
                {
                    _mediaAnalyticsHandler.pollingTimer.Stop();
                }
                _mediaAnalyticsHandler.updateAverages(AnalyticsPlugin);
                _mediaAnalyticsHandler.unHookMediaElement();
                // From here on, the routing in SetMediaElement and SetSmoothStreamingMediaElement
                // sends calls to AnalyticsPlugin.
                _mediaAnalyticsHandler = null;

                Debug.WriteLine("Finishing the static part....");
                if (ConfigurationLoaded != null)
                {
                    ConfigurationLoaded(AnalyticsPlugin, e);
                }
            } catch (Exception ex)
            {
                Debug.WriteLine("Exception in maPlugin_SLineSent : " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Removes the tracker for the current element through the plugin if it is loaded,
        /// otherwise through the local handler. The smooth-streaming element is checked first here,
        /// the reverse of the Set methods' order.
        /// </summary>
        private static void maPlugin_StreamEnded(object sender, EventArgs e)
        {

            Debug.WriteLine("Static Plugin: Stream Ended");

            if (AnalyticsPlugin != null)
            {

                if (_ssMediaElement != null)
                {
                    AnalyticsPlugin.RemoveTracker(_ssMediaElement);
                    _ssMediaElement = null;
                }
                else if (_mediaElement != null)
                {
                    AnalyticsPlugin.RemoveTracker(_mediaElement);
                    _mediaElement = null;
                }
            }
            else if (_ssMediaElement != null)
            {
               
                _mediaAnalyticsHandler.RemoveTracker(_ssMediaElement);
                _ssMediaElement = null;
            }
            else if (_mediaElement != null)
            {
                _mediaAnalyticsHandler.RemoveTracker(_mediaElement);
                _mediaElement = null;
            }

            if (StreamEnded != null)
            {
                StreamEnded(AnalyticsPlugin, e);
            }
        }


        /// <summary>
        /// Reports the time since loadStartTime, then replays every buffered metric, ad dictionary
        /// and tracker subject into the plugin.
        /// </summary>
        private static void maPlugin_ConfigurationLoaded(object sender, EventArgs e)
        {

            Debug.WriteLine("maPlugin_ConfigurationLoaded");
            AnalyticsPlugin.SetLoadTime(DateTime.Now - loadStartTime);

            // Copy data from Temp_Data -> maPlugin
            foreach (string key in tempData.Keys)
            {
                AnalyticsPlugin.SetData(key, tempData[key]);
            }
			
            //copy data from Temp_AdData -> maPlugin
            for (int i = 0; i < tempAdDataCount; i++)
            {
                AnalyticsPlugin.SetAdData(tempAdData[i]);
            }
            foreach (Object subject in tempTrackerData)
            {
                AnalyticsPlugin.CreateTracker(subject);
            }
            // If the local handler was already retired, trackers for the current elements are
            // created directly on the plugin.
            if (_mediaAnalyticsHandler == null)
            {
                if (_mediaElement != null)
                {
                    AnalyticsPlugin.CreateTracker(_mediaElement);
                }
                if (_ssMediaElement != null)
                {
                    AnalyticsPlugin.CreateTracker(_ssMediaElement);
                }
            }
            else
            {
                _mediaAnalyticsHandler.callFunctions(AnalyticsPlugin);

                //use new SLine callback  and keep calling the functions...
                //-if SLine callback is not added than fall back to old method and unload the plugin.
                lock (SLineCallbackLock)
                {
                    // With the SLine callback flag set, this returns early. The handler stays
                    // active and ConfigurationLoaded is raised later from maPlugin_SLineSent.
                    if (SLineCallBackAdded)
                    {
                        Debug.WriteLine("ConfigurationLoaded:SLine callback is set");
                        return;
                    }
                }
                // Fallback handover when no SLine callback is registered: stop polling, pass
                // averages to the plugin, unhook, retire the handler, then raise
                // ConfigurationLoaded.
                if (_mediaAnalyticsHandler.pollingTimer.IsEnabled)
                {
                    _mediaAnalyticsHandler.pollingTimer.Stop();
                }
                _mediaAnalyticsHandler.updateAverages(AnalyticsPlugin);
                _mediaAnalyticsHandler.unHookMediaElement();
                _mediaAnalyticsHandler = null;
                if (ConfigurationLoaded != null)
                {
                    ConfigurationLoaded(AnalyticsPlugin, e);
                }

            }
			
        }

        /// <summary>
        /// Relays plugin data requests to OnDataRequest subscribers, using AnalyticsPlugin as the
        /// sender. A null args value is not relayed.
        /// </summary>
        private static void maPlugin_DataRequest(object sender, DataRequestEventArgs e)
        {
            if (e != null)
            {

                if (OnDataRequest != null)
                {
                    OnDataRequest(AnalyticsPlugin, e);
                }
            }
        }
    }

}
