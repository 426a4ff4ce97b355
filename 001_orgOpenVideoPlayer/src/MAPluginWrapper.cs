using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using org.OpenVideoPlayer.Util;

namespace org.OpenVideoPlayer
{
    /// <summary>
    /// Wraps the analytics plug-in, an object of an assembly loaded at run time. Each call is passed
    /// on to the plug-in's public method of the same name, and the plug-in's events are raised
    /// again here with the wrapper as the sender.
    /// </summary>
    public class MAPluginWrapper
    {
        private readonly object plugin;

        public MAPluginWrapper(object plugin)
        {
            this.plugin = plugin;
            Hook("ConfigurationLoaded", new EventHandler(plugin_ConfigurationLoaded));
            Hook("StreamEnded", new EventHandler(plugin_StreamEnded));
            Hook("DataRequest", new EventHandler(plugin_DataRequest));
            // With the S-line callback hooked, the hand-over waits for it (see
            // MediaAnalyticsHelper.maPlugin_ConfigurationLoaded).
            lock (MediaAnalyticsHelper.SLineCallbackLock)
            {
                if (Hook("SLineSent", new EventHandler(MediaAnalyticsHelper.maPlugin_SLineSent)))
                {
                    MediaAnalyticsHelper.SLineCallBackAdded = true;
                }
            }
        }

        public event EventHandler ConfigurationLoaded;

        public event EventHandler StreamEnded;

        public event EventHandler<DataRequestEventArgs> DataRequest;

        /// <summary>
        /// The plug-in's trackers, which receive the replayed per-tracker calls.
        /// </summary>
        public IList Trackers
        {
            get { return (IList)ReflectionHelper.GetValue(plugin, "Trackers"); }
        }

        public void CreateTracker(object subject, bool ignoreStop = false)
        {
            Call("CreateTracker", subject, ignoreStop);
        }

        public void RemoveTracker(object subject)
        {
            Call("RemoveTracker", subject);
        }

        public void SwitchTracker(object oldSubject, object newSubject, bool ignoreStop = false)
        {
            Call("SwitchTracker", oldSubject, newSubject, ignoreStop);
        }

        public void GetConfigPath(Uri configUrl)
        {
            Call("GetConfigPath", configUrl);
        }

        public void LoadConfiguration(string configXml)
        {
            Call("LoadConfiguration", configXml);
        }

        public void SetLoadTime(TimeSpan loadTime)
        {
            Call("SetLoadTime", loadTime);
        }

        public void SetData(string metricName, object data)
        {
            Call("SetData", metricName, data);
        }

        public void SetAdData(Dictionary<string, string> nvPairs)
        {
            Call("SetAdData", nvPairs);
        }

        public string GetViewerId()
        {
            return (string)Call("GetViewerId");
        }

        public void HandleAdLoaded(Dictionary<string, string> adObject)
        {
            Call("HandleAdLoaded", adObject);
        }

        public void HandleAdStarted(Dictionary<string, string> adObject = null)
        {
            Call("HandleAdStarted", adObject);
        }

        public void HandleAdComplete()
        {
            Call("HandleAdComplete");
        }

        public void HandleAdStopped()
        {
            Call("HandleAdStopped");
        }

        public void HandleAdError(Dictionary<string, string> endReason = null)
        {
            Call("HandleAdError", endReason);
        }

        public void HandleAdFirstQuartile()
        {
            Call("HandleAdFirstQuartile");
        }

        public void HandleAdMidPoint()
        {
            Call("HandleAdMidPoint");
        }

        public void HandleAdThirdQuartile()
        {
            Call("HandleAdThirdQuartile");
        }

        public void Seek(TimeSpan seekTo)
        {
            Call("Seek", seekTo);
        }

        public void HandleError(string errorMesg)
        {
            Call("HandleError", errorMesg);
        }

        public void StreamPlayoutStopped(string endReason)
        {
            Call("StreamPlayoutStopped", endReason);
        }

        public void Closing()
        {
            Call("Closing");
        }

        private object Call(string name, params object[] args)
        {
            MethodInfo method = plugin.GetType().GetMethods().First(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(plugin, args);
        }

        /// <summary>
        /// Hooks handler to the plug-in's event of that name; false when it has none.
        /// </summary>
        private bool Hook(string eventName, EventHandler handler)
        {
            EventInfo pluginEvent = plugin.GetType().GetEvent(eventName);
            if (pluginEvent == null)
            {
                return false;
            }
            pluginEvent.AddEventHandler(plugin, Delegate.CreateDelegate(pluginEvent.EventHandlerType, handler.Target, handler.Method));
            return true;
        }

        private void plugin_ConfigurationLoaded(object sender, EventArgs e)
        {
            if (ConfigurationLoaded != null)
            {
                ConfigurationLoaded(this, e);
            }
        }

        private void plugin_StreamEnded(object sender, EventArgs e)
        {
            if (StreamEnded != null)
            {
                StreamEnded(this, e);
            }
        }

        private void plugin_DataRequest(object sender, EventArgs e)
        {
            if (DataRequest != null)
            {
                DataRequest(this, new DataRequestEventArgs((string)ReflectionHelper.GetValue(e, "MetricName")));
            }
        }
    }
}
