/*
 * Carries a login method's numeric ID, session type, display name and other-device flag.
 */
namespace App2.Views
{
    internal class LoginMethodJson
    {
        public int LoginMethodID { get; set; }
        public int LoginSessionType { get; set; }
        public bool IsOtherDevice { get; set; }
        public string Name { get; set; }
    }
}
