/*
 * Connects the main form to the stored divinations and keeps a cache of computed results and
 * rendered images. The constructor picks a per-user data folder, copying seed files from the
 * executable folder when they are missing, and opens the divination storage there. Each Show
 * method finds or builds a cached PillarsData entry, runs the divination on first use, and asks
 * DivinationVisualizer for an image path only when the cached path is empty. It then passes that
 * path to the form. PillarsData is a value type held in an ArrayList, so every change to a local
 * copy must be stored back through UpdateCachedData. Translation changes and applied edits clear
 * the cached paths and the form's displayed-name markers, which makes the next Show call redraw
 * and refill its lists.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using PillarsDataStorage;
using PillarsVisualizer;
using HoMapLoMap;
using TempFiles;

using IntelliProtectorService.attributes;

namespace FourPillarsOfWisdom
{
    /// <summary>
    /// Owns no UI of its own: the form raises user actions into the public methods here, and these
    /// methods push results back through the form's Show, Fill and Select members.
    /// </summary>
    [Encrypt] internal class PillarsUseCases
    {
        /// <summary>
        /// Both file names are combined with either the per-user application folder or the
        /// executable folder, depending on whether the seed copy succeeded.
        /// </summary>
        private const string DataStorageFileName = "divinations.xml";
        private const string PropertiesFileName = "properties.xml";

        /// <summary>
        /// The form is used both as the output target and as the holder of view state such as the
        /// displayed divination and the lists already filled.
        /// </summary>
        private PillarsMainForm m_PillarsMainForm;
        private DataStorage m_DataStorage;
        private string m_ExecutableFolderPath;
        private string m_DataStoragePath;
        private string m_PropertiesFilePath;
        /// <summary>
        /// Holds boxed PillarsData values, at most one per divination name as long as entries are
        /// added only after a failed FindCachedData lookup.
        /// </summary>
        private ArrayList m_PillarsDataCache;
        /// <summary>
        /// Holds boxed HexagramData values for the hexagram list; it is emptied when the
        /// translation changes, so the list and the images are rebuilt on the next ShowHexagram.
        /// </summary>
        private ArrayList m_HexagramDataCache;
        /// <summary>
        /// Passed by ref to every visualizer call, so all rendered files are registered in this one
        /// collection.
        /// </summary>
        private TempFileCollectionExtended m_TempFileCollection;
        /// <summary>
        /// Passed to every DivinationVisualizer created here; changing it alone does not redraw
        /// anything, so ChangeIChingTranslation also clears the cached paths.
        /// </summary>
        private string m_CurrentTranslation;

        [Encrypt] public PillarsUseCases(PillarsMainForm pillarsMainForm)
        {
            m_PillarsMainForm = pillarsMainForm;
            // BaseDirectory is the folder of the running executable; seed files are copied from
            // here and it also serves as the fallback data folder.
            m_ExecutableFolderPath = AppDomain.CurrentDomain.BaseDirectory;
            string applicationFilesFolderPath = ComposeApplicationFilesFolderPath();
            // The folder is named after Application.ProductName under LocalApplicationData, which
            // gives each Windows user an own copy of the data.
            if (!Directory.Exists(applicationFilesFolderPath))
            {
                Directory.CreateDirectory(applicationFilesFolderPath);
            }
            m_DataStoragePath = Path.Combine(applicationFilesFolderPath, DataStorageFileName);
            m_PropertiesFilePath = Path.Combine(applicationFilesFolderPath, PropertiesFileName);
            // Seeding happens only when the data file is missing locally, so an existing per-user
            // divinations file is never overwritten from the executable folder.
            if (!File.Exists(m_DataStoragePath))
            {
                CopyDataStorageAndPropertiesFileFromProgramFilesToLocalAppData();
            }
            // DataStorage is opened only after the copy step, because that step may switch
            // m_DataStoragePath back to the executable folder.
            m_DataStorage = new DataStorage(m_DataStoragePath);
            m_PillarsDataCache = new ArrayList();
            m_HexagramDataCache = new ArrayList();
            m_TempFileCollection = new TempFileCollectionExtended();
            // Files created through the collection carry this prefix.
            m_TempFileCollection.TempFilePrefix = "pillars";
            m_CurrentTranslation = "Sherill Translation";
        }

        /// <summary>
        /// Copies the divinations file and the properties file into the per-user folder, each only
        /// if it exists next to the executable. If either copy throws, both paths are pointed back
        /// at the executable folder, so storage and properties are read from the same place.
        /// File.Copy without overwrite throws when the target exists, so an existing local
        /// properties file alongside a missing local data file also triggers that fallback.
        /// </summary>
        private void CopyDataStorageAndPropertiesFileFromProgramFilesToLocalAppData()
        {
            try
            {
                string originalDataStoragePath = Path.Combine(m_ExecutableFolderPath, DataStorageFileName);
                if (File.Exists(originalDataStoragePath))
                {
                    File.Copy(originalDataStoragePath, m_DataStoragePath);
                }
                string originalPropertiesFilePath = Path.Combine(m_ExecutableFolderPath, PropertiesFileName);
                if (File.Exists(originalPropertiesFilePath))
                {
                    File.Copy(originalPropertiesFilePath, m_PropertiesFilePath);
                }
            }
            catch (Exception e)
            {
                // Both paths are reset together, even if the data file was already copied, so the
                // two files never come from different folders.
                m_DataStoragePath = Path.Combine(m_ExecutableFolderPath, DataStorageFileName);
                m_PropertiesFilePath = Path.Combine(m_ExecutableFolderPath, PropertiesFileName);
            }
        }

        /// <summary>
        /// Only the constructor calls this; the result is the per-user folder that it creates if
        /// absent.
        /// </summary>
        private string ComposeApplicationFilesFolderPath()
        {
            return Path.Combine(GetLocalApplicationDataPath(), Application.ProductName);
        }

        private string GetLocalApplicationDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        }

        public string ExecutableFolderPath
        {
            get
            {
                return m_ExecutableFolderPath;
            }
        }

        /// <summary>
        /// Rebuilds the divinations list from storage and decides whether to open the
        /// new-divination wizard. It runs at startup and again after a deletion. PillarsProperties
        /// is reread from disk each time, so the ShowIChingCards flag on the form follows the saved
        /// file.
        /// </summary>
        [Encrypt] public void ApplicationStart()
        {
            PillarsProperties pillarsProperties = new PillarsProperties(m_PropertiesFilePath);
            m_PillarsMainForm.ShowIChingCards = pillarsProperties.ShowIChingCards;
            m_PillarsMainForm.ClearDivinationsListView();
            // An empty storage leaves nothing to select, so the form is cleared, management
            // actions are disabled and the wizard opens straight away.
            if (m_DataStorage.GetAllDivinationData().Count == 0)
            {
                m_PillarsMainForm.ClearMainForm();
                m_PillarsMainForm.EnableDivinationManagement(false);
                NewDivinationWizard();
            }
            else
            {
                m_PillarsMainForm.EnableDivinationManagement(true);
                foreach (DivinationData divinationData in m_DataStorage.GetAllDivinationData())
                {
                    m_PillarsMainForm.AddItemInDivinationsListView(
                        divinationData.m_DivinationName,
                        divinationData.m_FirstName,
                        divinationData.m_LastName);
                }
                // Selecting the first item is expected to make the form show that divination; the
                // code here does not call a Show method itself.
                m_PillarsMainForm.SelectFirstItemInDivinationsLIstView();
                // On the first run with existing divinations, the flag is cleared first and the
                // wizard opens only if saving the cleared flag succeeds. A failed save therefore
                // opens no wizard now, and the flag stays set on disk.
                if (pillarsProperties.FirstRun)
                {
                    pillarsProperties.FirstRun = false;
                    if (pillarsProperties.Save())
                    {
                        NewDivinationWizard();
                    }
                }
            }
        }

        /// <summary>
        /// Writes only ShowIChingCards: the properties are loaded from the file, this one value is
        /// replaced from the form, and the file is saved. Other saved properties are kept as they
        /// were read.
        /// </summary>
        public void SaveShowIChingCards()
        {
            PillarsProperties pillarsProperties = new PillarsProperties(m_PropertiesFilePath);
            pillarsProperties.ShowIChingCards = m_PillarsMainForm.ShowIChingCards;
            pillarsProperties.Save();
        }

        /// <summary>
        /// Names the view the form is currently showing; callers pass it so that saving, applying
        /// or undoing can redraw the same view afterwards.
        /// </summary>
        public enum Visualization { FourPillars, PreHeavenHexagram, LaterHeavenHexagram, StarYear, StarDate, HexagramList };

        /// <summary>
        /// Dispatches to the matching Show method and enables management, since some divination is
        /// shown. HexagramList has no case here and falls to the default, so it shows the four
        /// pillars view.
        /// </summary>
        [Encrypt] public void ShowDivination(string divinationName, Visualization visualizationToDisplay)
        {
            m_PillarsMainForm.EnableDivinationManagement(true);
            switch (visualizationToDisplay)
            {
                case Visualization.PreHeavenHexagram:
                    ShowPreHeavenHexagram(divinationName);
                    break;
                case Visualization.LaterHeavenHexagram:
                    ShowLaterHeavenHexagram(divinationName);
                    break;
                case Visualization.StarYear:
                    ShowStarYear(divinationName);
                    break;
                case Visualization.StarDate:
                    ShowStarDate(divinationName);
                    break;
                case Visualization.FourPillars:
                default:
                    ShowFourPillars(divinationName);
                    break;
            }
        }

        /// <summary>
        /// On a cache hit, the image is generated only when the cached path is empty, which is the
        /// state after ResetVisualizationPaths. Divination details are pushed to the form only when
        /// the form shows another divination, so switching views of the same divination does not
        /// redisplay the details. On a miss, the divination is computed, drawn, cached and fully
        /// displayed.
        /// </summary>
        [Encrypt] public void ShowFourPillars(string divinationName)
        {
            PillarsData pillarsCachedData = new PillarsData();
            if (FindCachedData(divinationName, ref pillarsCachedData))
            {
                if (pillarsCachedData.FourPillarsPath == string.Empty || pillarsCachedData.FourPillarsPath == null)
                {
                    // The method takes the local copy by ref, so the new path is visible below; it
                    // also writes the copy back into the cache.
                    SetFourPillarsVisualization(ref pillarsCachedData);
                }
                m_PillarsMainForm.ShowFourPillarsVisualization(pillarsCachedData.FourPillarsPath);
                if (m_PillarsMainForm.GetDisplayedDivinationData().m_DivinationName != divinationName)
                {
                    m_PillarsMainForm.DisplayDivinationData(pillarsCachedData.DivinationData, pillarsCachedData.HasAppliedChanges);
                }
            }
            else
            {
                // Throws ArgumentException if storage has no divination with this name.
                pillarsCachedData = CreateNewPillarsData(divinationName);
                SetFourPillarsVisualization(ref pillarsCachedData);
                // The UpdateCachedData call made while drawing found no entry for a new name, so
                // this Add is what stores the entry in the cache.
                m_PillarsDataCache.Add(pillarsCachedData);

                m_PillarsMainForm.ShowFourPillarsVisualization(pillarsCachedData.FourPillarsPath);
                m_PillarsMainForm.DisplayDivinationData(pillarsCachedData.DivinationData, pillarsCachedData.HasAppliedChanges);
            }
        }

        /// <summary>
        /// Builds a cache entry from stored data: it finds the divination by name, records it as
        /// both the stored baseline and the current data, and runs
        /// HoMapLoMapDivination.MakeDivination on its user data. All visualization paths start
        /// empty and the selections start unset, so each view is drawn on first request.
        /// </summary>
        [Encrypt] private PillarsData CreateNewPillarsData(string divinationName)
        {
            PillarsData pillarsCachedData = new PillarsData();

            m_PillarsMainForm.ShowWaitAnimation();

            DivinationData divinationData = new DivinationData();
            if (!FindDivinationData(divinationName, ref divinationData))
            {
                throw new ArgumentException("Divination with name \"" + divinationName + "\" doesn't exist!");
            }
            // SetDivinationData is called before SetDivinationResult; both reset HasAppliedChanges
            // and the selections, so the entry starts with no pending edits.
            pillarsCachedData.SetDivinationData(divinationData);

            HoMapLoMapDivination newDivination = new HoMapLoMapDivination();
            newDivination.MakeDivination(divinationData.m_UserData);
            pillarsCachedData.SetDivinationResult(newDivination);

            m_PillarsMainForm.HideWaitAnimation();

            return pillarsCachedData;
        }

        /// <summary>
        /// Draws the four pillars image from the current data and result and stores the returned
        /// file path in the entry. The new path is then written back to the cache by name. A new
        /// DivinationVisualizer is made per call, so it always uses the current translation and
        /// ShowIChingCards setting.
        /// </summary>
        [Encrypt] private void SetFourPillarsVisualization(ref PillarsData divinationCachedData)
        {
            DivinationVisualizer divinationVisualizer =
                new DivinationVisualizer(
                    m_CurrentTranslation,
                    m_ExecutableFolderPath,
                    m_PillarsMainForm.ShowIChingCards);
            divinationCachedData.FourPillarsPath =
                divinationVisualizer.GetFourPillarsVisualization(
                    divinationCachedData.DivinationData,
                    divinationCachedData.DivinationResult,
                    ref m_TempFileCollection);
            // Required because PillarsData is a struct: the ArrayList holds its own boxed copy,
            // which otherwise keeps the empty path.
            UpdateCachedData(divinationCachedData.DivinationData.m_DivinationName, divinationCachedData);
        }

        /// <summary>
        /// Same pattern as the four pillars drawing, but it passes only the divination result,
        /// stores the image in PreHeavenPath and writes the entry back to the cache.
        /// </summary>
        [Encrypt] private void SetPreHeavenHexagramVisualization(ref PillarsData divinationCachedData)
        {
            DivinationVisualizer divinationVisualizer =
                new DivinationVisualizer(
                    m_CurrentTranslation,
                    m_ExecutableFolderPath,
                    m_PillarsMainForm.ShowIChingCards);
            divinationCachedData.PreHeavenPath =
                divinationVisualizer.GetPreHeavenVisualization(
                    divinationCachedData.DivinationResult,
                    ref m_TempFileCollection);
            UpdateCachedData(divinationCachedData.DivinationData.m_DivinationName, divinationCachedData);
        }

        /// <summary>
        /// Same pattern for the later heaven hexagram, storing the image in LaterHeavenPath and
        /// writing the entry back to the cache.
        /// </summary>
        [Encrypt] private void SetLaterHeavenHexagramVisualization(ref PillarsData divinationCachedData)
        {
            DivinationVisualizer divinationVisualizer =
                new DivinationVisualizer(
                    m_CurrentTranslation,
                    m_ExecutableFolderPath,
                    m_PillarsMainForm.ShowIChingCards);
            divinationCachedData.LaterHeavenPath =
                divinationVisualizer.GetLaterHeavenVisualization(
                    divinationCachedData.DivinationResult,
                    ref m_TempFileCollection);
            UpdateCachedData(divinationCachedData.DivinationData.m_DivinationName, divinationCachedData);
        }

        /// <summary>
        /// Draws the yearly cycle whose astrological year equals starYear and records the year and
        /// path pair in the entry. The pre-heaven cycles are searched first, then the later-heaven
        /// cycles. If both contain the year, the later-heaven image replaces the earlier result. If
        /// neither does, an empty path is recorded for that year.
        /// </summary>
        [Encrypt] private void SetStarYearVisualization(ref PillarsData divinationCachedData, int starYear)
        {
            string starYearPath = string.Empty;
            DivinationVisualizer divinationVisualizer =
                new DivinationVisualizer(
                    m_CurrentTranslation,
                    m_ExecutableFolderPath,
                    m_PillarsMainForm.ShowIChingCards);
            foreach (YearlyCycle preHeavenYearlyCycle in divinationCachedData.DivinationResult.PreHeavenYearlyCycles)
            {
                if (preHeavenYearlyCycle.m_AstrologicalYear == starYear)
                {
                    starYearPath = divinationVisualizer.GetVisualization(
                        preHeavenYearlyCycle,
                        ref m_TempFileCollection);
                    break;
                }
            }
            foreach (YearlyCycle laterHeavenYearlyCycle in divinationCachedData.DivinationResult.LaterHeavenYearlyCycles)
            {
                if (laterHeavenYearlyCycle.m_AstrologicalYear == starYear)
                {
                    starYearPath = divinationVisualizer.GetVisualization(
                        laterHeavenYearlyCycle,
                        ref m_TempFileCollection);
                    break;
                }
            }
            // Appends to the parallel year and path lists instead of replacing an entry;
            // GetStarYearVisualizationPath returns the first matching year.
            divinationCachedData.SetStarYearVisualizationPath(starYear, starYearPath);
            UpdateCachedData(divinationCachedData.DivinationData.m_DivinationName, divinationCachedData);
        }

        /// <summary>
        /// Looks for the date in the pre-heaven cycles and, only if none contains it, in the
        /// later-heaven cycles. A date outside both ranges records nothing, so SelectedStarDatePath
        /// stays empty.
        /// </summary>
        [Encrypt] private void SetStarDateVisualization(ref PillarsData divinationCachedData, DateTime starDate)
        {
            if (!SetStarDateVisualizationInYearlyCycles(
                    ref divinationCachedData,
                    starDate,
                    divinationCachedData.DivinationResult.PreHeavenYearlyCycles))
            {
                SetStarDateVisualizationInYearlyCycles(
                    ref divinationCachedData,
                    starDate,
                    divinationCachedData.DivinationResult.LaterHeavenYearlyCycles);
            }
        }

        /// <summary>
        /// Finds the yearly cycle containing starDate, then the daily cycle containing it, draws
        /// that day and stores the path keyed by the daily cycle. It returns true only when an
        /// image was produced, which tells the caller whether to try the other collection.
        /// </summary>
        [Encrypt] private bool SetStarDateVisualizationInYearlyCycles(
            ref PillarsData divinationCachedData,
            DateTime starDate,
            YearlyCyclesCollection yearlyCycles)
        {
            DivinationVisualizer divinationVisualizer =
                new DivinationVisualizer(
                    m_CurrentTranslation,
                    m_ExecutableFolderPath,
                    m_PillarsMainForm.ShowIChingCards);
            foreach (YearlyCycle yearlyCycle in yearlyCycles)
            {
                // Yearly ranges include the begin date and exclude the end date, so a date equal
                // to one cycle's end falls into the next cycle.
                if (starDate.Date >= yearlyCycle.m_AstrologicalYearBegin.Date && starDate.Date < yearlyCycle.m_AstrologicalYearEnd.Date)
                {
                    // The daily cycles are built on demand from the yearly cycle, the divination's
                    // astrological year and the user data; they are not stored in the divination
                    // result.
                    DailyCyclesCollection dailyCyclesCollection = new DailyCyclesCollection(yearlyCycle, divinationCachedData.DivinationResult.AstrologicalYear, divinationCachedData.DivinationData.m_UserData);
                    foreach (DailyCycle dailyCycle in dailyCyclesCollection)
                    {
                        // Daily ranges are inclusive at both ends, compared by date only, so the
                        // time of day in starDate never matters.
                        if (starDate.Date >= dailyCycle.Begin.Date && starDate.Date <= dailyCycle.End.Date)
                        {
                            divinationCachedData.SetStarDateVisualizationPath(
                                dailyCycle,
                                    divinationVisualizer.GetVisualization(
                                        dailyCycle,
                                        starDate,
                                        ref m_TempFileCollection));
                            UpdateCachedData(divinationCachedData.DivinationData.m_DivinationName, divinationCachedData);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search by divination name. On success the boxed entry is unboxed into
        /// pillarsDataFound, so the caller gets a copy and must call UpdateCachedData to keep
        /// changes. The ArrayList fields inside the struct are references, so both copies still
        /// share those lists.
        /// </summary>
        [Encrypt] private bool FindCachedData(string divinationName, ref PillarsData pillarsDataFound)
        {
            bool divinationExists = false;
            foreach (PillarsData data in m_PillarsDataCache)
            {
                if (data.DivinationData.m_DivinationName == divinationName)
                {
                    pillarsDataFound = data;
                    divinationExists = true;
                    break;
                }
            }
            return divinationExists;
        }

        /// <summary>
        /// Replaces the first entry with this name by the given copy. If no entry has the name,
        /// nothing is added; callers that create entries use Add themselves.
        /// </summary>
        [Encrypt] private void UpdateCachedData(string divinationName, PillarsData updateData)
        {
            for (int i = 0; i < m_PillarsDataCache.Count; ++i)
            {
                if (((PillarsData)m_PillarsDataCache[i]).DivinationData.m_DivinationName == divinationName)
                {
                    m_PillarsDataCache[i] = updateData;
                    break;
                }
            }
        }

        /// <summary>
        /// Removes the first entry with the name and returns it through the ref parameter. If no
        /// entry matches, the parameter keeps the value the caller passed in.
        /// </summary>
        [Encrypt] private void DeleteCachedData(string divinationName, ref PillarsData pillarsDataDeleted)
        {
            for (int i = 0; i < m_PillarsDataCache.Count; ++i)
            {
                PillarsData data = (PillarsData)m_PillarsDataCache[i];
                if (data.DivinationData.m_DivinationName == divinationName)
                {
                    pillarsDataDeleted = data;
                    m_PillarsDataCache.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Searches the storage's divination list, not the cache, and returns the first record with
        /// the given name.
        /// </summary>
        [Encrypt] private bool FindDivinationData(string divinationName, ref DivinationData divinationDataFound)
        {
            bool divinationExists = false;
            foreach (DivinationData divinationData in m_DataStorage.GetAllDivinationData())
            {
                if (divinationData.m_DivinationName == divinationName)
                {
                    divinationDataFound = divinationData;
                    divinationExists = true;
                    break;
                }
            }
            return divinationExists;
        }

        /// <summary>
        /// Same cache-hit and cache-miss flow as ShowFourPillars, applied to the pre-heaven
        /// hexagram image.
        /// </summary>
        [Encrypt] public void ShowPreHeavenHexagram(string divinationName)
        {
            PillarsData pillarsCachedData = new PillarsData();
            if (FindCachedData(divinationName, ref pillarsCachedData))
            {
                if (pillarsCachedData.PreHeavenPath == string.Empty || pillarsCachedData.PreHeavenPath == null)
                {
                    SetPreHeavenHexagramVisualization(ref pillarsCachedData);
                }
                m_PillarsMainForm.ShowPreHeavenHexagramVisualization(pillarsCachedData.PreHeavenPath);
                if (m_PillarsMainForm.GetDisplayedDivinationData().m_DivinationName != divinationName)
                {
                    m_PillarsMainForm.DisplayDivinationData(pillarsCachedData.DivinationData, pillarsCachedData.HasAppliedChanges);
                }
            }
            else
            {
                pillarsCachedData = CreateNewPillarsData(divinationName);
                SetPreHeavenHexagramVisualization(ref pillarsCachedData);
                m_PillarsDataCache.Add(pillarsCachedData);

                m_PillarsMainForm.ShowPreHeavenHexagramVisualization(pillarsCachedData.PreHeavenPath);
                m_PillarsMainForm.DisplayDivinationData(pillarsCachedData.DivinationData, pillarsCachedData.HasAppliedChanges);
            }
        }

        /// <summary>
        /// Same cache-hit and cache-miss flow as ShowFourPillars, applied to the later-heaven
        /// hexagram image.
        /// </summary>
        [Encrypt] public void ShowLaterHeavenHexagram(string divinationName)
        {
            PillarsData pillarsCachedData = new PillarsData();
            if (FindCachedData(divinationName, ref pillarsCachedData))
            {
                if (pillarsCachedData.LaterHeavenPath == string.Empty || pillarsCachedData.LaterHeavenPath == null)
                {
                    SetLaterHeavenHexagramVisualization(ref pillarsCachedData);
                }
                m_PillarsMainForm.ShowLaterHeavenHexagramVisualization(pillarsCachedData.LaterHeavenPath);
                if (m_PillarsMainForm.GetDisplayedDivinationData().m_DivinationName != divinationName)
                {
                    m_PillarsMainForm.DisplayDivinationData(pillarsCachedData.DivinationData, pillarsCachedData.HasAppliedChanges);
                }
            }
            else
            {
                pillarsCachedData = CreateNewPillarsData(divinationName);
                SetLaterHeavenHexagramVisualization(ref pillarsCachedData);
                m_PillarsDataCache.Add(pillarsCachedData);

                m_PillarsMainForm.ShowLaterHeavenHexagramVisualization(pillarsCachedData.LaterHeavenPath);
                m_PillarsMainForm.DisplayDivinationData(pillarsCachedData.DivinationData, pillarsCachedData.HasAppliedChanges);
            }
        }

        /// <summary>
        /// If the form's yearly list already belongs to this divination, only the stored year is
        /// reselected and shown. Otherwise the list is rebuilt from scratch. When the list matches
        /// but the divination has no cache entry, nothing is shown.
        /// </summary>
        [Encrypt] public void ShowStarYear(string divinationName)
        {
            PillarsData pillarsCachedData = new PillarsData();
            if (m_PillarsMainForm.DisplayedYearlyCyclesDivinationName == divinationName)
            {
                if (FindCachedData(divinationName, ref pillarsCachedData))
                {
                    ShowStarYear(divinationName, pillarsCachedData.SelectedStarYear);
                }
            }
            else
            {
                ShowStarYearFromScratch(divinationName);
            }
        }

        /// <summary>
        /// Creates the entry if needed, fills the star years list, shows the selected year and then
        /// records this divination as the owner of the yearly list. That record is what lets the
        /// next ShowStarYear skip the refill.
        /// </summary>
        [Encrypt] private void ShowStarYearFromScratch(string divinationName)
        {
            PillarsData pillarsCachedData = new PillarsData();
            if (!FindCachedData(divinationName, ref pillarsCachedData))
            {
                pillarsCachedData = CreateNewPillarsData(divinationName);
                m_PillarsDataCache.Add(pillarsCachedData);
            }
            FillYearlyCyclesList(pillarsCachedData.DivinationResult);
            // SelectedStarYear clamps an unset or out-of-range year to today's year or to the
            // first cycle's year before it is passed on.
            ShowStarYear(divinationName, pillarsCachedData.SelectedStarYear);

            m_PillarsMainForm.DisplayedYearlyCyclesDivinationName = divinationName;
            m_PillarsMainForm.DisplayDivinationData(pillarsCachedData.DivinationData, pillarsCachedData.HasAppliedChanges);
        }

        /// <summary>
        /// Draws the year if it has no cached path, stores it as the selected year and writes the
        /// entry back so the selection survives a change of view. Without a cache entry for the
        /// name, nothing happens.
        /// </summary>
        [Encrypt] public void ShowStarYear(string divinationName, int starYear)
        {
            PillarsData pillarCachedData = new PillarsData();
            if (FindCachedData(divinationName, ref pillarCachedData))
            {
                string starYearPath = pillarCachedData.GetStarYearVisualizationPath(starYear);
                if (starYearPath == null || starYearPath == string.Empty)
                {
                    SetStarYearVisualization(ref pillarCachedData, starYear);
                }
                pillarCachedData.SelectedStarYear = starYear;
                UpdateCachedData(divinationName, pillarCachedData);
                // SelectedStarYearPath looks up the path by the year just set, so it returns the
                // image that was cached or drawn above.
                m_PillarsMainForm.ShowStarYearVisualization(pillarCachedData.SelectedStarYearPath);
                m_PillarsMainForm.SelectStarYear(pillarCachedData.SelectedStarYear);
            }
        }

        /// <summary>
        /// Lists every pre-heaven cycle and then every later-heaven cycle with its hexagram name in
        /// the current translation. The list is cleared first, so repeat calls do not duplicate
        /// rows.
        /// </summary>
        [Encrypt] private void FillYearlyCyclesList(HoMapLoMapDivination divinationResult)
        {
            m_PillarsMainForm.ClearStarYearsListView();
            DivinationVisualizer divinationVisualizer =
                new DivinationVisualizer(
                    m_CurrentTranslation,
                    m_ExecutableFolderPath,
                    m_PillarsMainForm.ShowIChingCards);
            foreach (YearlyCycle preHeavenCycle in divinationResult.PreHeavenYearlyCycles)
            {
                m_PillarsMainForm.AddYearlyCycleToStarYearsListView(
                    preHeavenCycle,
                    divinationVisualizer.GetHexagramName(preHeavenCycle.m_YearlyCycleHexagram));
            }
            foreach (YearlyCycle laterHeavenCycle in divinationResult.LaterHeavenYearlyCycles)
            {
                m_PillarsMainForm.AddYearlyCycleToStarYearsListView(
                    laterHeavenCycle,
                    divinationVisualizer.GetHexagramName(laterHeavenCycle.m_YearlyCycleHexagram));
            }
        }

        /// <summary>
        /// Finds the yearly cycle containing starDate, builds its daily cycles and lists each one
        /// with its hexagram name. If no yearly cycle contains the date, it returns before
        /// clearing, so the old list stays on screen.
        /// </summary>
        [Encrypt] private void FillDailyCyclesList(HoMapLoMapDivination divinationResult, UserData userData, DateTime starDate)
        {
            YearlyCycle yearlyCycle = new YearlyCycle();
            if (!GetYearlyCycleForStarDate(divinationResult, starDate, ref yearlyCycle))
            {
                return;
            }
            DailyCyclesCollection dailyCyclesCollection = new DailyCyclesCollection(yearlyCycle, divinationResult.AstrologicalYear, userData);
            DivinationVisualizer divinationVisualizer =
                new DivinationVisualizer(
                    m_CurrentTranslation,
                    m_ExecutableFolderPath,
                    m_PillarsMainForm.ShowIChingCards);
            m_PillarsMainForm.ClearStarDatesListView();
            foreach (DailyCycle dailyCycle in dailyCyclesCollection)
            {
                m_PillarsMainForm.AddDailyCycleToStarDatesListView(
                    dailyCycle,
                    divinationVisualizer.GetHexagramName(dailyCycle.m_DailyCycleHexagram));
            }
        }

        /// <summary>
        /// Uses the same begin-inclusive, end-exclusive rule as
        /// SetStarDateVisualizationInYearlyCycles and returns the first cycle that matches. The
        /// pre-heaven cycles are checked first.
        /// </summary>
        [Encrypt] private bool GetYearlyCycleForStarDate(HoMapLoMapDivination divinationResult, DateTime starDate, ref YearlyCycle yearlyCycleFound)
        {
            foreach (YearlyCycle preHeavenYearlyCycle in divinationResult.PreHeavenYearlyCycles)
            {
                if (starDate.Date >= preHeavenYearlyCycle.m_AstrologicalYearBegin.Date && starDate.Date < preHeavenYearlyCycle.m_AstrologicalYearEnd.Date)
                {
                    yearlyCycleFound = preHeavenYearlyCycle;
                    return true;
                }
            }
            foreach (YearlyCycle laterHeavenYearlyCycle in divinationResult.LaterHeavenYearlyCycles)
            {
                if (starDate.Date >= laterHeavenYearlyCycle.m_AstrologicalYearBegin.Date && starDate.Date < laterHeavenYearlyCycle.m_AstrologicalYearEnd.Date)
                {
                    yearlyCycleFound = laterHeavenYearlyCycle;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows the day image for starDate and keeps the star date controls in step. A different
        /// divination refills the year choices, the picker limits and the daily list. The same
        /// divination with a date in another astrological year refills only the daily list. Without
        /// a cache entry for the name, it returns without changing the form.
        /// </summary>
        [Encrypt] public void ShowStarDate(string divinationName, DateTime starDate)
        {
            PillarsData pillarCachedData = new PillarsData();
            if (!FindCachedData(divinationName, ref pillarCachedData))
            {
                return;
            }
            string starDatePath = pillarCachedData.GetStarDateVisualizationPath(starDate);
            if (starDatePath == null || starDatePath == string.Empty)
            {
                SetStarDateVisualization(ref pillarCachedData, starDate);
            }
            // Stored before the form is updated, so SelectedStarDatePath and SelectedDailyCycle
            // below use this date.
            pillarCachedData.SelectedStarDate = starDate;
            UpdateCachedData(divinationName, pillarCachedData);
            YearlyCycle yearlyCycle = new YearlyCycle();
            // The return value is ignored; if no cycle contains the date, yearlyCycle keeps the
            // value created just above.
            GetYearlyCycleForStarDate(pillarCachedData.DivinationResult, starDate, ref yearlyCycle);
            if (divinationName != m_PillarsMainForm.DisplayedDailyCyclesDivinationName)
            {
                FillStarDateYears(pillarCachedData);
                SetMinMaxStarDate(pillarCachedData);
                FillDailyCyclesList(
                    pillarCachedData.DivinationResult,
                    pillarCachedData.DivinationData.m_UserData,
                    starDate);
            }
            else
            {
                // Compared with the year last recorded on the form. ChangeIChingTranslation sets
                // that year to 0, so the comparison fails when no cycle has year 0 and the list is
                // refilled.
                if (yearlyCycle.m_AstrologicalYear != m_PillarsMainForm.StarDateAstrologicalYear)
                {
                    FillDailyCyclesList(
                        pillarCachedData.DivinationResult,
                        pillarCachedData.DivinationData.m_UserData,
                        starDate);
                }
            }
            m_PillarsMainForm.SetStarDatePickerValue(starDate);
            m_PillarsMainForm.SetDisplayedStarDateAstrologicalYear(yearlyCycle.m_AstrologicalYear);
            m_PillarsMainForm.ShowStarDateVisualization(pillarCachedData.SelectedStarDatePath);
            m_PillarsMainForm.SelectDailyCycle(pillarCachedData.SelectedDailyCycle);
            // The divination name and year are recorded last, so the next call compares against
            // the state that was just displayed.
            m_PillarsMainForm.DisplayedDailyCyclesDivinationName = divinationName;
            m_PillarsMainForm.StarDateAstrologicalYear = yearlyCycle.m_AstrologicalYear;
        }

        /// <summary>
        /// Ensures a cache entry exists, shows the selected date and then displays the divination
        /// details. SelectedStarDate falls back to today when an unset or out-of-range date is
        /// inside the cycles' span, and otherwise to the first cycle's begin.
        /// </summary>
        [Encrypt] public void ShowStarDate(string divinationName)
        {
            PillarsData pillarCachedData = new PillarsData();
            if (!FindCachedData(divinationName, ref pillarCachedData))
            {
                pillarCachedData = CreateNewPillarsData(divinationName);
                m_PillarsDataCache.Add(pillarCachedData);
            }
            ShowStarDate(divinationName, pillarCachedData.SelectedStarDate);
            m_PillarsMainForm.DisplayDivinationData(pillarCachedData.DivinationData, pillarCachedData.HasAppliedChanges);
        }

        /// <summary>
        /// The year range runs from the first pre-heaven cycle to the last later-heaven cycle, so
        /// both collections must be non-empty or the indexing throws.
        /// </summary>
        [Encrypt] private void FillStarDateYears(PillarsData pillarsCachedData)
        {
            int firstStarDateYear = pillarsCachedData.DivinationResult.PreHeavenYearlyCycles[0].m_AstrologicalYear;
            int lastStarDateYear = pillarsCachedData.DivinationResult.LaterHeavenYearlyCycles[
                pillarsCachedData.DivinationResult.LaterHeavenYearlyCycles.Count - 1].m_AstrologicalYear;
            m_PillarsMainForm.FillStarDateYears(firstStarDateYear, lastStarDateYear);
        }

        /// <summary>
        /// The picker limits come from the same first and last cycles as the year range, using the
        /// begin of the first cycle and the end of the last.
        /// </summary>
        [Encrypt] private void SetMinMaxStarDate(PillarsData pillarsCachedData)
        {
            DateTime minStarDateAstrologicalYearBegin =
                pillarsCachedData.DivinationResult.PreHeavenYearlyCycles[0].m_AstrologicalYearBegin;
            DateTime maxStarDateAstrologicalYearEnd =
                pillarsCachedData.DivinationResult.LaterHeavenYearlyCycles[
                    pillarsCachedData.DivinationResult.LaterHeavenYearlyCycles.Count - 1].m_AstrologicalYearEnd;
            m_PillarsMainForm.SetMinMaxStarDate(minStarDateAstrologicalYearBegin, maxStarDateAstrologicalYearEnd);
        }

        /// <summary>
        /// Opens the wizard with the storage so it can consult existing divinations. On Cancel
        /// nothing changes. Otherwise the new divination is stored, listed and selected as the last
        /// item.
        /// </summary>
        [Encrypt] public void NewDivinationWizard()
        {
            NewDivinationWizardForm divinationWizardForm = new NewDivinationWizardForm(m_DataStorage);
            if (divinationWizardForm.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            // Only storage and the list are updated here; the cache entry is created later by
            // whichever Show method the selection triggers.
            m_DataStorage.AddDivinationData(divinationWizardForm.DivinationData);
            m_PillarsMainForm.AddItemInDivinationsListView(
                divinationWizardForm.DivinationData.m_DivinationName,
                divinationWizardForm.DivinationData.m_FirstName,
                divinationWizardForm.DivinationData.m_LastName);
            m_PillarsMainForm.SelectLastItemInDivinationsLIstView();
        }

        /// <summary>
        /// Takes the form's displayed data, recomputes the divination from its user data and makes
        /// both the new stored baseline through SetDivinationData and SetDivinationResult. This
        /// clears HasAppliedChanges and every cached path. The entry is then written to storage and
        /// redrawn in the given view. It throws if the displayed divination has no cache entry.
        /// </summary>
        [Encrypt] public void SaveDivination(Visualization visualizationToDisplay)
        {
            DivinationData displayedDivinationData = m_PillarsMainForm.GetDisplayedDivinationData();

            PillarsData pillarsCachedData = new PillarsData();
            if (!FindCachedData(displayedDivinationData.m_DivinationName, ref pillarsCachedData))
            {
                throw new ArgumentException("Divination with name\"" + displayedDivinationData.m_DivinationName + "\" doesn't exist.");
            }

            HoMapLoMapDivination divinationResult = new HoMapLoMapDivination();
            divinationResult.MakeDivination(displayedDivinationData.m_UserData);

            pillarsCachedData.SetDivinationData(displayedDivinationData);
            pillarsCachedData.SetDivinationResult(divinationResult);

            // The cache is updated before storage is written, so the redraw below reads the saved
            // data.
            UpdateCachedData(displayedDivinationData.m_DivinationName, pillarsCachedData);

            m_DataStorage.UpdateDivinationData(pillarsCachedData.DivinationData);

            ShowDivination(displayedDivinationData.m_DivinationName, visualizationToDisplay);
        }

        /// <summary>
        /// Asks the form for a new name and returns if the dialog result is not OK. The new name is
        /// set on the data object taken from the form before UndoDivinationChanges runs. The
        /// renamed data is then added to storage and to the list, and a confirmation box is shown.
        /// </summary>
        [Encrypt] public void SaveDivinationAs(Visualization visualizationToDisplay)
        {
            string newDivinationName = string.Empty;
            DivinationData displayedDivinationData = m_PillarsMainForm.GetDisplayedDivinationData();
            if (m_PillarsMainForm.AskForNewDivinationName(ref newDivinationName) != DialogResult.OK)
            {
                return;
            }
            displayedDivinationData.m_DivinationName = newDivinationName;
            UndoDivinationChanges(visualizationToDisplay);

            m_DataStorage.AddDivinationData(displayedDivinationData);
            m_PillarsMainForm.AddItemInDivinationsListView(
                displayedDivinationData.m_DivinationName,
                displayedDivinationData.m_FirstName,
                displayedDivinationData.m_LastName);
            MessageBox.Show(
                "Horoscope '" + displayedDivinationData.m_DivinationName + "' is saved. You can find it in the list of horoscopes on the right panel of the application.",
                "Save As...",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        /// <summary>
        /// Removes the cache entry, reverts it to its stored baseline with Undo so that
        /// RemoveDivinationData receives the stored record, and confirms the deletion.
        /// ApplicationStart then rebuilds the list, and opens the wizard if the storage is now
        /// empty.
        /// </summary>
        [Encrypt] public void DeleteDivination(string divinationName, Visualization visualizationToDisplay)
        {
            PillarsData pillarsDataDeleted = new PillarsData();
            DeleteCachedData(divinationName, ref pillarsDataDeleted);
            pillarsDataDeleted.Undo();
            m_DataStorage.RemoveDivinationData(pillarsDataDeleted.DivinationData);
            MessageBox.Show(
                "Horoscope '" + pillarsDataDeleted.DivinationData.m_DivinationName + "' is successfully deleted.",
                "Horoscope Deletion",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            ApplicationStart();
        }

        /// <summary>
        /// Recomputes the divination from the data currently in the form, without saving it. The
        /// entry's current data and result change while the stored baseline stays as it was. The
        /// DivinationData and DivinationResult setters set HasAppliedChanges and clear every cached
        /// path. It throws if the displayed divination has no cache entry.
        /// </summary>
        [Encrypt] public void ApplyDivinationChanges(Visualization visualizationToDisplay)
        {
            m_PillarsMainForm.ShowWaitAnimation();

            DivinationData displayedDivinationData = m_PillarsMainForm.GetDisplayedDivinationData();

            PillarsData pillarsCachedData = new PillarsData();
            if (!FindCachedData(displayedDivinationData.m_DivinationName, ref pillarsCachedData))
            {
                throw new ArgumentException("Divination with name\"" + displayedDivinationData.m_DivinationName + "\" doesn't exist.");
            }

            HoMapLoMapDivination divinationResult = new HoMapLoMapDivination();
            divinationResult.MakeDivination(displayedDivinationData.m_UserData);

            // Assigning through the setters, not SetDivinationData, keeps the baseline that
            // UndoDivinationChanges and DeleteDivination return to.
            pillarsCachedData.DivinationData = displayedDivinationData;
            pillarsCachedData.DivinationResult = divinationResult;
            pillarsCachedData.ResetVisualizationPaths();

            UpdateCachedData(displayedDivinationData.m_DivinationName, pillarsCachedData);

            // Clearing both markers makes the next star year or star date view refill its lists
            // from the new result.
            m_PillarsMainForm.DisplayedDailyCyclesDivinationName = string.Empty;
            m_PillarsMainForm.DisplayedYearlyCyclesDivinationName = string.Empty;

            m_PillarsMainForm.HideWaitAnimation();

            ShowDivination(displayedDivinationData.m_DivinationName, visualizationToDisplay);
        }

        /// <summary>
        /// Reverts the cache entry to the stored baseline with Undo, writes it back and clears the
        /// list markers so the lists are rebuilt. It then redraws the view and pushes the reverted
        /// data, with HasAppliedChanges now false, to the form. It throws if the displayed
        /// divination has no cache entry.
        /// </summary>
        [Encrypt] public void UndoDivinationChanges(Visualization visualizationToDisplay)
        {
            DivinationData displayedDivinationData = m_PillarsMainForm.GetDisplayedDivinationData();

            PillarsData pillarsCachedData = new PillarsData();
            if (!FindCachedData(displayedDivinationData.m_DivinationName, ref pillarsCachedData))
            {
                throw new ArgumentException("Divination with name\"" + displayedDivinationData.m_DivinationName + "\" doesn't exist.");
            }

            pillarsCachedData.Undo();

            UpdateCachedData(displayedDivinationData.m_DivinationName, pillarsCachedData);

            m_PillarsMainForm.DisplayedDailyCyclesDivinationName = string.Empty;
            m_PillarsMainForm.DisplayedYearlyCyclesDivinationName = string.Empty;

            ShowDivination(displayedDivinationData.m_DivinationName, visualizationToDisplay);
            // Called after ShowDivination because that method may skip DisplayDivinationData when
            // the form already shows this divination name.
            m_PillarsMainForm.DisplayDivinationData(pillarsCachedData.DivinationData, pillarsCachedData.HasAppliedChanges);
        }

        /// <summary>
        /// Switches the translation used by every later visualizer, clears every cached image path
        /// and the hexagram cache, and redraws the current view. The star year and star date views
        /// go through their rebuild paths, so their lists are refilled with hexagram names in the
        /// new translation.
        /// </summary>
        [Encrypt] public void ChangeIChingTranslation(string selectedIChingTranslation, Visualization visualizationToDisplay)
        {
            DivinationData displayedDivinationData = m_PillarsMainForm.GetDisplayedDivinationData();
            m_CurrentTranslation = selectedIChingTranslation;
            // Each entry is unboxed, cleared and stored back; the Clear calls act on the lists
            // shared with the boxed copy, and the string paths need the store back.
            for (int i = 0; i < m_PillarsDataCache.Count; ++i)
            {
                PillarsData pillarsCachedData = (PillarsData)m_PillarsDataCache[i];
                pillarsCachedData.ResetVisualizationPaths();
                m_PillarsDataCache[i] = pillarsCachedData;
            }
            m_PillarsMainForm.StarDateAstrologicalYear = 0;
            // An empty hexagram cache also makes ShowHexagram rerun FillHexagramList, which
            // reloads the names.
            m_HexagramDataCache.Clear();
            switch (visualizationToDisplay)
            {
                case Visualization.PreHeavenHexagram:
                    ShowPreHeavenHexagram(displayedDivinationData.m_DivinationName);
                    break;
                case Visualization.LaterHeavenHexagram:
                    ShowLaterHeavenHexagram(displayedDivinationData.m_DivinationName);
                    break;
                case Visualization.StarYear:
                    ShowStarYearFromScratch(displayedDivinationData.m_DivinationName);
                    break;
                case Visualization.StarDate:
                    ShowStarDate(displayedDivinationData.m_DivinationName);
                    break;
                case Visualization.HexagramList:
                    ShowHexagram(m_PillarsMainForm.DisplayedHexagramInHexagramList);
                    break;
                case Visualization.FourPillars:
                default:
                    ShowFourPillars(displayedDivinationData.m_DivinationName);
                    break;
            }
        }

        /// <summary>
        /// A cache record for one divination. It keeps the stored baseline and the current,
        /// possibly edited, data and result, the selected star year and date, and the rendered
        /// image paths. Star year images and star date images are kept in two pairs of parallel
        /// ArrayLists, where index i of each list belongs together. Because it is a struct, copies
        /// share those lists but not the scalar fields.
        /// </summary>
        private struct PillarsData
        {
            /// <summary>
            /// The stored pair is what Undo restores; SetDivinationData and SetDivinationResult
            /// overwrite both the stored and current fields.
            /// </summary>
            private DivinationData m_DataStorageDivinationData;
            private DivinationData m_CurrentDivinationData;
            private HoMapLoMapDivination m_DataStorageDivinationResult;
            private HoMapLoMapDivination m_CurrentDivinationResult;
            /// <summary>
            /// 0 means unset; the SelectedStarYear getter replaces it with a year inside the
            /// divination's cycle range.
            /// </summary>
            private int m_SelectedStarYear;
            private DateTime m_SelectedStarDate;
            private bool m_HasAppliedChanges;
            private string m_FourPillarsVisualizationPath;
            private string m_PreHeavenHexagramVisualizationPath;
            private string m_LaterHeavenHexagramVisualizationPath;
            /// <summary>
            /// Parallel to m_StarYearVisualizationYears: the path at index i belongs to the year at
            /// index i.
            /// </summary>
            private ArrayList m_StarYearVisualizationPaths;
            private ArrayList m_StarYearVisualizationYears;
            /// <summary>
            /// Parallel to m_StarDateVisualizationCycles, which holds the DailyCycle each path was
            /// drawn for; lookups match a date against that cycle's range.
            /// </summary>
            private ArrayList m_StarDateVisualizationPaths;
            private ArrayList m_StarDateVisualizationCycles;

            /// <summary>
            /// Setting the data counts as an applied change and drops every cached image, because
            /// the images depend on it; the stored baseline is left untouched.
            /// </summary>
            public DivinationData DivinationData
            {
                get
                {
                    return m_CurrentDivinationData;
                }
                set
                {
                    m_CurrentDivinationData = value;
                    m_HasAppliedChanges = true;
                    ResetVisualizationPaths();
                }
            }

            public HoMapLoMapDivination DivinationResult
            {
                get
                {
                    return m_CurrentDivinationResult;
                }
                set
                {
                    m_CurrentDivinationResult = value;
                    m_HasAppliedChanges = true;
                    ResetVisualizationPaths();
                }
            }

            /// <summary>
            /// The getter can change the field. For example, with cycles from 1950 through 2030 and
            /// a stored 0, it picks the current year when that year lies in the range, otherwise
            /// 1950, and keeps the choice. It indexes the first pre-heaven and last later-heaven
            /// cycle, so both collections must be non-empty.
            /// </summary>
            public int SelectedStarYear
            {
                get
                {
                    int yearBegin = DivinationResult.PreHeavenYearlyCycles[0].m_AstrologicalYear;
                    int yearEnd = DivinationResult.LaterHeavenYearlyCycles[DivinationResult.LaterHeavenYearlyCycles.Count - 1].m_AstrologicalYear;
                    if (m_SelectedStarYear == 0 || m_SelectedStarYear < yearBegin || m_SelectedStarYear > yearEnd)
                    {
                        if (DateTime.Today.Year < yearBegin || DateTime.Today.Year > yearEnd)
                        {
                            m_SelectedStarYear = DivinationResult.PreHeavenYearlyCycles[0].m_AstrologicalYear;
                        }
                        else
                        {
                            m_SelectedStarYear = DateTime.Today.Year;
                        }
                    }
                    return m_SelectedStarYear;
                }
                set
                {
                    m_SelectedStarYear = value;
                }
            }

            /// <summary>
            /// Like SelectedStarYear, but with dates: an unset MinValue or a date outside the first
            /// begin and the last end becomes today when today is in range, otherwise the first
            /// cycle's begin. The range check here includes the last end date.
            /// </summary>
            public DateTime SelectedStarDate
            {
                get
                {
                    DateTime yearBegin = DivinationResult.PreHeavenYearlyCycles[0].m_AstrologicalYearBegin;
                    DateTime yearEnd = DivinationResult.LaterHeavenYearlyCycles[DivinationResult.LaterHeavenYearlyCycles.Count - 1].m_AstrologicalYearEnd;
                    if (m_SelectedStarDate == DateTime.MinValue || m_SelectedStarDate.Date < yearBegin.Date || m_SelectedStarDate.Date > yearEnd.Date)
                    {
                        if (DateTime.Today < yearBegin.Date || DateTime.Today > yearEnd.Date)
                        {
                            m_SelectedStarDate = DivinationResult.PreHeavenYearlyCycles[0].m_AstrologicalYearBegin;
                        }
                        else
                        {
                            m_SelectedStarDate = DateTime.Today;
                        }
                    }
                    return m_SelectedStarDate;
                }
                set
                {
                    m_SelectedStarDate = value;
                }
            }

            /// <summary>
            /// Returns the cached daily cycle containing the selected date, or a new DailyCycle
            /// when no image has been recorded for that date.
            /// </summary>
            public DailyCycle SelectedDailyCycle
            {
                get
                {
                    return GetSelectedDailyCycle(SelectedStarDate);
                }
            }

            public string FourPillarsPath
            {
                get
                {
                    return m_FourPillarsVisualizationPath;
                }
                set
                {
                    m_FourPillarsVisualizationPath = value;
                }
            }

            public string PreHeavenPath
            {
                get
                {
                    return m_PreHeavenHexagramVisualizationPath;
                }
                set
                {
                    m_PreHeavenHexagramVisualizationPath = value;
                }
            }

            public string LaterHeavenPath
            {
                get
                {
                    return m_LaterHeavenHexagramVisualizationPath;
                }
                set
                {
                    m_LaterHeavenHexagramVisualizationPath = value;
                }
            }

            /// <summary>
            /// Reads the raw field, not the clamping getter, so it finds a path only after a year
            /// has been set or the getter has run on this same copy.
            /// </summary>
            public string SelectedStarYearPath
            {
                get
                {
                    return GetStarYearVisualizationPath(m_SelectedStarYear);
                }
            }

            /// <summary>
            /// Reads the raw date field; with an unset date it is matched against the cycle ranges
            /// as DateTime.MinValue.
            /// </summary>
            public string SelectedStarDatePath
            {
                get
                {
                    return GetStarDateVisualizationPath(m_SelectedStarDate);
                }
            }

            /// <summary>
            /// True only after the DivinationData or DivinationResult setter has run; the Set
            /// methods and Undo clear it.
            /// </summary>
            public bool HasAppliedChanges
            {
                get
                {
                    return m_HasAppliedChanges;
                }
            }

            /// <summary>
            /// Returns the path for the first matching year, or an empty string when the year has
            /// no entry. The lists must have been created by ResetVisualizationPaths, otherwise
            /// they are null.
            /// </summary>
            [Encrypt] public string GetStarYearVisualizationPath(int starYear)
            {
                string visualizationPath = string.Empty;
                for (int i = 0; i < m_StarYearVisualizationYears.Count; ++i)
                {
                    if ((int)m_StarYearVisualizationYears[i] == starYear)
                    {
                        visualizationPath = (string)m_StarYearVisualizationPaths[i];
                        break;
                    }
                }
                return visualizationPath;
            }

            /// <summary>
            /// Adds to both lists together so their indexes stay aligned; an existing entry for the
            /// same year is not replaced.
            /// </summary>
            [Encrypt] public void SetStarYearVisualizationPath(int starYear, string visualizationPath)
            {
                m_StarYearVisualizationYears.Add(starYear);
                m_StarYearVisualizationPaths.Add(visualizationPath);
            }

            [Encrypt] public void SetStarDateVisualizationPath(DailyCycle dailyCycle, string visualizationPath)
            {
                m_StarDateVisualizationCycles.Add(dailyCycle);
                m_StarDateVisualizationPaths.Add(visualizationPath);
            }

            /// <summary>
            /// Returns the path of the first recorded daily cycle whose inclusive date range
            /// contains starDate, or an empty string.
            /// </summary>
            [Encrypt] public string GetStarDateVisualizationPath(DateTime starDate)
            {
                string visualizationPath = string.Empty;
                for (int i = 0; i < m_StarDateVisualizationCycles.Count; ++i)
                {
                    DailyCycle dailyCycle = (DailyCycle)m_StarDateVisualizationCycles[i];
                    if (starDate.Date >= dailyCycle.Begin.Date && starDate.Date <= dailyCycle.End.Date)
                    {
                        visualizationPath = (string)m_StarDateVisualizationPaths[i];
                        break;
                    }
                }
                return visualizationPath;
            }

            /// <summary>
            /// Uses the same inclusive date match as GetStarDateVisualizationPath but returns the
            /// cycle itself, or a new DailyCycle when none matches.
            /// </summary>
            [Encrypt] public DailyCycle GetSelectedDailyCycle(DateTime starDate)
            {
                DailyCycle selectedDailyCycle = new DailyCycle();
                for (int i = 0; i < m_StarDateVisualizationCycles.Count; ++i)
                {
                    DailyCycle dailyCycle = (DailyCycle)m_StarDateVisualizationCycles[i];
                    if (starDate.Date >= dailyCycle.Begin.Date && starDate.Date <= dailyCycle.End.Date)
                    {
                        selectedDailyCycle = dailyCycle;
                        break;
                    }
                }
                return selectedDailyCycle;
            }

            /// <summary>
            /// Empties the three single paths and all four lists. The lists are created on first
            /// use, since a default struct holds null references. Callers treat an empty path as
            /// "not yet drawn", so every view is regenerated on its next request.
            /// </summary>
            [Encrypt] public void ResetVisualizationPaths()
            {
                m_FourPillarsVisualizationPath = string.Empty;
                m_PreHeavenHexagramVisualizationPath = string.Empty;
                m_LaterHeavenHexagramVisualizationPath = string.Empty;
                if (m_StarYearVisualizationYears == null)
                {
                    m_StarYearVisualizationYears = new ArrayList();
                }
                if (m_StarYearVisualizationPaths == null)
                {
                    m_StarYearVisualizationPaths = new ArrayList();
                }
                if (m_StarDateVisualizationPaths == null)
                {
                    m_StarDateVisualizationPaths = new ArrayList();
                }
                if (m_StarDateVisualizationCycles == null)
                {
                    m_StarDateVisualizationCycles = new ArrayList();
                }
                // Clearing acts on list objects shared with every copy of this struct, including
                // the boxed copy in the cache.
                m_StarYearVisualizationYears.Clear();
                m_StarYearVisualizationPaths.Clear();
                m_StarDateVisualizationCycles.Clear();
                m_StarDateVisualizationPaths.Clear();
            }

            /// <summary>
            /// Makes the given data both the stored baseline and the current data, clears
            /// HasAppliedChanges and the selections, and drops the images. CreateNewPillarsData and
            /// SaveDivination use it to set a new baseline.
            /// </summary>
            [Encrypt] public void SetDivinationData(DivinationData divinationData)
            {
                m_CurrentDivinationData = divinationData;
                m_DataStorageDivinationData = divinationData;
                m_HasAppliedChanges = false;
                m_SelectedStarYear = 0;
                m_SelectedStarDate = DateTime.MinValue;
                ResetVisualizationPaths();
            }

            /// <summary>
            /// The result counterpart of SetDivinationData: it sets both the stored and current
            /// result and resets the same state.
            /// </summary>
            [Encrypt] public void SetDivinationResult(HoMapLoMapDivination divinationResult)
            {
                m_DataStorageDivinationResult = divinationResult;
                m_CurrentDivinationResult = divinationResult;
                m_HasAppliedChanges = false;
                m_SelectedStarYear = 0;
                m_SelectedStarDate = DateTime.MinValue;
                ResetVisualizationPaths();
            }

            /// <summary>
            /// Restores the current data and result from the stored baseline and resets the flag,
            /// the selections and every image path, so views are redrawn from the baseline.
            /// </summary>
            [Encrypt] public void Undo()
            {
                m_CurrentDivinationData = m_DataStorageDivinationData;
                m_CurrentDivinationResult = m_DataStorageDivinationResult;
                m_HasAppliedChanges = false;
                m_SelectedStarYear = 0;
                m_SelectedStarDate = DateTime.MinValue;
                ResetVisualizationPaths();
            }
        }

        /// <summary>
        /// One cached hexagram image. A HexagramNumber of 0 marks "not found", since valid numbers
        /// run from 1 to 64.
        /// </summary>
        private struct HexagramData
        {
            public int HexagramNumber;
            public string HexagramVisualisationPath;

            public void Reset()
            {
                HexagramNumber = 0;
                HexagramVisualisationPath = string.Empty;
            }
        }

        /// <summary>
        /// Shows hexagram 1 to 64 in the list view. Any number outside that range, such as 0 or 65,
        /// is replaced by 1. On the first call, or after the cache has been cleared, all 64 names
        /// are listed. The image for the requested number is drawn once and then reused from
        /// m_HexagramDataCache.
        /// </summary>
        public void ShowHexagram(int hexagramNumber)
        {
            if (hexagramNumber < 1 || hexagramNumber > 64)
            {
                ShowHexagram(1);
                return;
            }
            // An empty cache is the signal to fill the list view, which ties the list's refill to
            // ChangeIChingTranslation clearing the cache.
            if (m_HexagramDataCache.Count == 0)
            {
                FillHexagramList();
            }
            HexagramData hexagramData = new HexagramData();
            hexagramData.Reset();
            foreach (HexagramData data in m_HexagramDataCache)
            {
                if (data.HexagramNumber == hexagramNumber)
                {
                    hexagramData = data;
                    break;
                }
            }
            // Still 0 after the search means no cached entry, because Reset set it to 0 and stored
            // entries always carry 1 to 64.
            if (hexagramData.HexagramNumber == 0)
            {
                hexagramData.HexagramNumber = hexagramNumber;
                DivinationVisualizer divinationVisualizer =
                    new DivinationVisualizer(
                        m_CurrentTranslation,
                        m_ExecutableFolderPath,
                        m_PillarsMainForm.ShowIChingCards);
                hexagramData.HexagramVisualisationPath =
                    divinationVisualizer.GetVisualization(
                            hexagramNumber,
                        ref m_TempFileCollection);
                // The struct is boxed into the list after both fields are set, so the cached copy
                // is complete.
                m_HexagramDataCache.Add(hexagramData);
            }
            m_PillarsMainForm.ShowHexagramListVisualization(hexagramData.HexagramVisualisationPath);
            m_PillarsMainForm.SelectHexagramInHexagramList(hexagramNumber);
            // Stored on the form so ChangeIChingTranslation can redraw this same hexagram.
            m_PillarsMainForm.DisplayedHexagramInHexagramList = hexagramNumber;
        }

        /// <summary>
        /// Clears the list view and adds Hexagram 1 through 64 with names from a visualizer using
        /// the current translation.
        /// </summary>
        private void FillHexagramList()
        {
            m_PillarsMainForm.ClearHexagramListView();
            DivinationVisualizer divinationVisualizer =
                new DivinationVisualizer(
                    m_CurrentTranslation,
                    m_ExecutableFolderPath,
                    m_PillarsMainForm.ShowIChingCards);
            for (int i = 1; i <= 64; ++i)
            {
                Hexagram hexagram = new Hexagram(i);
                m_PillarsMainForm.AddHexagramToHexagramListView(hexagram, divinationVisualizer.GetHexagramName(hexagram));
            }
        }
    }
}
