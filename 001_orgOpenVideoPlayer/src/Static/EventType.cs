namespace com.Lorvetec.Analytics.Static
{
    /// <summary>
    /// The kinds of media state event. The plug-in's own EventType has the same member names, which
    /// is how queued events are converted to it.
    /// </summary>
    public enum EventType
    {
        Unknown,
        Connect,
        Buffer,
        BufferAfterSeek,
        Play,
        ClipPlay,
        Pause,
        Seek,
        Error,
        End,
        TransitionConnect,
        TransitionBuffer
    }
}
