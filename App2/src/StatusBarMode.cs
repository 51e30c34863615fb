namespace App2
{
    /// <summary>
    /// The shared code names the modes by screen, the platform code by theme; each screen name is
    /// the theme it shows.
    /// </summary>
    public enum StatusBarMode
    {
        StartFreja,
        InVideo,
        InFreja,
        InAgent,
        Login = StartFreja,
        Default = InFreja,
        HomeowGrey = InFreja,
        Video = InVideo,
        Agent = InAgent,
        Session = InAgent,
    }
}
