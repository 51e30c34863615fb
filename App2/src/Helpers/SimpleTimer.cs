using System;
using Xamarin.Forms;

namespace App2.Helpers
{
    /// <summary>
    /// Runs an action every interval on Device.StartTimer between Start and Stop. A Stop followed
    /// by a Start does not revive the earlier run, so the action never runs twice per interval.
    /// </summary>
    public class SimpleTimer
    {
        private readonly TimeSpan _interval;
        private readonly Action _action;
        private object _run;

        public SimpleTimer(TimeSpan interval, Action action)
        {
            _interval = interval;
            _action = action;
        }

        public void Start()
        {
            if (_run != null)
            {
                return;
            }

            var run = new object();
            _run = run;
            Device.StartTimer(_interval, () =>
            {
                if (_run != run)
                {
                    return false;
                }

                _action();
                return _run == run;
            });
        }

        public void Stop()
        {
            _run = null;
        }
    }
}
