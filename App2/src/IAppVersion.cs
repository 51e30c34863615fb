namespace App2
{
    /// <summary>
    /// The installed app's version name and build number, as the platform reports them.
    /// </summary>
    public interface IAppVersion
    {
        string GetVersion();
        string GetBuild();
    }
}
