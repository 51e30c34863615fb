namespace App2
{
    /// <summary>
    /// The base URL of the files packaged with the app, for local HTML.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
