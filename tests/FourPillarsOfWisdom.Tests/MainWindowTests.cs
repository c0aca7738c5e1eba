using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FourPillarsOfWisdom.Tests
{
    /// <summary>
    /// The main window's jobs, run as a user runs them on the sample horoscope.
    /// </summary>
    public class MainWindowTests
    {
        [Fact]
        public void FirstStartShowsTheSampleAndOpensTheWizardOnce()
        {
            MainWindow window = new MainWindow(true);
            int wizards = 0;
            MainWindow.WhenShown(WizardTests.WizardTitle, delegate(Form wizard) { wizards++; wizard.Close(); });
            window.Open();
            using (window)
            {
                Assert.Equal(1, wizards);
                Assert.Equal("Sample", window.Horoscopes[0].Text);
                Assert.Contains("Four Pillars: Sample", window.Page("m_FourPillarsBrowser"));

                Timer watch = MainWindow.WhenShown(WizardTests.WizardTitle, delegate(Form wizard) { wizards++; wizard.Close(); });
                window.Restart();
                watch.Stop();
                Assert.Equal(1, wizards);
            }
        }

        [Fact]
        public void StartWithNoHoroscopeOpensTheWizardAndKeepsCommandsOff()
        {
            MainWindow window = new MainWindow(false);
            File.WriteAllText(window.StorageFile, "<Divinations />");
            bool wizardShown = false;
            MainWindow.WhenShown(WizardTests.WizardTitle, delegate(Form wizard)
            {
                wizardShown = true;
                MainWindow.Find<Button>(wizard, "m_CancelButton").PerformClick();
            });
            window.Open();
            using (window)
            {
                Assert.True(wizardShown);
                Assert.Empty(window.Horoscopes);
                Assert.False(window.Get<ToolStripMenuItem>("m_DeleteMenuItem").Enabled);
                Assert.Equal("<Divinations />", File.ReadAllText(window.StorageFile));
            }
        }

        [Fact]
        public void AppliedEditIsShownAndUndone()
        {
            using (MainWindow window = MainWindow.Start())
            {
                window.Get<DateTimePicker>("m_BirthDateTimePicker").Value = new DateTime(1983, 5, 20, 23, 15, 0);
                window.Click("m_ApplyMenuItem");
                Assert.Contains("05/20/1983 22:19:00", window.Page("m_FourPillarsBrowser"));
                Assert.True(window.Get<ToolStripMenuItem>("m_UndoMenuItem").Enabled);

                window.Click("m_UndoMenuItem");
                Assert.Contains("05/20/1983 10:19:00", window.Page("m_FourPillarsBrowser"));
                Assert.Equal(11, window.Get<DateTimePicker>("m_BirthDateTimePicker").Value.Hour);
                Assert.False(window.Get<ToolStripMenuItem>("m_SaveMenuItem").Enabled);
            }
        }

        [Fact]
        public void SavedEditIsKeptAfterARestart()
        {
            using (MainWindow window = MainWindow.Start())
            {
                window.Get<DateTimePicker>("m_BirthDateTimePicker").Value = new DateTime(1983, 5, 20, 23, 15, 0);
                window.Click("m_ApplyMenuItem");
                window.Click("m_SaveMenuItem");
                Assert.Contains("<TimeOfBirth>1983-05-20T23:15:00</TimeOfBirth>", File.ReadAllText(window.StorageFile));
                Assert.False(window.Get<ToolStripMenuItem>("m_SaveMenuItem").Enabled);

                window.Restart();
                Assert.Equal(23, window.Get<DateTimePicker>("m_BirthDateTimePicker").Value.Hour);
                Assert.Contains("05/20/1983 22:19:00", window.Page("m_FourPillarsBrowser"));
            }
        }

        [Fact]
        public void SaveAsStoresTheEditUnderTheNewNameAndKeepsTheOriginal()
        {
            using (MainWindow window = MainWindow.Start())
            {
                window.Get<TextBox>("m_FirstNameTextBox").Text = "Jane";
                MainWindow.WhenShown("Save As...", delegate(Form nameDialog)
                {
                    MainWindow.ConfirmMessage("Save As...");
                    Button ok = (Button)nameDialog.AcceptButton;
                    Assert.False(ok.Enabled);
                    nameDialog.Controls[1].Text = "Copy";
                    ok.PerformClick();
                });
                window.Click("m_SaveAsMenuItem");

                string storage = File.ReadAllText(window.StorageFile);
                Assert.Contains("<DivinationName>Copy</DivinationName>\n    <FirstName>Jane</FirstName>", storage.Replace("\r", ""));
                Assert.Contains("<DivinationName>Sample</DivinationName>\n    <FirstName>John</FirstName>", storage.Replace("\r", ""));
                Assert.Equal("Copy", window.Horoscopes[1].Text);
                Assert.Equal("John", window.Get<TextBox>("m_FirstNameTextBox").Text);
            }
        }

        [Fact]
        public void DeletedHoroscopeIsGoneAfterARestart()
        {
            using (MainWindow window = MainWindow.Start())
            {
                MainWindow.WhenShown(WizardTests.WizardTitle, delegate(Form wizard)
                {
                    WizardTests.CreateFromList(wizard, "Ann", "France", "Paris", new DateTime(1975, 3, 1, 6, 30, 0), "Europe/Paris");
                });
                window.Click("m_NewMenuItem");
                MainWindow.ConfirmMessage("Horoscope Deletion");
                window.Click("m_DeleteMenuItem");

                Assert.DoesNotContain("Ann", File.ReadAllText(window.StorageFile));
                Assert.Single(window.Horoscopes);
                Assert.Contains("Four Pillars: Sample", window.Page("m_FourPillarsBrowser"));
                window.Restart();
                Assert.Single(window.Horoscopes);
            }
        }

        [Fact]
        public void TranslationChangeShowsTheOtherNames()
        {
            using (MainWindow window = MainWindow.Start())
            {
                Assert.Contains("Coming to Meet", window.Page("m_FourPillarsBrowser"));
                foreach (ToolStripItem item in window.Get<ToolStripMenuItem>("m_TranslationMenu").DropDownItems)
                {
                    if (item.Text == "Pinyin Names")
                    {
                        item.PerformClick();
                    }
                }
                Assert.Contains("G\u00f2u", window.Page("m_FourPillarsBrowser"));
                Assert.DoesNotContain("Coming to Meet", window.Page("m_FourPillarsBrowser"));
            }
        }

        [Fact]
        public void CardsAreTurnedOffAndStayOffAfterARestart()
        {
            using (MainWindow window = MainWindow.Start())
            {
                window.SelectTab(PillarsUseCases.Visualization.PreHeavenHexagram);
                Assert.Contains("Plain placeholder cards.", window.Page("m_PreHeavenBrowser"));

                window.Click("m_ShowIChingCardsMenuItem");
                Assert.DoesNotContain("Plain placeholder cards.", window.Page("m_PreHeavenBrowser"));

                window.Restart();
                Assert.False(window.Get<ToolStripMenuItem>("m_ShowIChingCardsMenuItem").Checked);
                window.SelectTab(PillarsUseCases.Visualization.PreHeavenHexagram);
                Assert.DoesNotContain("Plain placeholder cards.", window.Page("m_PreHeavenBrowser"));
            }
        }
    }
}
