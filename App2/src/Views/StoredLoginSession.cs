/*
 * Holds a login session's string ID together with its integer type.
 */
namespace App2.Views
{
    internal class StoredLoginSession
    {
        public string loginSessionId { get; set; }
        public int loginSessionType { get; set; }
    }
}
