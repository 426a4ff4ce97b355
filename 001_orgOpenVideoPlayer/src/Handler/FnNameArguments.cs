namespace org.OpenVideoPlayer.Handler
{
    /// <summary>
    /// One queued plug-in call: its name, and its arguments with their count.
    /// </summary>
    public class FnNameArguments
    {
        public string name;

        public int argc;

        public object[] argv;
    }
}
