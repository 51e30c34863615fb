// The start: MainActivity shows the login page; the login box takes taps and long presses
// through its renderer; a link reaches App.OpenPageFromUrl.
using Xunit;

namespace App2.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstScreenIsTheLoginPage()
        {
            var screen = Phone.Screen();
            Assert.StartsWith("== LoginPage ==", screen);
            Assert.Contains("Logga in med BankID (Lokal)", screen);
        }

        [Fact]
        public void TapOnLoginBoxStartsLogin()
        {
            Phone.Tap("boxViewWithLongPressGesture");
            Assert.Contains("BankID kommer att startas automatiskt", Phone.Screen());
            Phone.Wait(3);  // the login ends here, not in the next test's app
        }

        [Fact]
        public void ThirdLongPressShowsServerPickerAndPickChoosesServer()
        {
            Phone.Hold("boxViewWithLongPressGesture");
            Phone.Hold("boxViewWithLongPressGesture");
            Assert.DoesNotContain("Välj App-läge", Phone.Screen());
            Phone.Hold("boxViewWithLongPressGesture");
            Assert.Contains("serverSelectPicker (Välj App-läge)", Phone.Screen());

            Phone.Pick("serverSelectPicker", "Lokal");
            var screen = Phone.Screen();
            Assert.DoesNotContain("Välj App-läge", screen);  // the app reconnected to the chosen server
            Assert.Contains("Logga in med BankID (Lokal)", screen);
        }

        [Fact]
        public void LinkOpenedBeforeLoginOpensItsPageAfterLogin()
        {
            Phone.Open("https://service.example/go/unit/1");
            LoginOnThisDevice();
            Assert.StartsWith("== Vårdcentralen Centrum ==", Phone.Screen());
        }
    }
}
