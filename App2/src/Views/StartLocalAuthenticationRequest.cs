/*
 * Pairs an auto-start token string with an integer login session type.
 */
namespace App2.Views
{
    internal class StartLocalAuthenticationRequest
    {
        public string AutoStartToken { get; set; }
        public int LoginSessionType { get; set; }
    }
}
