/*
 * Checks that each view's HTML page is fully filled in for the sample horoscope and shows the
 * expected values. Every test starts a main window, selects a view's tab where needed, picks a row
 * in that view's list if there is one, and then reads the page from the named browser control.
 * AssertFilled runs first on each page, so a template placeholder left in the text fails the test
 * before any content check.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace FourPillarsOfWisdom.Tests
{
    /// <summary>
    /// Each view's page, filled from the sample horoscope (London, 20 May 1983 11:15, male).
    /// </summary>
    public class PageTests
    {
        /// <summary>
        /// Fails when any text of the form "[name]" is left on the page: a lowercase letter and
        /// then lowercase letters, digits or underscores inside square brackets. "[first_name]"
        /// matches, but "bg.xValues[43]" does not, because the bracket starts with a digit.
        /// </summary>
        private static void AssertFilled(string page)
        {
            Assert.DoesNotMatch(new Regex(@"\[[a-z][a-z_0-9]*\]"), page);
        }

        [Fact]
        public void FourPillarsPage()
        {
            // The window is disposed when the block ends, even when an assert fails.
            using (MainWindow window = MainWindow.Start())
            {
                // No tab is selected first, so this page is read from the view the window opens
                // on.
                string page = window.Page("m_FourPillarsBrowser");
                AssertFilled(page);
                Assert.Contains("John Smith", page);
                // The page text is HTML, so the degree sign appears as the &deg; entity.
                Assert.Contains("0&deg; 7' W N", page);
                Assert.Contains("05/20/1983 10:19:00", page);
                Assert.Contains("Summer Begins", page);
                Assert.Contains("2 1 6", page);
                Assert.Contains("44: Coming to Meet", page);
                Assert.Contains("bg.xValues[43] = [", page);
            }
        }

        [Fact]
        public void PreHeavenPageHasTheInnerHexagram()
        {
            using (MainWindow window = MainWindow.Start())
            {
                // The tab must be selected before its browser is read.
                window.SelectTab(PillarsUseCases.Visualization.PreHeavenHexagram);
                string page = window.Page("m_PreHeavenBrowser");
                AssertFilled(page);
                Assert.Contains("44: Coming to Meet", page);
                Assert.Contains("1 - 6", page);
                Assert.Contains("1: The Creative", page);
                Assert.Contains("broken_line_control.jpg", page);
            }
        }

        [Fact]
        public void LaterHeavenPageHasBothLineRanges()
        {
            using (MainWindow window = MainWindow.Start())
            {
                window.SelectTab(PillarsUseCases.Visualization.LaterHeavenHexagram);
                string page = window.Page("m_LaterHeavenBrowser");
                AssertFilled(page);
                Assert.Contains("1: The Creative", page);
                Assert.Contains("1 - 6", page);
                Assert.Contains("52 - 60", page);
            }
        }

        [Fact]
        public void StarYearPageShowsTheChosenYear()
        {
            using (MainWindow window = MainWindow.Start())
            {
                window.SelectTab(PillarsUseCases.Visualization.StarYear);
                ListView years = window.Get<ListView>("m_StarYearsListView");
                // The list size and the row index of 2000 are both asserted, so a change in the
                // year range fails this test here first.
                Assert.Equal(105, years.Items.Count);
                ListViewItem year2000 = years.Items[17];
                Assert.Equal("2000", year2000.Text);
                year2000.Selected = true;
                string page = window.Page("m_StarYearBrowser");
                AssertFilled(page);
                Assert.Contains("2000", page);
                // The page must show the chosen row's third and fourth columns joined by ": ".
                Assert.Contains(year2000.SubItems[2].Text + ": " + year2000.SubItems[3].Text, page);
            }
        }

        [Fact]
        public void StarDatePageShowsTheDaysAndMarksToday()
        {
            using (MainWindow window = MainWindow.Start())
            {
                window.SelectTab(PillarsUseCases.Visualization.StarDate);
                string page = window.Page("m_StarDateBrowser");
                AssertFilled(page);
                // Both sides use the current culture's long date format, so this holds in any
                // locale.
                Assert.Contains(DateTime.Today.ToLongDateString() + " " + DateTime.Today.DayOfWeek + ". Today.", page);
                // The date picker opens on today.
                Assert.Equal(DateTime.Today.Date, window.Get<DateTimePicker>("m_StarDatePicker").Value.Date);

                ListView dailyCycles = window.Get<ListView>("m_StarDatesListView");
                ListViewItem firstCycle = dailyCycles.Items[0];
                // Selecting a cycle reloads the page, so it is read again afterwards.
                firstCycle.Selected = true;
                page = window.Page("m_StarDateBrowser");
                // The row's Tag holds the cycle's first day as a DateTime.
                DateTime begin = (DateTime)firstCycle.Tag;
                Assert.Contains(begin.ToLongDateString(), page);
                // The page must cover the cycle from its first day to five days later, and the
                // test expects no Today marker in it.
                Assert.Contains(begin.AddDays(5).ToLongDateString(), page);
                Assert.DoesNotContain("Today.", page);
            }
        }

        [Fact]
        public void HexagramListPageShowsTheChosenHexagram()
        {
            using (MainWindow window = MainWindow.Start())
            {
                window.SelectTab(PillarsUseCases.Visualization.HexagramList);
                ListView hexagrams = window.Get<ListView>("m_HexagramListView");
                Assert.Equal(64, hexagrams.Items.Count);
                // Rows are zero-based, so row 29 is hexagram 30.
                hexagrams.Items[29].Selected = true;
                string page = window.Page("m_HexagramListBrowser");
                AssertFilled(page);
                Assert.Contains("Hexagram 30: The Clinging", page);
            }
        }
    }
}
