using System.Collections;
using System.Collections.Generic;
using System.Windows.Media;

namespace com.Lorvetec.Analytics.Static
{
    /// <summary>
    /// One Bitrate for each stream type; the video, audio and script entries exist from the start.
    /// </summary>
    public class BitrateCollection : IEnumerable<KeyValuePair<MediaStreamType, Bitrate>>
    {
        private readonly Dictionary<MediaStreamType, Bitrate> bitrates = new Dictionary<MediaStreamType, Bitrate>
        {
            { MediaStreamType.Video, new Bitrate() },
            { MediaStreamType.Audio, new Bitrate() },
            { MediaStreamType.Script, new Bitrate() }
        };

        public Bitrate this[MediaStreamType streamType]
        {
            get { return bitrates[streamType]; }
            set { bitrates[streamType] = value; }
        }

        public IEnumerable<MediaStreamType> Keys
        {
            get { return bitrates.Keys; }
        }

        /// <summary>
        /// Takes the given values for one stream type.
        /// </summary>
        public void Combine(MediaStreamType streamType, Bitrate bitrate)
        {
            bitrates[streamType] = bitrate;
        }

        public IEnumerator<KeyValuePair<MediaStreamType, Bitrate>> GetEnumerator()
        {
            return bitrates.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
