namespace App2.Dependensies
{
    /// <summary>
    /// Starts listening for the one-time-code SMS addressed to this app.
    /// </summary>
    public interface IListenToSmsRetriever
    {
        void ListenToSmsRetriever();
    }
}
