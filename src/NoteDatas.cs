namespace NoteDatas
{
    /// <summary>
    /// Playback state raised as an int through the play status GameEvent. The directors'
    /// OnPlayStatusChanged read the numbers, so the values are fixed: Play = 0, Pause = 1, Stop = 2.
    /// </summary>
    public enum PlayStatus
    {
        Play = 0,
        Pause = 1,
        Stop = 2,
    }
}
