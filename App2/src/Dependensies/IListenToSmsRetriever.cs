namespace App2.Dependensies
{
    /// <summary>
    /// The platform's listener for the one-time-code SMS addressed to this app.
    /// </summary>
    public interface IListenToSmsRetriever
    {
    }
}
