/*
 * Carries no data; raising the event is the whole message.
 */
using System;

namespace App2
{
    public class ForceMuteEventArgs : EventArgs
    {
        public ForceMuteEventArgs()
        {
        }
    }
}
