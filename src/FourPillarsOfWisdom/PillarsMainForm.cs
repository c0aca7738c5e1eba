/*
 * Runs the main horoscope window. It builds its menus, view tabs and data panel in code, and sends
 * each user action to a PillarsUseCases instance that is created on Load. The use cases call back
 * into the public methods to fill lists, set selections, show data and send each view's browser to
 * a page. While the form changes a selection itself it sets m_SelectingFromCode, so the change
 * events that follow do not call the use cases again. The selected tab index, cast to
 * PillarsUseCases.Visualization, tells each command which view to redraw. The shown horoscope's
 * name comes from the last DivinationData passed to DisplayDivinationData.
 */
namespace FourPillarsOfWisdom
{
    using System;
    using System.Windows.Forms;
    using HoMapLoMap;
    using PillarsDataStorage;
    using PillarsVisualizer;
    using TZ4Net;

    /// <summary>
    ///   The main window: the stored horoscopes, one tab per view and the shown horoscope's data.
    /// </summary>
    public class PillarsMainForm : Form
    {
        // Fields.
        private PillarsUseCases m_PillarsUseCases;
        /// <summary>
        /// The source of DisplayedDivinationName and of the fields that GetDisplayedDivinationData
        /// does not read from the controls. It is replaced by DisplayDivinationData and reset by
        /// ClearMainForm.
        /// </summary>
        private DivinationData m_DisplayedDivinationData;
        private bool m_ShowIChingCards;
        /// <summary>
        /// True after Apply until Save, or until DisplayDivinationData passes false. It decides
        /// whether Save and Undo may be enabled.
        /// </summary>
        private bool m_HasAppliedChanges;
        /// <summary>
        /// This must equal one of the translation names for Load to put a check mark on a menu
        /// item.
        /// </summary>
        private string m_CurrentTranslation = "Sherill Translation";
        private string m_DisplayedYearlyCyclesDivinationName = string.Empty;
        private string m_DisplayedDailyCyclesDivinationName = string.Empty;
        /// <summary>
        /// The base year for StarDateYearComboBoxSelectedIndexChanged, which shifts the picked date
        /// by the difference between the chosen year and this one.
        /// </summary>
        private int m_StarDateAstrologicalYear;
        /// <summary>
        /// Shown again by ShowSelectedView whenever the Hexagram List tab is selected.
        /// </summary>
        private int m_DisplayedHexagramInHexagramList;
        /// <summary>
        /// Set while the form changes a selection itself, so that change does not call the use
        /// cases again.
        /// </summary>
        private bool m_SelectingFromCode;

        private System.Windows.Forms.MenuStrip m_MainMenu;
        private System.Windows.Forms.ToolStripMenuItem m_HoroscopeMenu;
        private System.Windows.Forms.ToolStripMenuItem m_NewMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_ApplyMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_UndoMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_SaveMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_SaveAsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_DeleteMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_TranslationMenu;
        private System.Windows.Forms.ToolStripMenuItem m_ShowIChingCardsMenuItem;
        private System.Windows.Forms.TabControl m_ViewTabs;
        private System.Windows.Forms.WebBrowser m_FourPillarsBrowser;
        private System.Windows.Forms.WebBrowser m_PreHeavenBrowser;
        private System.Windows.Forms.WebBrowser m_LaterHeavenBrowser;
        private System.Windows.Forms.WebBrowser m_StarYearBrowser;
        private System.Windows.Forms.WebBrowser m_StarDateBrowser;
        private System.Windows.Forms.WebBrowser m_HexagramListBrowser;
        private System.Windows.Forms.ListView m_StarYearsListView;
        private System.Windows.Forms.ComboBox m_StarDateYearComboBox;
        private System.Windows.Forms.DateTimePicker m_StarDatePicker;
        private System.Windows.Forms.ListView m_StarDatesListView;
        private System.Windows.Forms.ListView m_HexagramListView;
        private System.Windows.Forms.Panel m_DivinationPanel;
        private System.Windows.Forms.ListView m_DivinationsListView;
        private System.Windows.Forms.Panel m_DivinationDataPanel;
        private System.Windows.Forms.TextBox m_FirstNameTextBox;
        private System.Windows.Forms.TextBox m_LastNameTextBox;
        private System.Windows.Forms.ComboBox m_SexComboBox;
        private System.Windows.Forms.DateTimePicker m_BirthDateTimePicker;
        private System.Windows.Forms.ComboBox m_TimezoneComboBox;
        private System.Windows.Forms.NumericUpDown m_DegreesUpDown;
        private System.Windows.Forms.NumericUpDown m_MinutesUpDown;
        private System.Windows.Forms.ComboBox m_WestOrEastComboBox;
        private System.Windows.Forms.ComboBox m_NorthOrSouthComboBox;
        private System.Windows.Forms.CheckBox m_NotConsiderDSTCheckBox;
        private System.Windows.Forms.TextBox m_PlaceTextBox;
        private System.Windows.Forms.TextBox m_CountryTextBox;

        // Constructors.
        public PillarsMainForm()
        {
            // Only the controls are built here. m_PillarsUseCases stays null until the Load event,
            // so no handler that calls it can work before then.
            this.InitializeComponent();
        }

        // Properties the use cases read and set.
        public bool ShowIChingCards
        {
            get { return this.m_ShowIChingCards; }
            set
            {
                this.m_ShowIChingCards = value;
                // Keeps the menu check mark in step with the flag, including when the use cases
                // set the property.
                this.m_ShowIChingCardsMenuItem.Checked = value;
            }
        }

        public string DisplayedYearlyCyclesDivinationName
        {
            get { return this.m_DisplayedYearlyCyclesDivinationName; }
            set { this.m_DisplayedYearlyCyclesDivinationName = value; }
        }

        public string DisplayedDailyCyclesDivinationName
        {
            get { return this.m_DisplayedDailyCyclesDivinationName; }
            set { this.m_DisplayedDailyCyclesDivinationName = value; }
        }

        public int StarDateAstrologicalYear
        {
            get { return this.m_StarDateAstrologicalYear; }
            set { this.m_StarDateAstrologicalYear = value; }
        }

        public int DisplayedHexagramInHexagramList
        {
            get { return this.m_DisplayedHexagramInHexagramList; }
            set { this.m_DisplayedHexagramInHexagramList = value; }
        }

        /// <summary>
        /// The view of the selected tab; the tabs are in the order of the enum.
        /// </summary>
        private PillarsUseCases.Visualization CurrentVisualization
        {
            // Adding, removing or reordering a tab in InitializeComponent changes which view every
            // command asks for.
            get { return (PillarsUseCases.Visualization)this.m_ViewTabs.SelectedIndex; }
        }

        private string DisplayedDivinationName
        {
            get { return this.m_DisplayedDivinationData.m_DivinationName; }
        }

        // Horoscope list and data.
        public void ClearDivinationsListView()
        {
            // Clearing a list that has a selected item raises SelectedIndexChanged. The flag keeps
            // the handler from sending that change to the use cases.
            this.m_SelectingFromCode = true;
            this.m_DivinationsListView.Items.Clear();
            this.m_SelectingFromCode = false;
        }

        public void AddItemInDivinationsListView(string divinationName, string firstName, string lastName)
        {
            ListViewItem item = new ListViewItem(divinationName);
            item.SubItems.Add(firstName);
            item.SubItems.Add(lastName);
            this.m_DivinationsListView.Items.Add(item);
        }

        public void SelectFirstItemInDivinationsLIstView()
        {
            this.SelectAndShowDivination(0);
        }

        public void SelectLastItemInDivinationsLIstView()
        {
            // On an empty list this passes -1, which SelectAndShowDivination ignores.
            this.SelectAndShowDivination(this.m_DivinationsListView.Items.Count - 1);
        }

        private void SelectAndShowDivination(int index)
        {
            // An out-of-range index does nothing: no selection and no view is shown.
            if (index < 0 || index >= this.m_DivinationsListView.Items.Count)
            {
                return;
            }
            // The flag stops the handler, so the view is shown once below. It is shown even when
            // the item was already selected and no change event fires.
            this.m_SelectingFromCode = true;
            this.m_DivinationsListView.Items[index].Selected = true;
            this.m_DivinationsListView.Items[index].EnsureVisible();
            this.m_SelectingFromCode = false;
            this.ShowSelectedView(this.m_DivinationsListView.Items[index].Text);
        }

        public void ClearMainForm()
        {
            // After this reset DisplayedDivinationName reads from the new data, so tab changes and
            // star handlers use its name.
            this.m_DisplayedDivinationData = new DivinationData();
            this.m_DisplayedYearlyCyclesDivinationName = string.Empty;
            this.m_DisplayedDailyCyclesDivinationName = string.Empty;
            // The hexagram list browser is left alone because its page does not depend on a
            // horoscope.
            foreach (WebBrowser browser in new WebBrowser[] { this.m_FourPillarsBrowser, this.m_PreHeavenBrowser,
                this.m_LaterHeavenBrowser, this.m_StarYearBrowser, this.m_StarDateBrowser })
            {
                browser.Navigate("about:blank");
            }
            this.ClearStarYearsListView();
            this.ClearStarDatesListView();
            this.m_StarDateYearComboBox.Items.Clear();
            this.m_FirstNameTextBox.Text = string.Empty;
            this.m_LastNameTextBox.Text = string.Empty;
            this.m_PlaceTextBox.Text = string.Empty;
            this.m_CountryTextBox.Text = string.Empty;
            // -1 clears the zone selection, so a later read keeps the stored zone name.
            this.m_TimezoneComboBox.SelectedIndex = -1;
        }

        /// <summary>
        /// Turns on or off the commands that need a horoscope. Save and Undo also need applied
        /// changes.
        /// </summary>
        public void EnableDivinationManagement(bool enable)
        {
            this.m_ApplyMenuItem.Enabled = enable;
            this.m_SaveAsMenuItem.Enabled = enable;
            this.m_DeleteMenuItem.Enabled = enable;
            this.m_TranslationMenu.Enabled = enable;
            this.m_DivinationDataPanel.Enabled = enable;
            // Save and Undo need both a horoscope and applied changes. Turning management on
            // therefore leaves them off until Apply.
            this.m_SaveMenuItem.Enabled = enable && this.m_HasAppliedChanges;
            this.m_UndoMenuItem.Enabled = enable && this.m_HasAppliedChanges;
        }

        public DivinationData GetDisplayedDivinationData()
        {
            DivinationData divinationData = this.m_DisplayedDivinationData;
            // A null name means no horoscope is shown. The data is returned without reading any
            // control.
            if (divinationData.m_DivinationName == null)
            {
                return divinationData;
            }
            divinationData.m_FirstName = this.m_FirstNameTextBox.Text;
            divinationData.m_LastName = this.m_LastNameTextBox.Text;
            divinationData.m_Place = this.m_PlaceTextBox.Text;
            divinationData.m_Country = this.m_CountryTextBox.Text;
            // The combo box index becomes the enum value directly, so the item order Female, Male
            // must match HoMapLoMapBase.Gender.
            divinationData.m_UserData.Sex = (HoMapLoMapBase.Gender)this.m_SexComboBox.SelectedIndex;
            divinationData.m_UserData.TimeOfBirth = this.m_BirthDateTimePicker.Value;
            // A zone missing from the list (a Windows name) is kept as stored.
            if (this.m_TimezoneComboBox.SelectedIndex >= 0)
            {
                divinationData.m_UserData.TimeZoneName = (string)this.m_TimezoneComboBox.SelectedItem;
                // Picking a zone from the list always marks the name as an Olson name, because the
                // list is filled from OlsonTimeZone.AllNames.
                divinationData.m_UserData.TimeZoneType = UserData.TimezoneNameType.Olson;
            }
            divinationData.m_UserData.LongitudeDegrees = (int)this.m_DegreesUpDown.Value;
            divinationData.m_UserData.LongitudeMinutes = (int)this.m_MinutesUpDown.Value;
            // West, East and North, South are cast by position, so their order must match
            // UserData.Longitude and UserData.Latitude.
            divinationData.m_UserData.LongitudeHemisphere = (UserData.Longitude)this.m_WestOrEastComboBox.SelectedIndex;
            divinationData.m_UserData.LatitudeHemisphere = (UserData.Latitude)this.m_NorthOrSouthComboBox.SelectedIndex;
            divinationData.m_UserData.NotConsiderDST = this.m_NotConsiderDSTCheckBox.Checked;
            return divinationData;
        }

        public void DisplayDivinationData(DivinationData divinationData, bool hasAppliedChanges)
        {
            // From here on, DisplayedDivinationName and the handlers that pass it use this
            // horoscope.
            this.m_DisplayedDivinationData = divinationData;
            this.m_FirstNameTextBox.Text = divinationData.m_FirstName;
            this.m_LastNameTextBox.Text = divinationData.m_LastName;
            this.m_PlaceTextBox.Text = divinationData.m_Place;
            this.m_CountryTextBox.Text = divinationData.m_Country;
            this.m_SexComboBox.SelectedIndex = (int)divinationData.m_UserData.Sex;
            // The picker's range was set on Load to OlsonTimeZone.MinTime through MaxTime. A
            // stored time outside it makes the DateTimePicker throw.
            this.m_BirthDateTimePicker.Value = divinationData.m_UserData.TimeOfBirth;
            // IndexOf gives -1 for a name not in the list, such as a Windows zone name. That
            // clears the selection, so GetDisplayedDivinationData keeps the stored name and type.
            this.m_TimezoneComboBox.SelectedIndex = this.m_TimezoneComboBox.Items.IndexOf(divinationData.m_UserData.TimeZoneName);
            this.m_DegreesUpDown.Value = divinationData.m_UserData.LongitudeDegrees;
            this.m_MinutesUpDown.Value = divinationData.m_UserData.LongitudeMinutes;
            this.m_WestOrEastComboBox.SelectedIndex = (int)divinationData.m_UserData.LongitudeHemisphere;
            this.m_NorthOrSouthComboBox.SelectedIndex = (int)divinationData.m_UserData.LatitudeHemisphere;
            this.m_NotConsiderDSTCheckBox.Checked = divinationData.m_UserData.NotConsiderDST;
            // Only Save and Undo follow the flag here. The other commands are left to
            // EnableDivinationManagement.
            this.SetAppliedChanges(hasAppliedChanges);
        }

        private void SetAppliedChanges(bool hasAppliedChanges)
        {
            this.m_HasAppliedChanges = hasAppliedChanges;
            this.m_SaveMenuItem.Enabled = hasAppliedChanges;
            this.m_UndoMenuItem.Enabled = hasAppliedChanges;
        }

        public void ShowWaitAnimation()
        {
            this.Cursor = Cursors.WaitCursor;
        }

        public void HideWaitAnimation()
        {
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Asks for the name of a copy; OK is on only while the name is not empty.
        /// </summary>
        public DialogResult AskForNewDivinationName(ref string newDivinationName)
        {
            // The dialog is built anew on every call and disposed before returning.
            Form nameForm = new Form();
            TextBox nameTextBox = new TextBox();
            Button okButton = new Button();
            Button cancelButton = new Button();
            nameForm.Text = "Save As...";
            nameForm.ClientSize = new System.Drawing.Size(300, 90);
            nameForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            nameForm.StartPosition = FormStartPosition.CenterParent;
            nameForm.MaximizeBox = false;
            nameForm.MinimizeBox = false;
            nameForm.ShowInTaskbar = false;
            Label nameLabel = new Label();
            nameLabel.Text = "New horoscope name:";
            nameLabel.Location = new System.Drawing.Point(10, 10);
            nameLabel.AutoSize = true;
            nameTextBox.Location = new System.Drawing.Point(10, 30);
            nameTextBox.Size = new System.Drawing.Size(280, 20);
            nameTextBox.Text = newDivinationName;
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(134, 60);
            // OK starts enabled only when the name passed in is not empty. The TextChanged handler
            // below keeps it that way as the user types.
            okButton.Enabled = nameTextBox.Text.Length > 0;
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(215, 60);
            nameTextBox.TextChanged += delegate { okButton.Enabled = nameTextBox.Text.Length > 0; };
            nameForm.Controls.AddRange(new Control[] { nameLabel, nameTextBox, okButton, cancelButton });
            nameForm.AcceptButton = okButton;
            nameForm.CancelButton = cancelButton;
            // Modal with this window as owner, so CenterParent places it over the main window.
            DialogResult result = nameForm.ShowDialog(this);
            // The text is written back whatever the result, so after Cancel the reference holds
            // the edited text. The returned DialogResult tells the caller whether to use it.
            newDivinationName = nameTextBox.Text;
            // A form shown with ShowDialog is only hidden when it closes, so it is disposed here.
            nameForm.Dispose();
            return result;
        }

        // Visualizations.
        public void ShowFourPillarsVisualization(string visualizationPath)
        {
            this.Navigate(this.m_FourPillarsBrowser, visualizationPath);
        }

        public void ShowPreHeavenHexagramVisualization(string visualizationPath)
        {
            this.Navigate(this.m_PreHeavenBrowser, visualizationPath);
        }

        public void ShowLaterHeavenHexagramVisualization(string visualizationPath)
        {
            this.Navigate(this.m_LaterHeavenBrowser, visualizationPath);
        }

        public void ShowStarYearVisualization(string visualizationPath)
        {
            this.Navigate(this.m_StarYearBrowser, visualizationPath);
        }

        public void ShowStarDateVisualization(string visualizationPath)
        {
            this.Navigate(this.m_StarDateBrowser, visualizationPath);
        }

        public void ShowHexagramListVisualization(string visualizationPath)
        {
            this.Navigate(this.m_HexagramListBrowser, visualizationPath);
        }

        /// <summary>
        /// The browser keeps the page file it was sent to in its Tag. An empty path (a date in no
        /// daily cycle) shows an empty page.
        /// </summary>
        private void Navigate(WebBrowser browser, string visualizationPath)
        {
            // Tag records the last path sent, including an empty or null one.
            browser.Tag = visualizationPath;
            browser.Navigate(string.IsNullOrEmpty(visualizationPath) ? "about:blank" : visualizationPath);
        }

        // Star years.
        public void ClearStarYearsListView()
        {
            this.m_SelectingFromCode = true;
            this.m_StarYearsListView.Items.Clear();
            this.m_SelectingFromCode = false;
        }

        public void AddYearlyCycleToStarYearsListView(YearlyCycle yearlyCycle, string hexagramName)
        {
            // The Year column shows the astrological year, and the same int is boxed into Tag for
            // selection and for the click handler.
            ListViewItem item = new ListViewItem(yearlyCycle.m_AstrologicalYear.ToString());
            item.SubItems.Add(yearlyCycle.m_AstrologicalAge.ToString());
            item.SubItems.Add(yearlyCycle.m_YearlyCycleHexagram.HexagramNumber.ToString());
            item.SubItems.Add(hexagramName);
            item.SubItems.Add(yearlyCycle.m_YearlyCycleAuspiciousness.ToString());
            item.Tag = yearlyCycle.m_AstrologicalYear;
            this.m_StarYearsListView.Items.Add(item);
        }

        public void SelectStarYear(int starYear)
        {
            SelectItemByTag(this.m_StarYearsListView, starYear);
        }

        // Star dates.
        public void ClearStarDatesListView()
        {
            this.m_SelectingFromCode = true;
            this.m_StarDatesListView.Items.Clear();
            this.m_SelectingFromCode = false;
        }

        public void AddDailyCycleToStarDatesListView(DailyCycle dailyCycle, string hexagramName)
        {
            ListViewItem item = new ListViewItem(dailyCycle.Begin.ToShortDateString() + " - " + dailyCycle.End.ToShortDateString());
            item.SubItems.Add(dailyCycle.m_DailyCycleHexagram.HexagramNumber.ToString());
            item.SubItems.Add(hexagramName);
            // The tag is the start day without a time. SelectDailyCycle compares against the same
            // .Date value and the click handler passes it to ShowStarDate.
            item.Tag = dailyCycle.Begin.Date;
            this.m_StarDatesListView.Items.Add(item);
        }

        /// <summary>
        /// An empty cycle (no cached cycle covers the date) selects nothing.
        /// </summary>
        public void SelectDailyCycle(DailyCycle dailyCycle)
        {
            // A null tag equals no item's tag, so the list ends with nothing selected.
            SelectItemByTag(this.m_StarDatesListView, dailyCycle.Count == 0 ? (object)null : dailyCycle.Begin.Date);
        }

        public void FillStarDateYears(int firstYear, int lastYear)
        {
            this.m_SelectingFromCode = true;
            this.m_StarDateYearComboBox.Items.Clear();
            // Both bounds are included: 1990 to 1992 adds three years. A first year after the last
            // one adds nothing.
            for (int year = firstYear; year <= lastYear; year++)
            {
                this.m_StarDateYearComboBox.Items.Add(year);
            }
            this.m_SelectingFromCode = false;
        }

        public void SetMinMaxStarDate(DateTime minStarDate, DateTime maxStarDate)
        {
            this.m_SelectingFromCode = true;
            // DateTimePicker throws when MaxDate goes below MinDate or MinDate above MaxDate.
            // Lowering MinDate to the widest value first lets any new range be set. Example: old
            // range 2000 to 2010, new 1980 to 1990; setting MaxDate to 1990 directly would fall
            // below MinDate 2000.
            this.m_StarDatePicker.MinDate = DateTimePicker.MinimumDateTime;
            this.m_StarDatePicker.MaxDate = maxStarDate.Date;
            this.m_StarDatePicker.MinDate = minStarDate.Date;
            // The flag also covers ValueChanged, which the picker raises when a new range forces
            // its value inside.
            this.m_SelectingFromCode = false;
        }

        public void SetStarDatePickerValue(DateTime starDate)
        {
            this.m_SelectingFromCode = true;
            // Setting Value raises ValueChanged. The flag keeps a value set by code from going
            // back to ShowStarDate.
            this.m_StarDatePicker.Value = starDate.Date;
            this.m_SelectingFromCode = false;
        }

        public void SetDisplayedStarDateAstrologicalYear(int astrologicalYear)
        {
            this.m_SelectingFromCode = true;
            this.m_StarDateYearComboBox.SelectedItem = astrologicalYear;
            this.m_SelectingFromCode = false;
        }

        // Hexagram list.
        public void ClearHexagramListView()
        {
            this.m_SelectingFromCode = true;
            this.m_HexagramListView.Items.Clear();
            this.m_SelectingFromCode = false;
        }

        public void AddHexagramToHexagramListView(Hexagram hexagram, string hexagramName)
        {
            ListViewItem item = new ListViewItem(hexagram.HexagramNumber.ToString());
            item.SubItems.Add(hexagramName);
            item.Tag = hexagram.HexagramNumber;
            this.m_HexagramListView.Items.Add(item);
        }

        public void SelectHexagramInHexagramList(int hexagramNumber)
        {
            SelectItemByTag(this.m_HexagramListView, hexagramNumber);
        }

        private void SelectItemByTag(ListView listView, object tag)
        {
            this.m_SelectingFromCode = true;
            // Clearing first means a tag with no match leaves the list with no selection.
            listView.SelectedItems.Clear();
            foreach (ListViewItem item in listView.Items)
            {
                // Tags are boxed ints or DateTimes, whose Equals compares values. A year 2010
                // matches any boxed 2010, and a date matches only at the same tick, hence the
                // .Date tags.
                if (item.Tag.Equals(tag))
                {
                    item.Selected = true;
                    item.EnsureVisible();
                    // The tags are assumed unique, so the first match is the only one selected.
                    break;
                }
            }
            this.m_SelectingFromCode = false;
        }

        // Event handlers.
        private void PillarsMainFormLoad(object sender, EventArgs eventArgs)
        {
            // Each translation is inserted before the last two items, the separator and Show I
            // Ching Cards. The first goes to index 0 and the next to index 1, so translations keep
            // the order returned and stay above the separator.
            foreach (string translation in DivinationVisualizer.GetAllAvailableTranslations())
            {
                ToolStripMenuItem translationMenuItem = new ToolStripMenuItem(translation);
                translationMenuItem.Checked = translation == this.m_CurrentTranslation;
                translationMenuItem.Click += new EventHandler(this.TranslationMenuItemClick);
                this.m_TranslationMenu.DropDownItems.Insert(this.m_TranslationMenu.DropDownItems.Count - 2, translationMenuItem);
            }
            // The zone list is filled before the use cases start, so the first
            // DisplayDivinationData can find stored zone names.
            this.m_TimezoneComboBox.Items.AddRange(OlsonTimeZone.AllNames);
            // Limits birth times to the range OlsonTimeZone covers.
            this.m_BirthDateTimePicker.MinDate = OlsonTimeZone.MinTime;
            this.m_BirthDateTimePicker.MaxDate = OlsonTimeZone.MaxTime;
            // The use cases exist only from here. ApplicationStart then fills the form through its
            // public methods.
            this.m_PillarsUseCases = new PillarsUseCases(this);
            this.m_PillarsUseCases.ApplicationStart();
        }

        /// <summary>
        /// Shows a horoscope in the view of the selected tab; the hexagram list needs none.
        /// </summary>
        private void ShowSelectedView(string divinationName)
        {
            // The hexagram list does not need a horoscope, so it is shown even when the name is
            // null.
            if (this.CurrentVisualization == PillarsUseCases.Visualization.HexagramList)
            {
                this.m_PillarsUseCases.ShowHexagram(this.m_DisplayedHexagramInHexagramList);
            }
            else if (divinationName != null)
            {
                this.m_PillarsUseCases.ShowDivination(divinationName, this.CurrentVisualization);
            }
        }

        private void DivinationsListViewSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // MultiSelect is off, so SelectedItems[0] is the only item. A change to no selection,
            // count 0, is ignored.
            if (!this.m_SelectingFromCode && this.m_DivinationsListView.SelectedItems.Count > 0)
            {
                this.ShowSelectedView(this.m_DivinationsListView.SelectedItems[0].Text);
            }
        }

        private void ViewTabsSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // Switching tabs redraws the shown horoscope in the new view. A null name shows
            // nothing unless the new tab is the hexagram list.
            this.ShowSelectedView(this.DisplayedDivinationName);
        }

        private void StarYearsListViewSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            if (!this.m_SelectingFromCode && this.m_StarYearsListView.SelectedItems.Count > 0)
            {
                // The tag is the boxed astrological year stored by
                // AddYearlyCycleToStarYearsListView.
                this.m_PillarsUseCases.ShowStarYear(this.DisplayedDivinationName, (int)this.m_StarYearsListView.SelectedItems[0].Tag);
            }
        }

        private void StarDatePickerValueChanged(object sender, EventArgs eventArgs)
        {
            if (!this.m_SelectingFromCode)
            {
                this.m_PillarsUseCases.ShowStarDate(this.DisplayedDivinationName, this.m_StarDatePicker.Value);
            }
        }

        /// <summary>
        /// Shows the same date in the chosen astrological year, kept within the chart.
        /// </summary>
        private void StarDateYearComboBoxSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            if (!this.m_SelectingFromCode && this.m_StarDateYearComboBox.SelectedItem != null)
            {
                // Example: picker at 15 March 2010, m_StarDateAstrologicalYear 2010, chosen 2013,
                // gives 15 March 2013. AddYears moves 29 February to 28 February in a non-leap
                // year.
                DateTime starDate = this.m_StarDatePicker.Value.AddYears((int)this.m_StarDateYearComboBox.SelectedItem - this.m_StarDateAstrologicalYear);
                // A shifted date outside the picker's range is pulled to the nearest bound, so
                // ShowStarDate gets a date the chart covers.
                if (starDate < this.m_StarDatePicker.MinDate)
                {
                    starDate = this.m_StarDatePicker.MinDate;
                }
                if (starDate > this.m_StarDatePicker.MaxDate)
                {
                    starDate = this.m_StarDatePicker.MaxDate;
                }
                this.m_PillarsUseCases.ShowStarDate(this.DisplayedDivinationName, starDate);
            }
        }

        private void StarDatesListViewSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            if (!this.m_SelectingFromCode && this.m_StarDatesListView.SelectedItems.Count > 0)
            {
                // The tag is the cycle's start date, so clicking a cycle shows its first day.
                this.m_PillarsUseCases.ShowStarDate(this.DisplayedDivinationName, (DateTime)this.m_StarDatesListView.SelectedItems[0].Tag);
            }
        }

        private void HexagramListViewSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            if (!this.m_SelectingFromCode && this.m_HexagramListView.SelectedItems.Count > 0)
            {
                // The tag is the boxed hexagram number.
                this.m_PillarsUseCases.ShowHexagram((int)this.m_HexagramListView.SelectedItems[0].Tag);
            }
        }

        private void NewMenuItemClick(object sender, EventArgs eventArgs)
        {
            this.m_PillarsUseCases.NewDivinationWizard();
        }

        private void ApplyMenuItemClick(object sender, EventArgs eventArgs)
        {
            this.m_PillarsUseCases.ApplyDivinationChanges(this.CurrentVisualization);
            // Set only after the use case returns, this turns on Save and Undo.
            this.SetAppliedChanges(true);
        }

        private void UndoMenuItemClick(object sender, EventArgs eventArgs)
        {
            // The applied-changes flag is not changed here. DisplayDivinationData is the other
            // place that sets it.
            this.m_PillarsUseCases.UndoDivinationChanges(this.CurrentVisualization);
        }

        private void SaveMenuItemClick(object sender, EventArgs eventArgs)
        {
            this.m_PillarsUseCases.SaveDivination(this.CurrentVisualization);
            // After saving there are no applied changes left, so Save and Undo are turned off.
            this.SetAppliedChanges(false);
        }

        private void SaveAsMenuItemClick(object sender, EventArgs eventArgs)
        {
            this.m_PillarsUseCases.SaveDivinationAs(this.CurrentVisualization);
        }

        private void DeleteMenuItemClick(object sender, EventArgs eventArgs)
        {
            this.m_PillarsUseCases.DeleteDivination(this.DisplayedDivinationName, this.CurrentVisualization);
        }

        private void TranslationMenuItemClick(object sender, EventArgs eventArgs)
        {
            ToolStripMenuItem translationMenuItem = (ToolStripMenuItem)sender;
            foreach (ToolStripItem item in this.m_TranslationMenu.DropDownItems)
            {
                // The separator is not a ToolStripMenuItem and the cards item is not a
                // translation, so only translation items have their checks set, with the clicked
                // one checked.
                if (item != this.m_ShowIChingCardsMenuItem && item is ToolStripMenuItem)
                {
                    ((ToolStripMenuItem)item).Checked = item == translationMenuItem;
                }
            }
            this.m_CurrentTranslation = translationMenuItem.Text;
            // The current view is passed so the use cases can redraw it in the new translation.
            this.m_PillarsUseCases.ChangeIChingTranslation(this.m_CurrentTranslation, this.CurrentVisualization);
        }

        private void ShowIChingCardsMenuItemClick(object sender, EventArgs eventArgs)
        {
            // Goes through the property so the menu check follows the new value.
            this.ShowIChingCards = !this.ShowIChingCards;
            this.m_PillarsUseCases.SaveShowIChingCards();
            // A translation change drops the cached pages, so they are made again with or
            // without cards.
            this.m_PillarsUseCases.ChangeIChingTranslation(this.m_CurrentTranslation, this.CurrentVisualization);
        }

        /// <summary>
        ///   Creates and lays out the window's controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_MainMenu = new System.Windows.Forms.MenuStrip();
            this.m_HoroscopeMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.m_NewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ApplyMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_UndoMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_SaveMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_SaveAsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_DeleteMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_TranslationMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ShowIChingCardsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_ViewTabs = new System.Windows.Forms.TabControl();
            this.m_FourPillarsBrowser = new System.Windows.Forms.WebBrowser();
            this.m_PreHeavenBrowser = new System.Windows.Forms.WebBrowser();
            this.m_LaterHeavenBrowser = new System.Windows.Forms.WebBrowser();
            this.m_StarYearBrowser = new System.Windows.Forms.WebBrowser();
            this.m_StarDateBrowser = new System.Windows.Forms.WebBrowser();
            this.m_HexagramListBrowser = new System.Windows.Forms.WebBrowser();
            this.m_StarYearsListView = new System.Windows.Forms.ListView();
            this.m_StarDateYearComboBox = new System.Windows.Forms.ComboBox();
            this.m_StarDatePicker = new System.Windows.Forms.DateTimePicker();
            this.m_StarDatesListView = new System.Windows.Forms.ListView();
            this.m_HexagramListView = new System.Windows.Forms.ListView();
            this.m_DivinationPanel = new System.Windows.Forms.Panel();
            this.m_DivinationsListView = new System.Windows.Forms.ListView();
            this.m_DivinationDataPanel = new System.Windows.Forms.Panel();
            this.m_FirstNameTextBox = new System.Windows.Forms.TextBox();
            this.m_LastNameTextBox = new System.Windows.Forms.TextBox();
            this.m_SexComboBox = new System.Windows.Forms.ComboBox();
            this.m_BirthDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.m_TimezoneComboBox = new System.Windows.Forms.ComboBox();
            this.m_DegreesUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_MinutesUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_WestOrEastComboBox = new System.Windows.Forms.ComboBox();
            this.m_NorthOrSouthComboBox = new System.Windows.Forms.ComboBox();
            this.m_NotConsiderDSTCheckBox = new System.Windows.Forms.CheckBox();
            this.m_PlaceTextBox = new System.Windows.Forms.TextBox();
            this.m_CountryTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            //
            // m_MainMenu
            //
            this.m_MainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.m_HoroscopeMenu, this.m_TranslationMenu });
            this.m_MainMenu.Name = "m_MainMenu";
            this.m_HoroscopeMenu.Text = "&Horoscope";
            this.m_HoroscopeMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.m_NewMenuItem, this.m_ApplyMenuItem, this.m_UndoMenuItem, this.m_SaveMenuItem, this.m_SaveAsMenuItem, this.m_DeleteMenuItem });
            this.m_NewMenuItem.Text = "&New Horoscope...";
            this.m_NewMenuItem.Click += new System.EventHandler(this.NewMenuItemClick);
            this.m_ApplyMenuItem.Text = "&Apply Changes";
            this.m_ApplyMenuItem.Click += new System.EventHandler(this.ApplyMenuItemClick);
            this.m_UndoMenuItem.Text = "&Undo Changes";
            this.m_UndoMenuItem.Click += new System.EventHandler(this.UndoMenuItemClick);
            this.m_SaveMenuItem.Text = "&Save";
            this.m_SaveMenuItem.Click += new System.EventHandler(this.SaveMenuItemClick);
            this.m_SaveAsMenuItem.Text = "Save &As...";
            this.m_SaveAsMenuItem.Click += new System.EventHandler(this.SaveAsMenuItemClick);
            this.m_DeleteMenuItem.Text = "&Delete";
            this.m_DeleteMenuItem.Click += new System.EventHandler(this.DeleteMenuItemClick);
            this.m_TranslationMenu.Text = "&Translation";
            this.m_TranslationMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                new System.Windows.Forms.ToolStripSeparator(), this.m_ShowIChingCardsMenuItem });
            this.m_ShowIChingCardsMenuItem.Text = "Show I Ching &Cards";
            this.m_ShowIChingCardsMenuItem.Click += new System.EventHandler(this.ShowIChingCardsMenuItemClick);
            //
            // m_ViewTabs: one tab per PillarsUseCases.Visualization value, in its order.
            //
            this.m_ViewTabs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ViewTabs.Name = "m_ViewTabs";
            this.m_ViewTabs.TabPages.Add(CreateViewTab("Four Pillars", this.m_FourPillarsBrowser, null));
            this.m_ViewTabs.TabPages.Add(CreateViewTab("Pre-Heaven Hexagram", this.m_PreHeavenBrowser, null));
            this.m_ViewTabs.TabPages.Add(CreateViewTab("Later-Heaven Hexagram", this.m_LaterHeavenBrowser, null));
            this.m_ViewTabs.TabPages.Add(CreateViewTab("Star Year", this.m_StarYearBrowser, this.m_StarYearsListView));
            Panel starDatePanel = new Panel();
            this.m_ViewTabs.TabPages.Add(CreateViewTab("Star Date", this.m_StarDateBrowser, starDatePanel));
            this.m_ViewTabs.TabPages.Add(CreateViewTab("Hexagram List", this.m_HexagramListBrowser, this.m_HexagramListView));
            this.m_ViewTabs.SelectedIndexChanged += new System.EventHandler(this.ViewTabsSelectedIndexChanged);
            //
            // m_StarYearsListView
            //
            InitializeListView(this.m_StarYearsListView, "m_StarYearsListView", new string[] { "Year", "Age", "No.", "Hexagram", "Auspiciousness" }, new int[] { 45, 35, 30, 120, 85 });
            this.m_StarYearsListView.SelectedIndexChanged += new System.EventHandler(this.StarYearsListViewSelectedIndexChanged);
            //
            // starDatePanel: year, date and the daily cycles of that year.
            //
            this.m_StarDateYearComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_StarDateYearComboBox.Location = new System.Drawing.Point(0, 0);
            this.m_StarDateYearComboBox.Size = new System.Drawing.Size(80, 21);
            this.m_StarDateYearComboBox.Name = "m_StarDateYearComboBox";
            this.m_StarDateYearComboBox.SelectedIndexChanged += new System.EventHandler(this.StarDateYearComboBoxSelectedIndexChanged);
            this.m_StarDatePicker.Location = new System.Drawing.Point(85, 0);
            this.m_StarDatePicker.Size = new System.Drawing.Size(230, 20);
            this.m_StarDatePicker.Name = "m_StarDatePicker";
            this.m_StarDatePicker.ValueChanged += new System.EventHandler(this.StarDatePickerValueChanged);
            InitializeListView(this.m_StarDatesListView, "m_StarDatesListView", new string[] { "Dates", "No.", "Hexagram" }, new int[] { 150, 30, 130 });
            this.m_StarDatesListView.Dock = System.Windows.Forms.DockStyle.None;
            this.m_StarDatesListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.m_StarDatesListView.Location = new System.Drawing.Point(0, 26);
            this.m_StarDatesListView.Size = new System.Drawing.Size(320, 574);
            this.m_StarDatesListView.SelectedIndexChanged += new System.EventHandler(this.StarDatesListViewSelectedIndexChanged);
            starDatePanel.Controls.AddRange(new System.Windows.Forms.Control[] { this.m_StarDateYearComboBox, this.m_StarDatePicker, this.m_StarDatesListView });
            //
            // m_HexagramListView
            //
            InitializeListView(this.m_HexagramListView, "m_HexagramListView", new string[] { "No.", "Hexagram" }, new int[] { 35, 240 });
            this.m_HexagramListView.SelectedIndexChanged += new System.EventHandler(this.HexagramListViewSelectedIndexChanged);
            //
            // m_DivinationPanel: the stored horoscopes above the shown horoscope's data.
            //
            this.m_DivinationPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_DivinationPanel.Width = 300;
            this.m_DivinationPanel.Name = "m_DivinationPanel";
            InitializeListView(this.m_DivinationsListView, "m_DivinationsListView", new string[] { "Horoscope", "First Name", "Last Name" }, new int[] { 100, 90, 90 });
            this.m_DivinationsListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_DivinationsListView.SelectedIndexChanged += new System.EventHandler(this.DivinationsListViewSelectedIndexChanged);
            this.m_DivinationDataPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.m_DivinationDataPanel.Height = 390;
            this.m_DivinationDataPanel.Name = "m_DivinationDataPanel";
            this.m_SexComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_SexComboBox.Items.AddRange(new object[] { "Female", "Male" });
            this.m_BirthDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_BirthDateTimePicker.CustomFormat = "dd MMMM yyyy  HH:mm";
            this.m_BirthDateTimePicker.ShowUpDown = true;
            this.m_TimezoneComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_DegreesUpDown.Maximum = 180;
            this.m_MinutesUpDown.Maximum = 59;
            this.m_WestOrEastComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_WestOrEastComboBox.Items.AddRange(new object[] { "West", "East" });
            this.m_NorthOrSouthComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_NorthOrSouthComboBox.Items.AddRange(new object[] { "North", "South" });
            this.m_NotConsiderDSTCheckBox.Text = "Do not consider daylight saving time";
            AddDataField("First name:", this.m_FirstNameTextBox, 0, 280);
            AddDataField("Last name:", this.m_LastNameTextBox, 1, 280);
            AddDataField("Sex:", this.m_SexComboBox, 2, 100);
            AddDataField("Date and time of birth:", this.m_BirthDateTimePicker, 3, 280);
            AddDataField("Time zone:", this.m_TimezoneComboBox, 4, 280);
            AddDataField("Longitude (degrees, minutes):", this.m_DegreesUpDown, 5, 60);
            this.m_MinutesUpDown.Location = new System.Drawing.Point(75, this.m_DegreesUpDown.Top);
            this.m_MinutesUpDown.Size = new System.Drawing.Size(60, 20);
            this.m_WestOrEastComboBox.Location = new System.Drawing.Point(140, this.m_DegreesUpDown.Top);
            this.m_WestOrEastComboBox.Size = new System.Drawing.Size(70, 21);
            this.m_NorthOrSouthComboBox.Location = new System.Drawing.Point(215, this.m_DegreesUpDown.Top);
            this.m_NorthOrSouthComboBox.Size = new System.Drawing.Size(75, 21);
            this.m_DivinationDataPanel.Controls.AddRange(new System.Windows.Forms.Control[] { this.m_MinutesUpDown, this.m_WestOrEastComboBox, this.m_NorthOrSouthComboBox });
            AddDataField(string.Empty, this.m_NotConsiderDSTCheckBox, 6, 280);
            AddDataField("Place:", this.m_PlaceTextBox, 7, 280);
            AddDataField("Country:", this.m_CountryTextBox, 8, 280);
            this.m_DivinationPanel.Controls.Add(this.m_DivinationsListView);
            this.m_DivinationPanel.Controls.Add(this.m_DivinationDataPanel);
            //
            // PillarsMainForm
            //
            this.ClientSize = new System.Drawing.Size(1200, 760);
            this.Controls.Add(this.m_ViewTabs);
            this.Controls.Add(this.m_DivinationPanel);
            this.Controls.Add(this.m_MainMenu);
            this.MainMenuStrip = this.m_MainMenu;
            this.Name = "PillarsMainForm";
            this.Text = "Four Pillars of Wisdom";
            this.Load += new System.EventHandler(this.PillarsMainFormLoad);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// A tab with its page browser, and the tab's list or panel on the left when it has one.
        /// </summary>
        private static TabPage CreateViewTab(string text, WebBrowser browser, Control leftControl)
        {
            TabPage tabPage = new TabPage(text);
            // The browser is added first and the left control after it. WinForms docks the control
            // added last first, so the left control takes the left edge and the browser fills the
            // rest.
            browser.Dock = DockStyle.Fill;
            tabPage.Controls.Add(browser);
            if (leftControl != null)
            {
                leftControl.Dock = DockStyle.Left;
                // Every left control gets the same width. The star date list inside its panel is
                // 320 wide, so it fits.
                leftControl.Width = 330;
                tabPage.Controls.Add(leftControl);
            }
            return tabPage;
        }

        private static void InitializeListView(ListView listView, string name, string[] columns, int[] widths)
        {
            listView.Name = name;
            listView.View = View.Details;
            listView.FullRowSelect = true;
            // HideSelection off keeps the selected row visible when focus moves to a browser.
            // MultiSelect off lets handlers read SelectedItems[0] as the only choice.
            listView.HideSelection = false;
            listView.MultiSelect = false;
            for (int i = 0; i < columns.Length; i++)
            {
                // widths is indexed in step with columns, so it needs at least as many entries.
                listView.Columns.Add(columns[i], widths[i]);
            }
        }

        private void AddDataField(string labelText, Control control, int row, int width)
        {
            Label label = new Label();
            label.Text = labelText;
            label.AutoSize = true;
            // Rows are 42 pixels apart, with the control 16 pixels below its label. Row 5 puts the
            // label at 218 and the control at 234, the Top used to line up the minutes and
            // hemisphere boxes.
            label.Location = new System.Drawing.Point(10, 8 + row * 42);
            control.Location = new System.Drawing.Point(10, 24 + row * 42);
            control.Size = new System.Drawing.Size(width, 21);
            this.m_DivinationDataPanel.Controls.Add(label);
            this.m_DivinationDataPanel.Controls.Add(control);
        }
    }
}
