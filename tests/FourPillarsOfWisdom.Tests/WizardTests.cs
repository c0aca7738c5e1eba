/*
 * Drives the new-horoscope wizard that the New menu item opens, then checks what reaches the
 * storage file, the horoscope list and the Four Pillars page. Each test registers a handler for
 * the wizard's title before clicking the menu item. The handler steps through the pages with the
 * helper methods, which press the wizard's own Next and Back buttons. The checks after the click
 * read the results of the finished or cancelled wizard. Keys are typed through Control's protected
 * handlers, and a link click is raised through LinkLabel's handler, so the wizard's own event code
 * runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FourPillarsOfWisdom.Tests
{
    /// <summary>
    /// The new-horoscope wizard as the main window opens it.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// WhenShown uses this title to catch the wizard when it opens.
        /// </summary>
        internal const string WizardTitle = "New Horoscope Wizard";

        internal static void Next(Form wizard)
        {
            MainWindow.Find<Button>(wizard, "m_NextButton").PerformClick();
        }

        internal static void Back(Form wizard)
        {
            MainWindow.Find<Button>(wizard, "m_BackButton").PerformClick();
        }

        /// <summary>
        /// From the welcome page to the place page.
        /// </summary>
        internal static void EnterNames(Form wizard, string divinationName)
        {
            // Moves from the welcome page to the names page before filling it in.
            Next(wizard);
            MainWindow.Find<TextBox>(wizard, "m_DivinationNameTextBox").Text = divinationName;
            MainWindow.Find<TextBox>(wizard, "m_FirstNameTextBox").Text = "Ann";
            MainWindow.Find<TextBox>(wizard, "m_LastNameTextBox").Text = "Lee";
            MainWindow.Find<RadioButton>(wizard, "m_FemaleRadioButton").Checked = true;
            Next(wizard);
        }

        /// <summary>
        /// From the time of birth page through Finish.
        /// </summary>
        internal static void EnterBirthAndFinish(Form wizard, DateTime birth, string timeZone)
        {
            MainWindow.Find<DateTimePicker>(wizard, "m_BirthDateTimePicker").Value = birth;
            MainWindow.Find<ListBox>(wizard, "m_TimezoneListBox").SelectedItem = timeZone;
            Next(wizard);
            // The first click leaves the time-of-birth page, and the second goes through Finish,
            // so the horoscope is stored once this returns.
            Next(wizard);
        }

        internal static void CreateFromList(Form wizard, string divinationName, string country, string place, DateTime birth, string timeZone)
        {
            EnterNames(wizard, divinationName);
            MainWindow.Find<ComboBox>(wizard, "m_SelectCountryComboBox").SelectedItem = country;
            foreach (ListViewItem item in MainWindow.Find<ListView>(wizard, "m_PlacesListView").Items)
            {
                // Every item is set, so any earlier selection is cleared and only the named place
                // stays selected.
                item.Selected = item.Text == place;
            }
            Next(wizard);
            EnterBirthAndFinish(wizard, birth, timeZone);
        }

        [Fact]
        public void HoroscopeWithAPlaceFromTheListIsStoredListedAndShown()
        {
            using (MainWindow window = MainWindow.Start())
            {
                // The handler is registered before the click that opens the wizard, because the
                // wizard is driven from inside it and the checks after the click read what it
                // stored.
                MainWindow.WhenShown(WizardTitle, delegate(Form wizard)
                {
                    CreateFromList(wizard, "Ann", "Australia", "Sydney", new DateTime(1990, 1, 3, 8, 0, 0), "Australia/Sydney");
                });
                window.Click("m_NewMenuItem");

                string storage = File.ReadAllText(window.StorageFile);
                Assert.Contains("<DivinationName>Ann</DivinationName>", storage);
                Assert.Contains("<Place>Sydney</Place>", storage);
                // The coordinates and hemispheres come from the Sydney entry in the place list,
                // not from typed values.
                Assert.Contains("<LongitudeDegrees>151</LongitudeDegrees>", storage);
                Assert.Contains("<LatitudeHemisphere>Southern</LatitudeHemisphere>", storage);
                // Index 0 holds the sample horoscope, so the new one comes next.
                Assert.Equal("Ann", window.Horoscopes[1].Text);
                string page = window.Page("m_FourPillarsBrowser");
                Assert.Contains("Four Pillars: Ann", page);
                Assert.Contains("151&deg; 12' E S", page);

                // After the restart the list is rebuilt from the file: the sample plus the new
                // horoscope.
                window.Restart();
                Assert.Equal(2, window.Horoscopes.Count);
            }
        }

        [Fact]
        public void PlaceNotInListTakesDigitsOnlyAndKeepsEntriesOnBackAndNext()
        {
            using (MainWindow window = MainWindow.Start())
            {
                MainWindow.WhenShown(WizardTitle, delegate(Form wizard)
                {
                    EnterNames(wizard, "Own place");
                    // The places list opens with a place already selected, which is cleared before
                    // switching to a typed place.
                    MainWindow.Find<ListView>(wizard, "m_PlacesListView").SelectedItems[0].Selected = false;
                    MainWindow.Find<CheckBox>(wizard, "m_PlaceNotInListCheckBox").Checked = true;
                    Next(wizard);
                    Button next = MainWindow.Find<Button>(wizard, "m_NextButton");
                    TextBox degrees = MainWindow.Find<TextBox>(wizard, "m_DegreesTextBox");
                    Assert.True(next.Enabled);
                    degrees.Text = string.Empty;
                    // An empty degrees box turns Next off.
                    Assert.False(next.Enabled);
                    Back(wizard);
                    // Back and then Next returns to the coordinates page with the same controls,
                    // which are still held in next and degrees.
                    Next(wizard);
                    Assert.True(Type(degrees, Keys.A, 'a'));
                    Assert.True(Type(degrees, Keys.D1 | Keys.Shift, '!'));
                    // Letters and shifted symbols are refused, and plain digits get through.
                    Assert.False(Type(degrees, Keys.D1, '1'));
                    degrees.Text = "12";
                    MainWindow.Find<TextBox>(wizard, "m_MinutesTextBox").Text = "30";
                    MainWindow.Find<TextBox>(wizard, "m_PlaceOfBirthNameTextBox").Text = "Smalltown";
                    MainWindow.Find<ComboBox>(wizard, "m_WestOrEastComboBox").SelectedIndex = 1;
                    // Index 1 in each box stores Eastern and Southern, as the XML check below
                    // shows.
                    MainWindow.Find<ComboBox>(wizard, "m_NorthOrSouthComboBox").SelectedIndex = 1;
                    Next(wizard);
                    // Going forward and back again must keep every entry on the page.
                    Back(wizard);
                    Assert.Equal("12", degrees.Text);
                    Assert.Equal("Smalltown", MainWindow.Find<TextBox>(wizard, "m_PlaceOfBirthNameTextBox").Text);
                    Assert.Equal(1, MainWindow.Find<ComboBox>(wizard, "m_NorthOrSouthComboBox").SelectedIndex);
                    Next(wizard);
                    EnterBirthAndFinish(wizard, new DateTime(1969, 7, 20, 20, 17, 0), "America/Sao_Paulo");
                });
                window.Click("m_NewMenuItem");

                // Carriage returns are removed so the multi-line expectation matches whatever line
                // ending the file uses.
                string storage = File.ReadAllText(window.StorageFile).Replace("\r", "");
                Assert.Contains("<Place>Smalltown</Place>", storage);
                // Also checks the order of the elements and their four-space indent.
                Assert.Contains("<LongitudeDegrees>12</LongitudeDegrees>\n    <LongitudeMinutes>30</LongitudeMinutes>\n    <LongitudeHemisphere>Eastern</LongitudeHemisphere>\n    <LatitudeHemisphere>Southern</LatitudeHemisphere>", storage);
                Assert.Contains("12&deg; 30' E S", window.Page("m_FourPillarsBrowser"));
            }
        }

        /// <summary>
        /// Sends one key to the box as the keyboard does; true when the box refuses the character.
        /// </summary>
        private static bool Type(TextBox box, Keys key, char character)
        {
            // The handlers are protected, so reflection calls them in the order a real key press
            // raises them.
            MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            KeyPressEventArgs press = new KeyPressEventArgs(character);
            onKeyDown.Invoke(box, new object[] { new KeyEventArgs(key) });
            onKeyPress.Invoke(box, new object[] { press });
            // The box refuses the character by setting Handled in its key press handler.
            return press.Handled;
        }

        [Fact]
        public void StoredNameIsRefusedAndCancelLeavesStorageAsItWas()
        {
            using (MainWindow window = MainWindow.Start())
            {
                string before = File.ReadAllText(window.StorageFile);
                // Starts at -1, so the assert below also fails if the handler never runs.
                int page = -1;
                MainWindow.WhenShown(WizardTitle, delegate(Form wizard)
                {
                    // Set up before the names are entered, because pressing Next with the already
                    // stored name "Sample" is expected to raise a message with this title.
                    MainWindow.ConfirmMessage("New Divination Wizard");
                    EnterNames(wizard, "Sample");
                    // Index 1 is the names page, so the wizard stayed there after the refusal.
                    page = MainWindow.Find<TabControl>(wizard, "m_WizardPages").SelectedIndex;
                    MainWindow.Find<Button>(wizard, "m_CancelButton").PerformClick();
                });
                window.Click("m_NewMenuItem");

                Assert.Equal(1, page);
                // Cancelling must leave the file exactly as it was, and only the sample is listed.
                Assert.Equal(before, File.ReadAllText(window.StorageFile));
                Assert.Single(window.Horoscopes);
            }
        }

        [Fact]
        public void MapLinkOpensTheMapInTheBrowser()
        {
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the first folder that contains
            // stubs/xdg-open.
            while (!File.Exists(Path.Combine(stubs, "stubs", "xdg-open")))
            {
                stubs = Path.GetDirectoryName(stubs);
            }
            string log = Path.GetTempFileName();
            // The stubs folder goes first in PATH, so the stub xdg-open is found before any other.
            // Both variables stay set in the process after this test.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            using (MainWindow window = MainWindow.Start())
            {
                MainWindow.WhenShown(WizardTitle, delegate(Form wizard)
                {
                    EnterNames(wizard, "Map");
                    MainWindow.Find<CheckBox>(wizard, "m_PlaceNotInListCheckBox").Checked = true;
                    Next(wizard);
                    LinkLabel link = MainWindow.Find<LinkLabel>(wizard, "goToGoogleEarth");
                    // Raises LinkClicked through the protected handler for the label's first link,
                    // as a mouse click would.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                    // Closes the wizard without finishing it, so nothing is stored.
                    wizard.Close();
                });
                window.Click("m_NewMenuItem");
            }
            // The map is opened in another process, which may write its log after the click
            // returns, so this polls every 100 ms for up to about 10 seconds.
            for (int i = 0; i < 100 && File.ReadAllText(log).Length == 0; i++)
            {
                Thread.Sleep(100);
            }
            // Trim removes the line ending the stub writes after the address.
            Assert.Equal("http://maps.google.com", File.ReadAllText(log).Trim());
        }
    }
}
