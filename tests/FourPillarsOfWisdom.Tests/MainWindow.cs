using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FourPillarsOfWisdom.Tests
{
    /// <summary>
    /// The main window as a user starts it, with its data folder in a fresh temp folder.
    /// </summary>
    internal sealed class MainWindow : IDisposable
    {
        private static Exception s_Failure;

        static MainWindow()
        {
            Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e)
            {
                s_Failure = e.Exception;
            };
        }

        /// <summary>
        /// Throws what went wrong inside a dialog's action.
        /// </summary>
        private static void CheckDialogs()
        {
            Exception failure = s_Failure;
            s_Failure = null;
            if (failure != null)
            {
                throw new Exception("Dialog action failed", failure);
            }
        }

        public readonly string DataFolder;
        public PillarsMainForm Form;

        /// <summary>
        /// A first start copies the sample horoscope; otherwise the first run is already over.
        /// </summary>
        public MainWindow(bool firstStart)
        {
            string dataRoot = Path.Combine(Path.GetTempPath(), "pillars-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataRoot);
            DataFolder = Path.Combine(dataRoot, "FourPillarsOfWisdom");
            Directory.CreateDirectory(DataFolder);
            if (!firstStart)
            {
                PillarsProperties properties = new PillarsProperties(Path.Combine(DataFolder, "properties.xml"));
                properties.FirstRun = false;
                properties.Save();
            }
        }

        public static MainWindow Start()
        {
            MainWindow window = new MainWindow(false);
            window.Open();
            return window;
        }

        public string StorageFile
        {
            get { return Path.Combine(DataFolder, "divinations.xml"); }
        }

        public void Open()
        {
            Form = new PillarsMainForm();
            Form.Show();
            Application.DoEvents();
        }

        public void Restart()
        {
            Form.Close();
            Form.Dispose();
            Open();
        }

        public T Get<T>(string field)
        {
            return Get<T>(Form, field);
        }

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public void Click(string menuItem)
        {
            Get<ToolStripMenuItem>(menuItem).PerformClick();
            CheckDialogs();
        }

        public void SelectTab(PillarsUseCases.Visualization view)
        {
            Get<TabControl>("m_ViewTabs").SelectedIndex = (int)view;
        }

        /// <summary>
        /// The page file the browser of that view was last sent to.
        /// </summary>
        public string Page(string browser)
        {
            return File.ReadAllText((string)Get<WebBrowser>(browser).Tag);
        }

        public ListView.ListViewItemCollection Horoscopes
        {
            get { return Get<ListView>("m_DivinationsListView").Items; }
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Runs the action once on the first shown form with that title (a modal dialog).
        /// </summary>
        public static Timer WhenShown(string title, Action<Form> action)
        {
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Visible && form.Text == title)
                    {
                        timer.Stop();
                        try
                        {
                            action(form);
                        }
                        catch (Exception e)
                        {
                            s_Failure = e;
                            form.Close();
                        }
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Closes the next message box with that title.
        /// </summary>
        public static void ConfirmMessage(string title)
        {
            WhenShown(title, delegate(Form box) { box.Close(); });
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }
    }
}
