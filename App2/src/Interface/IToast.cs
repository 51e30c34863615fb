/*
 * Platform contract that shows a long toast built from a push notification's data dictionary.
 */
using System.Collections.Generic;

namespace App2.Interface
{
    public interface IToast
    {
        void LongAlertFromPushData(IDictionary<string, object> data);
    }
}
