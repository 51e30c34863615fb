// Login: on this device and on another, a refused personal number, and logout when the
// backend answers NotLoggedIn.
using Backend;
using Xunit;

namespace App2.Tests
{
    public class LoginTests : AppTest
    {
        /// <summary>
        /// The tab row as Phone.Screen prints it after login, with Sök vård bracketed.
        /// </summary>
        private const string TabBar = "tabs: [Sök vård] | Enheter | Ärenden | Profil";

        [Fact]
        public void LoginOnThisDeviceLandsOnTabBar()
        {
            LoginOnThisDevice();
            Assert.Contains(TabBar, Phone.Screen());
        }

        [Fact]
        public void LoginOnAnotherDeviceLandsOnTabBar()
        {
            Phone.Tap("Välj inloggningsmetod");
            Phone.Tap("Mobilt BankID På annan enhet");
            // The personal number is typed with its dash. Wait gives the login on the other device
            // time to finish.
            Phone.Type("pnrEntry", "19800101-2387");
            Phone.Tap("btnLoginPnr");
            Phone.Wait(5);
            Assert.Contains(TabBar, Phone.Screen());
        }

        [Fact]
        public void MissingPersonalNumberIsRefused()
        {
            Phone.Tap("Välj inloggningsmetod");
            Phone.Tap("Mobilt BankID På annan enhet");
            // Tapping the login button with an empty number is refused with "Personnummer saknas".
            Phone.Tap("btnLoginPnr");
            Assert.Contains("Personnummer saknas", Phone.Screen());
        }

        [Fact]
        public void NotLoggedInAnswerReturnsToLoginPage()
        {
            LoginOnThisDevice();
            var state = Backend.GetState();
            lock (state)
            {
                state.LoginSessions.Clear();  // the session ended at the server
            }
            // Opening the issue link needs the backend, which now answers NotLoggedIn. That answer
            // raises the logout alert, and OK leads back to the login page.
            Phone.Open("https://service.example/go/issue/1");
            Assert.Contains("Du har blivit utloggad", Phone.Screen());
            Phone.Answer("OK");
            var screen = Phone.Screen();
            Assert.StartsWith("== LoginPage ==", screen);
            Assert.Contains("Logga in med BankID (Lokal)", screen);
        }
    }
}
