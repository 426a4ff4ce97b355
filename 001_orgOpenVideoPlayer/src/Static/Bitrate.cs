namespace com.Lorvetec.Analytics.Static
{
    /// <summary>
    /// The bitrate of one stream at an event, and the one before it.
    /// </summary>
    public class Bitrate
    {
        public long Current { get; set; }

        public long Previous { get; set; }
    }
}
