// The program as it joins itself: the backend stand-in in-process on a free loopback port, a fresh
// phone for each test, and the app started through the host as its main starts it. Forms is
// process-global, so the tests run one at a time in one collection.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using StandIn;
using Xunit;

namespace App2.Tests
{
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    [Collection("App")]
    public abstract class AppTest : IDisposable
    {
        protected readonly WebApplication Backend;
        protected readonly Touchscreen Phone;
        private readonly string phoneData = Path.Combine(Path.GetTempPath(), "app2-tests", Guid.NewGuid().ToString("N"));

        protected AppTest()
        {
            Backend = global::Backend.Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
            // Off the phone's main thread, whose loop runs only while the touchscreen pumps it.
            Task.Run(() => Backend.StartAsync()).GetAwaiter().GetResult();
            Phone = AndroidHost.Program.Start(new[] { "--backend", Backend.Urls.First() + "/", "--eid", "198001012387", "--phone-data", phoneData });
            Phone.Answer("OK");  // the position notice every start shows
        }

        /// <summary>Logs in with BankID on this device, where the phone's e-ID app holds Anna Andersson.</summary>
        protected void LoginOnThisDevice()
        {
            Phone.Tap("boxViewWithLongPressGesture");
            Phone.Wait(3);
        }

        /// <summary>Runs app code on the phone's main thread until it and what it started are done.</summary>
        protected static T OnPhone<T>(Func<Task<T>> work)
        {
            MainLoop.Attach();
            var task = work();
            for (int i = 0; i < 300 && !task.IsCompleted; i++)
            {
                MainLoop.Run(TimeSpan.FromMilliseconds(100));
            }
            MainLoop.RunUntilIdle();
            return task.GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            Task.Run(() => Backend.StopAsync()).GetAwaiter().GetResult();
            Directory.Delete(phoneData, true);
        }
    }
}
