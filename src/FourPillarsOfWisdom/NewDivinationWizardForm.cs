/*
 * Runs a six-page tab wizard that gathers a new divination's name, sex, birthplace, longitude,
 * hemispheres, birth time and timezone into one DivinationData value. The tab control's Selected
 * event calls a per-page method that fills that page's controls from the value and sets the Next
 * and Back buttons. The Next and Back click handlers first call the matching store method to copy
 * the controls back into the value, and only then change the page. A checkbox on the country page
 * decides whether the coordinates page is shown or skipped by a jump of two pages. Load resets the
 * value and fills the timezone and country lists, and Next on the last page ends the wizard with
 * an OK result.
 */
namespace FourPillarsOfWisdom
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using HoMapLoMap;
    using PillarsDataStorage;
    using TZ4Net;
    using IntelliProtectorService.attributes;

    /// <summary>
    ///   New divination wizard.
    /// </summary>
    public class NewDivinationWizardForm : Form
    {
        // Fields.
        private readonly DataStorage m_DataStorage;
        /// <summary>
        /// The record the wizard builds; each store method writes one page's controls into it and
        /// each page-activation method reads it back, so it carries state across Back and Next.
        /// </summary>
        private DivinationData m_DivinationData;
        /// <summary>
        /// Copy of the not-in-list checkbox, taken when the country page is left; Next and Back
        /// read it to decide whether the coordinates page is skipped.
        /// </summary>
        private bool m_PlaceNotInList;
        /// <summary>
        /// Place records for the country now shown in the list view; SelectCountryPageStore
        /// searches them by the selected row's text to find coordinates.
        /// </summary>
        private ArrayList m_DisplayedPlaces;
        /// <summary>
        /// Set by the KeyDown handler and read by the KeyPress handler that follows it for the
        /// degree and minute boxes, because KeyDown alone cannot cancel the typed character.
        /// </summary>
        private bool m_NonNumberEntered;
        private System.Windows.Forms.Button m_CancelButton;
        private System.Windows.Forms.Button m_NextButton;
        private System.Windows.Forms.Button m_BackButton;
        private IContainer components;
        /// <summary>
        /// Pages are added in the order welcome, name, country, coordinates, time of birth, finish,
        /// so the index steps of one and two in the click handlers depend on that order.
        /// </summary>
        private global::System.Windows.Forms.TabControl m_WizardPages;
        private global::System.Windows.Forms.TabPage m_WelcomePage;
        private global::System.Windows.Forms.TabPage m_DivinationNamePage;
        private global::System.Windows.Forms.TabPage m_SelectCountryPage;
        private global::System.Windows.Forms.TabPage m_SetCoordinatesPage;
        private global::System.Windows.Forms.TabPage m_TimeOfBirthPage;
        private global::System.Windows.Forms.TextBox m_LastNameTextBox;
        private global::System.Windows.Forms.TextBox m_FirstNameTextBox;
        private global::System.Windows.Forms.TextBox m_DivinationNameTextBox;
        private global::System.Windows.Forms.ListView m_PlacesListView;
        private global::System.Windows.Forms.ColumnHeader cheader2;
        private global::System.Windows.Forms.ColumnHeader cheader7;
        private global::System.Windows.Forms.ColumnHeader cheader8;
        private global::System.Windows.Forms.CheckBox m_PlaceNotInListCheckBox;
        private global::System.Windows.Forms.ComboBox m_CountryComboBox;
        private global::System.Windows.Forms.TextBox m_PlaceOfBirthNameTextBox;
        private global::System.Windows.Forms.LinkLabel goToGoogleEarth;
        private global::System.Windows.Forms.RadioButton m_FemaleRadioButton;
        private global::System.Windows.Forms.RadioButton m_MaleRadioButton;
        private global::System.Windows.Forms.Label label18;
        private global::System.Windows.Forms.ComboBox m_NorthOrSouthComboBox;
        private global::System.Windows.Forms.ComboBox m_WestOrEastComboBox;
        private global::System.Windows.Forms.Label label19;
        private global::System.Windows.Forms.Label label20;
        private global::System.Windows.Forms.TextBox m_MinutesTextBox;
        private global::System.Windows.Forms.TextBox m_DegreesTextBox;
        private global::System.Windows.Forms.Label label21;
        private global::System.Windows.Forms.DateTimePicker m_BirthDateTimePicker;
        /// <summary>
        /// Sorted list of timezone names; index 0 is the alphabetically first name, which is used
        /// as the default when no timezone is stored.
        /// </summary>
        private global::System.Windows.Forms.ListBox m_TimezoneListBox;
        private global::System.Windows.Forms.ComboBox m_SelectCountryComboBox;
        /// <summary>
        /// Enabled only while the chosen timezone is in daylight saving at the picked moment; its
        /// checked state is stored only while it is enabled.
        /// </summary>
        private global::System.Windows.Forms.CheckBox m_NotConsiderDSTCheckBox;
        private global::System.Windows.Forms.TabPage m_FinishPage;
        /// <summary>
        /// Shows how many places were loaded for the current country.
        /// </summary>
        private global::System.Windows.Forms.Label m_PlacesCount;

        // Constructors.
        /// <summary>
        ///   INITIALIZES A NEW INSTANCE OF THE NewDivinationWizardForm CLASS.
        /// </summary>
        /// <param name="dataStorage">
        /// Data storage instance, that needs to be updated.
        /// </param>
        public NewDivinationWizardForm(DataStorage dataStorage)
        {
            // Used only to read every existing divination when Next leaves the name page, so that
            // a name already in use can be rejected.
            this.m_DataStorage = dataStorage;

            // Data defaults are not set here; Load resets them when the form is first shown.
            this.InitializeComponent();
        }

        /// <summary>
        ///   Gets created divination data.
        /// </summary>
        public DivinationData DivinationData
        {
            // Holds the values gathered so far; they are complete only after the finish page was
            // confirmed with an OK result.
            get { return this.m_DivinationData; }
        }

        // Event handlers.

        /// <summary>
        ///   Selects correct page after selected certain page.
        /// </summary>
        /// <param name="sender">
        /// Selected wizard page is sender object.
        /// </param>
        /// <param name="eventArgs">
        /// Select page event arguments to specify, what exactly page was selected.
        /// </param>
        [Encrypt]
        private void WizardPagesSelected(object sender, TabControlEventArgs eventArgs)
        {
            // Checks, what block was selected.
            if (eventArgs.TabPage == this.m_WelcomePage)
            {
                // Selected fires after the selected index changes, whether from a tab click or
                // from the Next and Back handlers, so every way of reaching a page runs the
                // matching initializer.
                this.OnSetWelcomePageActive();
            }
            else if (eventArgs.TabPage == this.m_DivinationNamePage)
            {
                this.OnSetDivinationNamePageActive();
            }
            else if (eventArgs.TabPage == this.m_SelectCountryPage)
            {
                this.OnSetSelectCountryPageActive();
            }
            else if (eventArgs.TabPage == this.m_SetCoordinatesPage)
            {
                this.OnSetCoordinatesPageActive();
            }
            else if (eventArgs.TabPage == m_TimeOfBirthPage)
            {
                // When the place was picked from the list, this page is reached straight from the
                // country page by a jump of two.
                this.OnSelectTimeOfBirthPageActive();
            }
            else if (eventArgs.TabPage == m_FinishPage)
            {
                this.OnFinishPageActive();
            }
        }

        /// <summary>
        ///   Enables or disables buttons, if welcome page is actived.
        /// </summary>
        private void OnSetWelcomePageActive()
        {
            // No page comes before the welcome page; Deselected enables Back again when this page
            // is left.
            this.m_BackButton.Enabled = false;
            this.m_NextButton.Enabled = true;
        }

        /// <summary>
        ///   Initialize Divination name page and enables or disables buttons, if Divination name page
        ///   is actived.
        /// </summary>
        [Encrypt]
        private void OnSetDivinationNamePageActive()
        {
            // Load sets Male as the default, so the male button is checked on the first visit;
            // later visits show the sex saved by DivinationNamePageStore.
            if (this.m_DivinationData.m_UserData.Sex == HoMapLoMapBase.Gender.Male)
            {
                this.m_MaleRadioButton.Checked = true;
            }
            else
            {
                this.m_FemaleRadioButton.Checked = true;
            }

            // No edits in Divination name page.
            if (this.m_DivinationData.m_DivinationName.Length == 0
                || this.m_DivinationData.m_FirstName.Length == 0
                || this.m_DivinationData.m_LastName.Length == 0)
            {
                // Any blank field keeps Next disabled until OnDivinationPageTextChanged sees all
                // three boxes filled; the boxes are left as they are because there is nothing
                // complete to restore.
                this.m_NextButton.Enabled = false;

                return;
            }

            // DivinationData isn't empty.
            this.m_DivinationNameTextBox.Text = this.m_DivinationData.m_DivinationName;
            // Each assignment fires TextChanged, which enables Next again once all three boxes
            // hold text.
            this.m_FirstNameTextBox.Text = this.m_DivinationData.m_FirstName;
            this.m_LastNameTextBox.Text = this.m_DivinationData.m_LastName;
        }

        /// <summary>
        ///   Stores in DivinationData info from Divination name page.
        /// </summary>
        [Encrypt]
        private void DivinationNamePageStore()
        {
            // Text is copied as typed, including leading or trailing spaces, and the duplicate
            // check in NextButtonClick compares against the same unchanged text.
            this.m_DivinationData.m_DivinationName = this.m_DivinationNameTextBox.Text;
            this.m_DivinationData.m_FirstName = this.m_FirstNameTextBox.Text;
            this.m_DivinationData.m_LastName = this.m_LastNameTextBox.Text;

            // Any state other than the male button checked, including neither button checked,
            // stores Female.
            if (this.m_MaleRadioButton.Checked)
            {
                this.m_DivinationData.m_UserData.Sex = HoMapLoMapBase.Gender.Male;
            }
            else
            {
                this.m_DivinationData.m_UserData.Sex = HoMapLoMapBase.Gender.Female;
            }
        }

        /// <summary>
        ///   Initialize Place selection page and enables or disables buttons, if Select page
        ///   is actived.
        /// </summary>
        [Encrypt]
        private void OnSetSelectCountryPageActive()
        {
            // Next stays enabled on this page because SelectCountryPageStore falls back to the
            // first row when no row is selected.
            this.m_NextButton.Enabled = true;

            // Restores the checkbox from the flag saved when this page was last left by Next or
            // Back.
            this.m_PlaceNotInListCheckBox.Checked = this.m_PlaceNotInList;

            // Empty divination data.
            if (this.m_DivinationData.m_Country.Length == 0)
            {
                // Selecting index 0 raises SelectedIndexChanged, which fills the place list for
                // the alphabetically first country before the first row is selected.
                this.m_SelectCountryComboBox.SelectedIndex = 0;
                this.m_PlacesListView.Items[0].Selected = true;

                return;
            }

            // Not empty divination data.
            foreach (string countryName in this.m_SelectCountryComboBox.Items)
            {
                if (countryName == this.m_DivinationData.m_Country)
                {
                    // Assigning a different country reloads the places through
                    // SelectedIndexChanged; assigning the same country raises no event, so the
                    // list from the previous visit stays.
                    this.m_SelectCountryComboBox.SelectedItem = countryName;

                    break;
                }
            }

            // A default row is selected first, so a stored place that is no longer listed still
            // leaves one row chosen; with MultiSelect off, a later match replaces it.
            this.m_PlacesListView.Items[0].Selected = true;

            foreach (ListViewItem place in this.m_PlacesListView.Items)
            {
                // Matches on the displayed name only, so when two places share a name, the first
                // in the sorted list is picked.
                if (place.Text == this.m_DivinationData.m_Place)
                {
                    place.Selected = true;

                    break;
                }
            }
        }

        /// <summary>
        ///   Stores in DivinationData info from Place selection page.
        /// </summary>
        [Encrypt]
        private void SelectCountryPageStore()
        {
            // Saved before anything else, so Next and Back see the current checkbox state when
            // they decide how far to move.
            this.m_PlaceNotInList = this.m_PlaceNotInListCheckBox.Checked;

            // The combo uses the DropDownList style and gets an item selected when the page is
            // shown, so SelectedItem is set here.
            this.m_DivinationData.m_Country = this.m_SelectCountryComboBox.SelectedItem.ToString();

            PlaceRecord selectedPlace = new PlaceRecord();

            // Needs a selected row. The country page selects one whenever the list is loaded or
            // shown; a click on empty space or a ctrl-click clears it, and the first row is then
            // the fallback.
            if (this.m_PlacesListView.SelectedItems.Count == 0)
            {
                this.m_PlacesListView.Items[0].Selected = true;
            }

            string selectedItem = this.m_PlacesListView.SelectedItems[0].Text;

            // Looks the row's name up in the loaded records; if no record matches, selectedPlace
            // stays the new, unset PlaceRecord created above.
            foreach (PlaceRecord place in this.m_DisplayedPlaces)
            {
                if (place.m_Name == selectedItem)
                {
                    selectedPlace = place;
                    break;
                }
            }

            // Copies the place name, the longitude and both hemispheres; if the coordinates page
            // is shown next, these become its starting values.
            this.m_DivinationData.m_Place = selectedPlace.m_Name;
            this.m_DivinationData.m_UserData.LongitudeDegrees = selectedPlace.LongitudeDegrees;
            this.m_DivinationData.m_UserData.LongitudeMinutes = selectedPlace.LongitudeMinutes;
            this.m_DivinationData.m_UserData.LongitudeHemisphere = selectedPlace.LongitudeHemisphere;
            this.m_DivinationData.m_UserData.LatitudeHemisphere = selectedPlace.LatitudeHemisphere;
        }

        /// <summary>
        ///   Initialize Coordinates page and enables or disables buttons, if Coordinates page is actived.
        /// </summary>
        [Encrypt]
        private void OnSetCoordinatesPageActive()
        {
            // This page has its own country combo; it is matched to the stored country by exact
            // text and left unchanged when no item matches.
            foreach (string country in this.m_CountryComboBox.Items)
            {
                if (country == this.m_DivinationData.m_Country)
                {
                    this.m_CountryComboBox.SelectedItem = country;

                    break;
                }
            }

            this.m_PlaceOfBirthNameTextBox.Text = this.m_DivinationData.m_Place;
            // Integer values always give non-empty text, so in the final check below only an empty
            // place name can disable Next.
            this.m_DegreesTextBox.Text = this.m_DivinationData.m_UserData.LongitudeDegrees.ToString();
            this.m_MinutesTextBox.Text = this.m_DivinationData.m_UserData.LongitudeMinutes.ToString();

            // Longitude.
            if (this.m_DivinationData.m_UserData.LongitudeHemisphere == UserData.Longitude.Western)
            {
                // Both hemisphere combos hold two items loaded from resources; index 0 is treated
                // as western here and as northern below, the same mapping SetCoordinatesPageStore
                // uses.
                this.m_WestOrEastComboBox.SelectedIndex = 0;
            }
            else
            {
                this.m_WestOrEastComboBox.SelectedIndex = 1;
            }

            // Latitude.
            if (this.m_DivinationData.m_UserData.LatitudeHemisphere == UserData.Latitude.Nothern)
            {
                this.m_NorthOrSouthComboBox.SelectedIndex = 0;
            }
            else
            {
                this.m_NorthOrSouthComboBox.SelectedIndex = 1;
            }

            // No edits in Coordinates page.
            if (this.m_PlaceOfBirthNameTextBox.Text.Length == 0 || this.m_DegreesTextBox.Text.Length == 0
                || this.m_MinutesTextBox.Text.Length == 0)
            {
                // This check only disables Next; enabling is left to
                // OnSetCoordinatesPageTextChanged, which the text assignments above trigger
                // whenever they change a box.
                this.m_NextButton.Enabled = false;
            }
        }

        /// <summary>
        ///   Stores in DivinationData info from Coordinates page.
        /// </summary>
        [Encrypt]
        private void SetCoordinatesPageStore()
        {
            // Overwrites the country and place chosen on the previous page with what was picked or
            // typed here.
            this.m_DivinationData.m_Country = this.m_CountryComboBox.SelectedItem.ToString();
            this.m_DivinationData.m_Place = this.m_PlaceOfBirthNameTextBox.Text;
            // Convert.ToInt32 throws FormatException on text that is not a number and
            // OverflowException past int.MaxValue. The key handlers limit typed input to digits
            // and Backspace. A box emptied before Back keeps the value stored before.
            if (this.m_DegreesTextBox.Text.Length > 0)
            {
                this.m_DivinationData.m_UserData.LongitudeDegrees = Convert.ToInt32(this.m_DegreesTextBox.Text);
            }

            if (this.m_MinutesTextBox.Text.Length > 0)
            {
                this.m_DivinationData.m_UserData.LongitudeMinutes = Convert.ToInt32(this.m_MinutesTextBox.Text);
            }

            // Longitude.
            if (this.m_WestOrEastComboBox.SelectedIndex == 0)
            {
                // Index 0 means western and any other index means eastern, matching how the page
                // was filled.
                this.m_DivinationData.m_UserData.LongitudeHemisphere = UserData.Longitude.Western;
            }
            else
            {
                this.m_DivinationData.m_UserData.LongitudeHemisphere = UserData.Longitude.Eastern;
            }

            // Latitude.
            if (this.m_NorthOrSouthComboBox.SelectedIndex == 0)
            {
                // Index 0 means northern; any other index, including -1 when nothing is selected,
                // means southern.
                this.m_DivinationData.m_UserData.LatitudeHemisphere = UserData.Latitude.Nothern;
            }
            else
            {
                this.m_DivinationData.m_UserData.LatitudeHemisphere = UserData.Latitude.Southern;
            }
        }

        /// <summary>
        ///   Initialize Time of birth page, bounds of datetimepicker, and enables or disables
        ///   buttons, if Time of birth page is actived.
        /// </summary>
        [Encrypt]
        private void OnSelectTimeOfBirthPageActive()
        {
            // Setting the value raises ValueChanged, which re-checks the DST checkbox against
            // whatever timezone is selected at that moment; the value must lie inside the bounds
            // SetMinMaxDate gave the picker during Load.
            this.m_BirthDateTimePicker.Value = this.m_DivinationData.m_UserData.TimeOfBirth;

            //No timezone specified.
            if (this.m_DivinationData.m_UserData.TimeZoneName.Length == 0)
            {
                // Choosing the first name raises SelectedIndexChanged, which sets whether the DST
                // checkbox is enabled; the return skips restoring its checked state.
                this.m_TimezoneListBox.SelectedIndex = 0;

                return;
            }

            //Timezone was specified.
            foreach (string item in this.m_TimezoneListBox.Items)
            {
                if (item == this.m_DivinationData.m_UserData.TimeZoneName)
                {
                    // Restores the stored timezone by exact name; if no name matches, the list
                    // keeps its earlier selection.
                    this.m_TimezoneListBox.SelectedItem = item;

                    break;
                }
            }

            // Applied on every visit so the checkbox matches what SelectTimeOfBirthPageStore last
            // saved.
            this.m_NotConsiderDSTCheckBox.Checked = this.m_DivinationData.m_UserData.NotConsiderDST;
        }

        private void OnFinishPageActive()
        {
            // On the last page, Next serves as the confirm button; Deselected restores its caption
            // when the page is left.
            this.m_NextButton.Text = "Finish";
        }

        /// <summary>
        ///   Stores in DivinationData info from Time of birth page.
        /// </summary>
        [Encrypt]
        private void SelectTimeOfBirthPageStore()
        {
            this.m_DivinationData.m_UserData.TimeOfBirth = this.m_BirthDateTimePicker.Value;
            // Stored as the list item's text, the same name OnSelectTimeOfBirthPageActive compares
            // against to restore the selection.
            this.m_DivinationData.m_UserData.TimeZoneName = this.m_TimezoneListBox.SelectedItem.ToString();

            // While the checkbox is disabled, the stored flag keeps its earlier value, so a flag
            // set for a DST moment stays after a later switch to a time or zone without DST.
            if (this.m_NotConsiderDSTCheckBox.Enabled)
            {
                // Not consider DST.
                this.m_DivinationData.m_UserData.NotConsiderDST = this.m_NotConsiderDSTCheckBox.Checked;
            }
        }

        /// <summary>
        ///   Enables buttons after deselection of wizard page.
        /// </summary>
        /// <param name="sender">
        /// Selected wizard page is sender object.
        /// </param>
        /// <param name="eventArgs">
        /// Deselect page event arguments to specify, what exactly page was deselected.
        /// </param>
        [Encrypt]
        private void WizardPagesDeselected(object sender, TabControlEventArgs eventArgs)
        {
            if (eventArgs.TabPage == this.m_WelcomePage)
            {
                // Back was disabled on the welcome page; leaving that page makes Back usable on
                // the later pages.
                this.m_BackButton.Enabled = true;
            }
            else if (eventArgs.TabPage == m_FinishPage)
            {
                // Undoes the Finish caption set by OnFinishPageActive, for example after Back from
                // the last page.
                this.m_NextButton.Text = "Next >";
            }
        }

        /// <summary>
        ///   Checks, to what page should go from selected block by clicking "Next" button.
        /// </summary>
        /// <param name="sender">
        /// NextButton is a sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event Arguments about click event.
        /// </param>
        [Encrypt]
        private void NextButtonClick(object sender, EventArgs eventArgs)
        {
            // Checks current page to store data and go to correct page.
            if (this.m_WizardPages.SelectedTab == this.m_DivinationNamePage)
            {
                // Fetches all stored divinations so the typed name can be compared with each of
                // them.
                ArrayList allNames = this.m_DataStorage.GetAllDivinationData();

                bool isExist = false;
                foreach (DivinationData name in allNames)
                {
                    // Exact, case-sensitive comparison: with a stored name Alpha, typing Alpha is
                    // rejected, but alpha, or Alpha followed by a space, is accepted.
                    if (name.m_DivinationName == this.m_DivinationNameTextBox.Text)
                    {
                        isExist = true;

                        break;
                    }
                }

                if (isExist)
                {
                    string messageBoxText = "The divination \"" + this.m_DivinationNameTextBox.Text
                      + "\" is already exist!\nPlease, specify other divination name!";
                    MessageBox.Show(messageBoxText, "New Divination Wizard", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    // Returning before the store call and the index change keeps the user on the
                    // name page with the typed text intact.
                    return;
                }

                this.DivinationNamePageStore();
            }
            else if (this.m_WizardPages.SelectedTab == this.m_SetCoordinatesPage)
            {
                // The coordinates page only stores here; the shared increment at the end moves to
                // the time page.
                this.SetCoordinatesPageStore();
            }
            else if (this.m_WizardPages.SelectedTab == this.m_SelectCountryPage)
            {
                this.SelectCountryPageStore();

                if (!this.m_PlaceNotInList)
                {
                    // The coordinates of a place picked from the list are already stored, so the
                    // index jumps from 2 to 4, past the coordinates page to the time page.
                    this.m_WizardPages.SelectedIndex += 2;

                    return;
                }
            }
            else if (this.m_WizardPages.SelectedTab == this.m_TimeOfBirthPage)
            {
                this.SelectTimeOfBirthPageStore();
            }
            else if (this.m_WizardPages.SelectedTab == m_FinishPage)
            {
                // Confirming on the finish page ends the wizard with an OK result, which tells it
                // apart from Cancel.
                this.DialogResult = DialogResult.OK;
                this.Close();
            }

            // Every other page moves forward by one, and the Selected handler then initializes the
            // new page.
            this.m_WizardPages.SelectedIndex++;
        }

        /// <summary>
        ///   Checks, to what page should go from selected block by clicking "Back" button.
        /// </summary>
        /// <param name="sender">
        /// BackButton is a sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event Arguments about click event.
        /// </param>
        [Encrypt]
        private void BackButtonClick(object sender, EventArgs eventArgs)
        {
            // Checks current page to store data and go to correct page.
            if (this.m_WizardPages.SelectedTab == this.m_TimeOfBirthPage)
            {
                // Each Back stores the current page first, so values entered here are still there
                // when the user returns.
                this.SelectTimeOfBirthPageStore();

                if (!this.m_PlaceNotInList)
                {
                    // Mirror of the forward jump: when the place came from the list, Back goes
                    // from index 4 to index 2, past the coordinates page.
                    this.m_WizardPages.SelectedIndex -= 2;

                    return;
                }
            }
            else if (this.m_WizardPages.SelectedTab == this.m_SetCoordinatesPage)
            {
                this.SetCoordinatesPageStore();
            }
            else if (this.m_WizardPages.SelectedTab == this.m_SelectCountryPage)
            {
                this.SelectCountryPageStore();
            }
            else if (this.m_WizardPages.SelectedTab == this.m_DivinationNamePage)
            {
                // Back skips the duplicate-name check, which runs only when Next leaves this page;
                // storing here lets OnSetDivinationNamePageActive refill the boxes on return.
                this.DivinationNamePageStore();
            }

            this.m_WizardPages.SelectedIndex--;
        }

        /// <summary>
        ///   Cancel Wizard (close).
        /// </summary>
        /// <param name="sender">
        /// CancelButton is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event Arguments about click event.
        /// </param>
        private void CancelButtonClick(object sender, EventArgs eventArgs)
        {
            // Ends the wizard with a Cancel result from any page; the data gathered so far stays
            // in DivinationData.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        [Encrypt]
        private void SelectCountryComboBoxSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // Shows the wait cursor while the place list is rebuilt; it is reset at the end of the
            // method.
            this.Cursor = Cursors.WaitCursor;

            // Clearing first keeps rows of the previous country out of the view, and
            // m_DisplayedPlaces is replaced next so it stays in step with the rows.
            this.m_PlacesListView.Items.Clear();
            this.m_DisplayedPlaces = PlaceRecord.GetPlacesForCountry((string)this.m_SelectCountryComboBox.SelectedItem);

            foreach (PlaceRecord place in this.m_DisplayedPlaces)
            {
                // The columns are name, division and population; only the name is used later to
                // find the record again.
                ListViewItem placeItem = new ListViewItem(place.m_Name);
                placeItem.SubItems.Add(place.m_Division);
                placeItem.SubItems.Add(place.m_Population);
                this.m_PlacesListView.Items.Add(placeItem);
            }

            this.m_PlacesCount.Text = this.m_DisplayedPlaces.Count + " places loaded";

            // Selecting the first row lets Next proceed without a click; the view sorts ascending,
            // so this is the alphabetically first place, not the first record loaded.
            this.m_PlacesListView.Items[0].Selected = true;
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        ///   Initialize New Divination wizard on Loading.
        /// </summary>
        /// <param name="sender">
        /// New Divination form is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event Arguments about FormLoad event.
        /// </param>
        [Encrypt]
        private void NewDivinationWizardFormLoad(object sender, EventArgs eventArgs)
        {
            // Every string field starts empty, which the page initializers read as nothing entered
            // yet: no name, no country, no timezone.
            this.m_DivinationData.m_Country = string.Empty;
            this.m_DivinationData.m_Place = string.Empty;
            this.m_DivinationData.m_DivinationName = string.Empty;
            this.m_DivinationData.m_FirstName = string.Empty;
            this.m_DivinationData.m_LastName = string.Empty;
            // The picker starts at today's date at midnight.
            this.m_DivinationData.m_UserData.TimeOfBirth = DateTime.Today;
            this.m_DivinationData.m_UserData.Sex = HoMapLoMapBase.Gender.Male;
            // The timezone list holds Olson names, so the stored name type is set to match.
            this.m_DivinationData.m_UserData.TimeZoneType = UserData.TimezoneNameType.Olson;
            this.m_DivinationData.m_UserData.TimeZoneName = string.Empty;
            this.m_PlaceNotInList = false;

            // The lists are filled before any page is shown; SetMinMaxDate then replaces the
            // picker's designer-set minimum with the range of the timezone data.
            this.AddTimezonesInListBox();
            this.AddCountriesToComboBoxes();
            this.SetMinMaxDate();
        }

        /// <summary>
        ///   Add all timezones in TimeZone select box.
        /// </summary>
        /// <remarks>
        ///    Add all regions and codes. Is used to add all TimeZones to list box to select current place
        ///    timezone on new Divination wizard.
        /// </remarks>
        [Encrypt]
        private void AddTimezonesInListBox()
        {
            // Cleared first so that a second call does not add the names twice; the list box's
            // Sorted setting orders them alphabetically.
            this.m_TimezoneListBox.Items.Clear();

            foreach (string timezoneName in OlsonTimeZone.AllNames)
            {
                this.m_TimezoneListBox.Items.Add(timezoneName);
            }
        }

        /// <summary>
        ///   Sets bounds of the birth date picker to the range supported by the timezone data.
        /// </summary>
        private void SetMinMaxDate()
        {
            // TimeOfBirth values outside this range cannot be shown, because the picker rejects
            // values beyond its bounds.
            this.m_BirthDateTimePicker.MinDate = OlsonTimeZone.MinTime;
            this.m_BirthDateTimePicker.MaxDate = OlsonTimeZone.MaxTime;
        }

        /// <summary>
        ///   Add all countries in SelectCountry ComboBox.
        /// </summary>
        /// <remarks>
        ///    Add all countries in SelectCountry ComboBox. Is used to select countries ComboBoxes
        ///    on new Divination wizard.
        /// </remarks>
        [Encrypt]
        private void AddCountriesToComboBoxes()
        {
            // Both country combos get the same list, so a country picked on one page can be found
            // by exact text on the other.
            foreach (string country in PlaceRecord.GetCountryNames())
            {
                this.m_SelectCountryComboBox.Items.Add(country);
                this.m_CountryComboBox.Items.Add(country);
            }
        }

        /// <summary>
        ///   Opens the online map to look up coordinates.
        /// </summary>
        /// <param name="sender">
        /// GoToGoogleEarth link is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event argument about clicking on link.
        /// </param>
        [Encrypt]
        private void GoToGoogleEarthLinkClicked(object sender, LinkLabelLinkClickedEventArgs eventArgs)
        {
            // The shell passes the address to the program the system associates with it, with no
            // owner window and no check of the result.
            WindowsShell.ShellExecute(
              IntPtr.Zero, "open", "http://maps.google.com", string.Empty, string.Empty, WindowsShell.ShowCommands.SW_SHOW);
        }

        /// <summary>
        ///   Checks timezone specified for daylight saving time - if not enable "Consider Daylight saving
        ///   time" checkbox, if yes - disables it.
        /// </summary>
        [Encrypt]
        private void EnableOrDisableDSTCheckbox()
        {
            // There is nothing to test while no timezone is selected, for example when the picker
            // value changes before the list has a selection.
            if (this.m_TimezoneListBox.SelectedItems.Count == 0)
            {
                return;
            }

            // Looks the zone up by its Olson name and casts the result, so the list must hold
            // names that this lookup accepts.
            OlsonTimeZone selectedTimeZone
              = (OlsonTimeZone)OlsonTimeZone.GetInstanceFromOlsonName(
                this.m_TimezoneListBox.SelectedItems[0].ToString());

            // Tests the picked moment itself: a moment inside the zone's daylight saving period
            // enables the checkbox, and a moment outside it disables the checkbox.
            if (selectedTimeZone.IsDaylightSavingTime(this.m_BirthDateTimePicker.Value))
            {
                this.m_NotConsiderDSTCheckBox.Enabled = true;
            }
            else
            {
                this.m_NotConsiderDSTCheckBox.Enabled = false;
            }
        }

        /// <summary>
        ///   Checks DivinationName page for correct user input.
        /// </summary>
        /// <param name="sender">
        /// Divination name page is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event Arguments about TextChanged event.
        /// </param>
        [Encrypt]
        private void OnDivinationPageTextChanged(object sender, EventArgs eventArgs)
        {
            // Runs on each keystroke in any of the three boxes; a box holding only spaces counts
            // as filled.
            if (this.m_FirstNameTextBox.Text.Length > 0 && this.m_LastNameTextBox.Text.Length > 0
                && this.m_DivinationNameTextBox.Text.Length > 0)
            {
                this.m_NextButton.Enabled = true;
            }
            else
            {
                this.m_NextButton.Enabled = false;
            }
        }

        /// <summary>
        ///   Checks Coordinate page on correct key down input (only numbers).
        /// </summary>
        /// <param name="sender">
        /// On Coordinates page is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event Arguments about KeyDown event.
        /// </param>
        [Encrypt]
        private void OnSetCoordinatesPageKeyDown(object sender, KeyEventArgs eventArgs)
        {
            // Reset on every key so that a rejected key does not block the next one.
            this.m_NonNumberEntered = false;

            // Allowed keys are top-row digits without Shift, keypad digits and Backspace. Keys
            // that type no character, such as arrows or Delete, raise no KeyPress, so marking
            // them has no effect.
            if (eventArgs.Shift || (eventArgs.KeyCode < Keys.D0) || (eventArgs.KeyCode > Keys.D9))
            {
                if ((eventArgs.KeyCode < Keys.NumPad0) || (eventArgs.KeyCode > Keys.NumPad9))
                {
                    if (eventArgs.KeyCode != Keys.Back)
                    {
                        // For example, Shift with the top-row 5, a letter or a minus sign is
                        // flagged, and its character is then dropped in KeyPress.
                        this.m_NonNumberEntered = true;
                    }
                }
            }
        }

        /// <summary>
        ///   Checks Coordinate page on correct key pressed input (only numbers).
        /// </summary>
        /// <param name="sender">
        /// On Coordinates page is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event Arguments about KeyPressed event.
        /// </param>
        private void OnSetCoordinatesPageKeyPress(object sender, KeyPressEventArgs eventArgs)
        {
            if (this.m_NonNumberEntered)
            {
                // Marking the event handled stops the text box from inserting the flagged
                // character.
                eventArgs.Handled = true;
            }
        }

        /// <summary>
        ///   Checks Coordinates page for correct user input.
        /// </summary>
        /// <param name="sender">
        /// Coordinates page is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event Arguments about TextChanged event.
        /// </param>
        private void OnSetCoordinatesPageTextChanged(object sender, EventArgs eventArgs)
        {
            // Same rule as on the name page: Next is enabled only while place, degrees and minutes
            // all hold text.
            if (this.m_PlaceOfBirthNameTextBox.Text.Length > 0 && this.m_DegreesTextBox.Text.Length > 0
                && this.m_MinutesTextBox.Text.Length > 0)
            {
                this.m_NextButton.Enabled = true;
            }
            else
            {
                this.m_NextButton.Enabled = false;
            }
        }

        /// <summary>
        ///   Handles value change event for datetime picker.
        /// </summary>
        /// <param name="sender">
        /// Datetime picker is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments about date value change.
        /// </param>
        /// <remarks>
        ///    Checks timezone specified for daylight saving time - if not enable "Consider Daylight saving
        ///    time" checkbox, if yes - disables it.
        /// </remarks>
        private void OnBirthDateTimePickerValueChanged(object sender, EventArgs eventArgs)
        {
            // A new birth moment can move into or out of daylight saving, so the checkbox state is
            // computed again.
            this.EnableOrDisableDSTCheckbox();
        }

        /// <summary>
        ///   Handles changes in list box selection.
        /// </summary>
        /// <param name="sender">
        /// List box is sender.
        /// </param>
        /// <param name="eventArgs">
        /// Event arguments about change in timezone list box selection.
        /// </param>
        /// <remarks>
        ///    Checks timezone specified for daylight saving time - if not enable "Consider Daylight saving
        ///    time" checkbox, if yes - disables it.
        /// </remarks>
        private void OnTimezoneListBoxSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // A different zone may or may not be in daylight saving at the picked moment, so the
            // checkbox state is computed again.
            this.EnableOrDisableDSTCheckbox();
        }

        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// Indicates disposing state.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // components holds non-control components, if any; base.Dispose takes care of the
            // form's child controls.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///   Creates and lays out the wizard controls.
        /// </summary>
        private void InitializeComponent()
        {
            global::System.Windows.Forms.Label label1;
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(NewDivinationWizardForm));
            this.m_CancelButton = new global::System.Windows.Forms.Button();
            this.m_NextButton = new global::System.Windows.Forms.Button();
            this.m_BackButton = new global::System.Windows.Forms.Button();
            this.m_WizardPages = new global::System.Windows.Forms.TabControl();
            this.m_WelcomePage = new global::System.Windows.Forms.TabPage();
            this.m_DivinationNamePage = new global::System.Windows.Forms.TabPage();
            this.m_FemaleRadioButton = new global::System.Windows.Forms.RadioButton();
            this.m_MaleRadioButton = new global::System.Windows.Forms.RadioButton();
            this.m_DivinationNameTextBox = new global::System.Windows.Forms.TextBox();
            this.m_LastNameTextBox = new global::System.Windows.Forms.TextBox();
            this.m_FirstNameTextBox = new global::System.Windows.Forms.TextBox();
            this.m_SelectCountryPage = new global::System.Windows.Forms.TabPage();
            this.m_PlacesCount = new global::System.Windows.Forms.Label();
            this.m_SelectCountryComboBox = new global::System.Windows.Forms.ComboBox();
            this.m_PlaceNotInListCheckBox = new global::System.Windows.Forms.CheckBox();
            this.m_PlacesListView = new global::System.Windows.Forms.ListView();
            this.cheader2 = new global::System.Windows.Forms.ColumnHeader();
            this.cheader7 = new global::System.Windows.Forms.ColumnHeader();
            this.cheader8 = new global::System.Windows.Forms.ColumnHeader();
            this.m_SetCoordinatesPage = new global::System.Windows.Forms.TabPage();
            this.label18 = new global::System.Windows.Forms.Label();
            this.m_PlaceOfBirthNameTextBox = new global::System.Windows.Forms.TextBox();
            this.m_NorthOrSouthComboBox = new global::System.Windows.Forms.ComboBox();
            this.goToGoogleEarth = new global::System.Windows.Forms.LinkLabel();
            this.m_WestOrEastComboBox = new global::System.Windows.Forms.ComboBox();
            this.label19 = new global::System.Windows.Forms.Label();
            this.label20 = new global::System.Windows.Forms.Label();
            this.m_MinutesTextBox = new global::System.Windows.Forms.TextBox();
            this.m_DegreesTextBox = new global::System.Windows.Forms.TextBox();
            this.m_CountryComboBox = new global::System.Windows.Forms.ComboBox();
            this.label21 = new global::System.Windows.Forms.Label();
            this.m_TimeOfBirthPage = new global::System.Windows.Forms.TabPage();
            this.m_NotConsiderDSTCheckBox = new global::System.Windows.Forms.CheckBox();
            this.m_TimezoneListBox = new global::System.Windows.Forms.ListBox();
            this.m_BirthDateTimePicker = new global::System.Windows.Forms.DateTimePicker();
            this.m_FinishPage = new global::System.Windows.Forms.TabPage();
            label1 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label6 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label5 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label8 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label7 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label9 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label10 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label13 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label14 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label15 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label16 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label22 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label23 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label24 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label25 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label26 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label4 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label17 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label2 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label3 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label11 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label12 = new global::System.Windows.Forms.Label();
            global::System.Windows.Forms.Label label27 = new global::System.Windows.Forms.Label();
            this.m_WizardPages.SuspendLayout();
            this.m_WelcomePage.SuspendLayout();
            this.m_DivinationNamePage.SuspendLayout();
            this.m_SelectCountryPage.SuspendLayout();
            this.m_SetCoordinatesPage.SuspendLayout();
            this.m_TimeOfBirthPage.SuspendLayout();
            this.m_FinishPage.SuspendLayout();
            this.SuspendLayout();
            //
            // label1
            //
            label1.BackColor = global::System.Drawing.SystemColors.Control;
            label1.FlatStyle = global::System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(label1, "label1");
            label1.ForeColor = global::System.Drawing.SystemColors.ControlText;
            label1.Name = "label1";
            //
            // label6
            //
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            //
            // label5
            //
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            //
            // label8
            //
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            //
            // label7
            //
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            //
            // label9
            //
            resources.ApplyResources(label9, "label9");
            label9.Name = "label9";
            //
            // label10
            //
            resources.ApplyResources(label10, "label10");
            label10.Name = "label10";
            //
            // label13
            //
            resources.ApplyResources(label13, "label13");
            label13.Name = "label13";
            //
            // label14
            //
            resources.ApplyResources(label14, "label14");
            label14.Name = "label14";
            //
            // label15
            //
            resources.ApplyResources(label15, "label15");
            label15.Name = "label15";
            //
            // label16
            //
            resources.ApplyResources(label16, "label16");
            label16.Name = "label16";
            //
            // label22
            //
            resources.ApplyResources(label22, "label22");
            label22.Name = "label22";
            //
            // label23
            //
            resources.ApplyResources(label23, "label23");
            label23.Name = "label23";
            //
            // label24
            //
            resources.ApplyResources(label24, "label24");
            label24.Name = "label24";
            //
            // label25
            //
            resources.ApplyResources(label25, "label25");
            label25.Name = "label25";
            //
            // label26
            //
            resources.ApplyResources(label26, "label26");
            label26.Name = "label26";
            //
            // label4
            //
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            //
            // label17
            //
            resources.ApplyResources(label17, "label17");
            label17.Name = "label17";
            //
            // label2
            //
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            //
            // label3
            //
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            //
            // label11
            //
            resources.ApplyResources(label11, "label11");
            label11.Name = "label11";
            //
            // label12
            //
            label12.BackColor = global::System.Drawing.SystemColors.Control;
            label12.FlatStyle = global::System.Windows.Forms.FlatStyle.Flat;
            resources.ApplyResources(label12, "label12");
            label12.ForeColor = global::System.Drawing.SystemColors.ControlText;
            label12.Name = "label12";
            //
            // label27
            //
            resources.ApplyResources(label27, "label27");
            label27.Name = "label27";
            //
            // m_CancelButton
            //
            this.m_CancelButton.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_CancelButton, "m_CancelButton");
            this.m_CancelButton.Name = "m_CancelButton";
            this.m_CancelButton.UseVisualStyleBackColor = true;
            this.m_CancelButton.Click += new global::System.EventHandler(this.CancelButtonClick);
            //
            // m_NextButton
            //
            resources.ApplyResources(this.m_NextButton, "m_NextButton");
            this.m_NextButton.Name = "m_NextButton";
            this.m_NextButton.UseVisualStyleBackColor = true;
            this.m_NextButton.Click += new global::System.EventHandler(this.NextButtonClick);
            //
            // m_BackButton
            //
            resources.ApplyResources(this.m_BackButton, "m_BackButton");
            this.m_BackButton.Name = "m_BackButton";
            this.m_BackButton.UseVisualStyleBackColor = true;
            this.m_BackButton.Click += new global::System.EventHandler(this.BackButtonClick);
            //
            // m_WizardPages
            //
            resources.ApplyResources(this.m_WizardPages, "m_WizardPages");
            this.m_WizardPages.Controls.Add(this.m_WelcomePage);
            this.m_WizardPages.Controls.Add(this.m_DivinationNamePage);
            this.m_WizardPages.Controls.Add(this.m_SelectCountryPage);
            this.m_WizardPages.Controls.Add(this.m_SetCoordinatesPage);
            this.m_WizardPages.Controls.Add(this.m_TimeOfBirthPage);
            this.m_WizardPages.Controls.Add(this.m_FinishPage);
            this.m_WizardPages.Name = "m_WizardPages";
            this.m_WizardPages.SelectedIndex = 0;
            this.m_WizardPages.SizeMode = global::System.Windows.Forms.TabSizeMode.Fixed;
            this.m_WizardPages.Selected += new global::System.Windows.Forms.TabControlEventHandler(this.WizardPagesSelected);
            this.m_WizardPages.Deselected += new global::System.Windows.Forms.TabControlEventHandler(this.WizardPagesDeselected);
            //
            // m_WelcomePage
            //
            this.m_WelcomePage.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_WelcomePage.Controls.Add(label3);
            this.m_WelcomePage.Controls.Add(label1);
            resources.ApplyResources(this.m_WelcomePage, "m_WelcomePage");
            this.m_WelcomePage.Name = "m_WelcomePage";
            this.m_WelcomePage.UseVisualStyleBackColor = true;
            //
            // m_DivinationNamePage
            //
            this.m_DivinationNamePage.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_DivinationNamePage.Controls.Add(label2);
            this.m_DivinationNamePage.Controls.Add(this.m_FemaleRadioButton);
            this.m_DivinationNamePage.Controls.Add(this.m_MaleRadioButton);
            this.m_DivinationNamePage.Controls.Add(label17);
            this.m_DivinationNamePage.Controls.Add(label6);
            this.m_DivinationNamePage.Controls.Add(label4);
            this.m_DivinationNamePage.Controls.Add(label8);
            this.m_DivinationNamePage.Controls.Add(label5);
            this.m_DivinationNamePage.Controls.Add(this.m_DivinationNameTextBox);
            this.m_DivinationNamePage.Controls.Add(this.m_LastNameTextBox);
            this.m_DivinationNamePage.Controls.Add(this.m_FirstNameTextBox);
            resources.ApplyResources(this.m_DivinationNamePage, "m_DivinationNamePage");
            this.m_DivinationNamePage.Name = "m_DivinationNamePage";
            this.m_DivinationNamePage.UseVisualStyleBackColor = true;
            //
            // m_FemaleRadioButton
            //
            resources.ApplyResources(this.m_FemaleRadioButton, "m_FemaleRadioButton");
            this.m_FemaleRadioButton.Name = "m_FemaleRadioButton";
            this.m_FemaleRadioButton.TabStop = true;
            this.m_FemaleRadioButton.UseVisualStyleBackColor = true;
            //
            // m_MaleRadioButton
            //
            resources.ApplyResources(this.m_MaleRadioButton, "m_MaleRadioButton");
            this.m_MaleRadioButton.Name = "m_MaleRadioButton";
            this.m_MaleRadioButton.TabStop = true;
            this.m_MaleRadioButton.UseVisualStyleBackColor = true;
            //
            // m_DivinationNameTextBox
            //
            this.m_DivinationNameTextBox.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.m_DivinationNameTextBox, "m_DivinationNameTextBox");
            this.m_DivinationNameTextBox.Name = "m_DivinationNameTextBox";
            this.m_DivinationNameTextBox.TextChanged += new global::System.EventHandler(this.OnDivinationPageTextChanged);
            //
            // m_LastNameTextBox
            //
            this.m_LastNameTextBox.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.m_LastNameTextBox, "m_LastNameTextBox");
            this.m_LastNameTextBox.Name = "m_LastNameTextBox";
            this.m_LastNameTextBox.TextChanged += new global::System.EventHandler(this.OnDivinationPageTextChanged);
            //
            // m_FirstNameTextBox
            //
            this.m_FirstNameTextBox.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.m_FirstNameTextBox, "m_FirstNameTextBox");
            this.m_FirstNameTextBox.Name = "m_FirstNameTextBox";
            this.m_FirstNameTextBox.TextChanged += new global::System.EventHandler(this.OnDivinationPageTextChanged);
            //
            // m_SelectCountryPage
            //
            this.m_SelectCountryPage.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_SelectCountryPage.Controls.Add(this.m_PlacesCount);
            this.m_SelectCountryPage.Controls.Add(this.m_SelectCountryComboBox);
            this.m_SelectCountryPage.Controls.Add(this.m_PlaceNotInListCheckBox);
            this.m_SelectCountryPage.Controls.Add(this.m_PlacesListView);
            this.m_SelectCountryPage.Controls.Add(label10);
            this.m_SelectCountryPage.Controls.Add(label9);
            this.m_SelectCountryPage.Controls.Add(label7);
            resources.ApplyResources(this.m_SelectCountryPage, "m_SelectCountryPage");
            this.m_SelectCountryPage.Name = "m_SelectCountryPage";
            this.m_SelectCountryPage.UseVisualStyleBackColor = true;
            //
            // m_PlacesCount
            //
            resources.ApplyResources(this.m_PlacesCount, "m_PlacesCount");
            this.m_PlacesCount.Name = "m_PlacesCount";
            //
            // m_SelectCountryComboBox
            //
            this.m_SelectCountryComboBox.DropDownHeight = 206;
            this.m_SelectCountryComboBox.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_SelectCountryComboBox, "m_SelectCountryComboBox");
            this.m_SelectCountryComboBox.Name = "m_SelectCountryComboBox";
            this.m_SelectCountryComboBox.Sorted = true;
            this.m_SelectCountryComboBox.SelectedIndexChanged += new global::System.EventHandler(this.SelectCountryComboBoxSelectedIndexChanged);
            //
            // m_PlaceNotInListCheckBox
            //
            resources.ApplyResources(this.m_PlaceNotInListCheckBox, "m_PlaceNotInListCheckBox");
            this.m_PlaceNotInListCheckBox.Name = "m_PlaceNotInListCheckBox";
            this.m_PlaceNotInListCheckBox.UseVisualStyleBackColor = true;
            //
            // m_PlacesListView
            //
            resources.ApplyResources(this.m_PlacesListView, "m_PlacesListView");
            this.m_PlacesListView.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_PlacesListView.Columns.AddRange(new global::System.Windows.Forms.ColumnHeader[] { this.cheader2, this.cheader7, this.cheader8 });
            this.m_PlacesListView.FullRowSelect = true;
            this.m_PlacesListView.GridLines = true;
            this.m_PlacesListView.HeaderStyle = global::System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.m_PlacesListView.HideSelection = false;
            this.m_PlacesListView.MultiSelect = false;
            this.m_PlacesListView.Name = "m_PlacesListView";
            this.m_PlacesListView.Sorting = global::System.Windows.Forms.SortOrder.Ascending;
            this.m_PlacesListView.UseCompatibleStateImageBehavior = false;
            this.m_PlacesListView.View = global::System.Windows.Forms.View.Details;
            //
            // cheader2
            //
            resources.ApplyResources(this.cheader2, "cheader2");
            //
            // cheader7
            //
            resources.ApplyResources(this.cheader7, "cheader7");
            //
            // cheader8
            //
            resources.ApplyResources(this.cheader8, "cheader8");
            //
            // m_SetCoordinatesPage
            //
            this.m_SetCoordinatesPage.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_SetCoordinatesPage.Controls.Add(this.label18);
            this.m_SetCoordinatesPage.Controls.Add(this.m_PlaceOfBirthNameTextBox);
            this.m_SetCoordinatesPage.Controls.Add(this.m_NorthOrSouthComboBox);
            this.m_SetCoordinatesPage.Controls.Add(this.goToGoogleEarth);
            this.m_SetCoordinatesPage.Controls.Add(this.m_WestOrEastComboBox);
            this.m_SetCoordinatesPage.Controls.Add(label16);
            this.m_SetCoordinatesPage.Controls.Add(this.label19);
            this.m_SetCoordinatesPage.Controls.Add(label15);
            this.m_SetCoordinatesPage.Controls.Add(this.label20);
            this.m_SetCoordinatesPage.Controls.Add(label14);
            this.m_SetCoordinatesPage.Controls.Add(this.m_MinutesTextBox);
            this.m_SetCoordinatesPage.Controls.Add(label13);
            this.m_SetCoordinatesPage.Controls.Add(this.m_DegreesTextBox);
            this.m_SetCoordinatesPage.Controls.Add(this.m_CountryComboBox);
            this.m_SetCoordinatesPage.Controls.Add(this.label21);
            resources.ApplyResources(this.m_SetCoordinatesPage, "m_SetCoordinatesPage");
            this.m_SetCoordinatesPage.Name = "m_SetCoordinatesPage";
            this.m_SetCoordinatesPage.UseVisualStyleBackColor = true;
            //
            // label18
            //
            resources.ApplyResources(this.label18, "label18");
            this.label18.Name = "label18";
            //
            // m_PlaceOfBirthNameTextBox
            //
            this.m_PlaceOfBirthNameTextBox.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.m_PlaceOfBirthNameTextBox, "m_PlaceOfBirthNameTextBox");
            this.m_PlaceOfBirthNameTextBox.Name = "m_PlaceOfBirthNameTextBox";
            this.m_PlaceOfBirthNameTextBox.TextChanged += new global::System.EventHandler(this.OnSetCoordinatesPageTextChanged);
            //
            // m_NorthOrSouthComboBox
            //
            this.m_NorthOrSouthComboBox.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_NorthOrSouthComboBox, "m_NorthOrSouthComboBox");
            this.m_NorthOrSouthComboBox.FormattingEnabled = true;
            this.m_NorthOrSouthComboBox.Items.AddRange(new object[] {
                resources.GetString("m_NorthOrSouthComboBox.Items"),
                resources.GetString("m_NorthOrSouthComboBox.Items1") });
            this.m_NorthOrSouthComboBox.Name = "m_NorthOrSouthComboBox";
            //
            // goToGoogleEarth
            //
            resources.ApplyResources(this.goToGoogleEarth, "goToGoogleEarth");
            this.goToGoogleEarth.Name = "goToGoogleEarth";
            this.goToGoogleEarth.TabStop = true;
            this.goToGoogleEarth.LinkClicked += new global::System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.GoToGoogleEarthLinkClicked);
            //
            // m_WestOrEastComboBox
            //
            this.m_WestOrEastComboBox.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_WestOrEastComboBox, "m_WestOrEastComboBox");
            this.m_WestOrEastComboBox.FormattingEnabled = true;
            this.m_WestOrEastComboBox.Items.AddRange(new object[] {
                resources.GetString("m_WestOrEastComboBox.Items"),
                resources.GetString("m_WestOrEastComboBox.Items1") });
            this.m_WestOrEastComboBox.Name = "m_WestOrEastComboBox";
            //
            // label19
            //
            resources.ApplyResources(this.label19, "label19");
            this.label19.Name = "label19";
            //
            // label20
            //
            resources.ApplyResources(this.label20, "label20");
            this.label20.Name = "label20";
            //
            // m_MinutesTextBox
            //
            this.m_MinutesTextBox.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.m_MinutesTextBox, "m_MinutesTextBox");
            this.m_MinutesTextBox.Name = "m_MinutesTextBox";
            this.m_MinutesTextBox.TextChanged += new global::System.EventHandler(this.OnSetCoordinatesPageTextChanged);
            this.m_MinutesTextBox.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.OnSetCoordinatesPageKeyDown);
            this.m_MinutesTextBox.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(this.OnSetCoordinatesPageKeyPress);
            //
            // m_DegreesTextBox
            //
            this.m_DegreesTextBox.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.m_DegreesTextBox, "m_DegreesTextBox");
            this.m_DegreesTextBox.Name = "m_DegreesTextBox";
            this.m_DegreesTextBox.TextChanged += new global::System.EventHandler(this.OnSetCoordinatesPageTextChanged);
            this.m_DegreesTextBox.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.OnSetCoordinatesPageKeyDown);
            this.m_DegreesTextBox.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(this.OnSetCoordinatesPageKeyPress);
            //
            // m_CountryComboBox
            //
            this.m_CountryComboBox.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_CountryComboBox, "m_CountryComboBox");
            this.m_CountryComboBox.Name = "m_CountryComboBox";
            this.m_CountryComboBox.Sorted = true;
            //
            // label21
            //
            resources.ApplyResources(this.label21, "label21");
            this.label21.Name = "label21";
            //
            // m_TimeOfBirthPage
            //
            this.m_TimeOfBirthPage.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_TimeOfBirthPage.Controls.Add(this.m_NotConsiderDSTCheckBox);
            this.m_TimeOfBirthPage.Controls.Add(label26);
            this.m_TimeOfBirthPage.Controls.Add(label25);
            this.m_TimeOfBirthPage.Controls.Add(label23);
            this.m_TimeOfBirthPage.Controls.Add(this.m_TimezoneListBox);
            this.m_TimeOfBirthPage.Controls.Add(label24);
            this.m_TimeOfBirthPage.Controls.Add(label22);
            this.m_TimeOfBirthPage.Controls.Add(this.m_BirthDateTimePicker);
            resources.ApplyResources(this.m_TimeOfBirthPage, "m_TimeOfBirthPage");
            this.m_TimeOfBirthPage.Name = "m_TimeOfBirthPage";
            this.m_TimeOfBirthPage.UseVisualStyleBackColor = true;
            //
            // m_NotConsiderDSTCheckBox
            //
            resources.ApplyResources(this.m_NotConsiderDSTCheckBox, "m_NotConsiderDSTCheckBox");
            this.m_NotConsiderDSTCheckBox.Name = "m_NotConsiderDSTCheckBox";
            this.m_NotConsiderDSTCheckBox.UseVisualStyleBackColor = true;
            //
            // m_TimezoneListBox
            //
            this.m_TimezoneListBox.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.m_TimezoneListBox, "m_TimezoneListBox");
            this.m_TimezoneListBox.FormattingEnabled = true;
            this.m_TimezoneListBox.Name = "m_TimezoneListBox";
            this.m_TimezoneListBox.Sorted = true;
            this.m_TimezoneListBox.SelectedIndexChanged += new global::System.EventHandler(this.OnTimezoneListBoxSelectedIndexChanged);
            //
            // m_BirthDateTimePicker
            //
            resources.ApplyResources(this.m_BirthDateTimePicker, "m_BirthDateTimePicker");
            this.m_BirthDateTimePicker.Format = global::System.Windows.Forms.DateTimePickerFormat.Custom;
            this.m_BirthDateTimePicker.MinDate = new global::System.DateTime(1800, 1, 1, 0, 0, 0, 0);
            this.m_BirthDateTimePicker.Name = "m_BirthDateTimePicker";
            this.m_BirthDateTimePicker.ShowUpDown = true;
            this.m_BirthDateTimePicker.Value = new global::System.DateTime(1983, 5, 20, 11, 15, 0, 0);
            this.m_BirthDateTimePicker.ValueChanged += new global::System.EventHandler(this.OnBirthDateTimePickerValueChanged);
            //
            // m_FinishPage
            //
            this.m_FinishPage.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_FinishPage.Controls.Add(label12);
            this.m_FinishPage.Controls.Add(label27);
            this.m_FinishPage.Controls.Add(label11);
            resources.ApplyResources(this.m_FinishPage, "m_FinishPage");
            this.m_FinishPage.Name = "m_FinishPage";
            this.m_FinishPage.UseVisualStyleBackColor = true;
            //
            // NewDivinationWizardForm
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_WizardPages);
            this.Controls.Add(this.m_BackButton);
            this.Controls.Add(this.m_CancelButton);
            this.Controls.Add(this.m_NextButton);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewDivinationWizardForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = global::System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new global::System.EventHandler(this.NewDivinationWizardFormLoad);
            this.m_WizardPages.ResumeLayout(false);
            this.m_WelcomePage.ResumeLayout(false);
            this.m_WelcomePage.PerformLayout();
            this.m_DivinationNamePage.ResumeLayout(false);
            this.m_DivinationNamePage.PerformLayout();
            this.m_SelectCountryPage.ResumeLayout(false);
            this.m_SelectCountryPage.PerformLayout();
            this.m_SetCoordinatesPage.ResumeLayout(false);
            this.m_SetCoordinatesPage.PerformLayout();
            this.m_TimeOfBirthPage.ResumeLayout(false);
            this.m_TimeOfBirthPage.PerformLayout();
            this.m_FinishPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
