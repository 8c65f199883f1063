/*
 * Publishes school files to Client services through two tabs: a Daily Organiser file with optional
 * linked published timetable files, or a single timetable development file. Loading the window
 * fetches the user's school, then campuses and archive groups in parallel. These are cached in
 * fields, and the in-flight load tasks are shared so that concurrent callers reuse one request.
 * Every selection handler writes the chosen mode, campus, term or group into Registry and then
 * recomputes the publish button and the mandatory markers. Publishing resolves or creates the
 * target archive group, checks every file for same-date or blocked conflicts before uploading any
 * of them, and only then uploads. The host supplies the loading toggle, message dialogs, school
 * change, date range picker and logout through delegates and events.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml;
using BrataZo;
using BrataZo.Services;
using ZenvaFen.Security.Errors;
using ActiveSoftware.Services;
using ActivateSoftware.Logger;
using ActivateSoftware.Model;
using ActivateSoftware.Tools;
using System.Windows.Input;
using Calendar = SelteRia.Model.Daily.Calendar;
using Campus = SelteRia.DBData.Primary.Model.Campus;
using FileVersion = SelteRia.Model.TDS_SystemFileDetails.FileVersion;
using TDArchive = SelteRia.Model.TDArchive.TDArchive;
using TDS_ArchiveGroup = SelteRia.Model.TDS_ArchiveGroup;
using TDS_School = SelteRia.Model.TDS_School;
using Client = BrataZo.Client;

namespace ActivateSoftware
{
	[System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created in InitialVariables and used by both browse buttons to show the open dialog, so
        /// it is null until the window has loaded.
        /// </summary>
        private SelectedFiles _selectedFiles;
		/// <summary>
		/// Assigned by the host and called with this window and true before slow work and false
		/// after. It is invoked without a null check, so it must be set before the window loads.
		/// </summary>
		public App.SetLoadingDelegate Loading;
        /// <summary>
        /// Set by LoadSchool from the signed-in user; its Name is dereferenced at once for the
        /// school label and the log.
        /// </summary>
        private TDS_School? _currentSchool;
        /// <summary>
        /// Raised with false by the select-school button and true by the reactivate button; the
        /// complete callback reloads the school and its campus data.
        /// </summary>
        public event ChangeSchoolDelegate ChangeSchool;
        public delegate void ChangeSchoolDelegate(bool shouldActive, Action complete);

        /// <summary>
        /// Invoked directly by the sign-out button, so a handler must be attached first.
        /// </summary>
        public event LogoutDelegate Logout;
        public delegate void LogoutDelegate();
        /// <summary>
        /// Holds the publish selections (mode, campus, term, legacy group, last publish date) read
        /// and written by the handlers. TabControl_SelectionChanged skips work while it is null,
        /// but most other methods read it unconditionally.
        /// </summary>
        public ActivateSoftware.Tools.Registry Registry;
        /// <summary>
        /// The host shows a range picker; the callback reselects linked timetable files whose start
        /// date falls inside the chosen range.
        /// </summary>
        public event SelectDateRangeDelegate SelectDateRangeD;
        public delegate void SelectDateRangeDelegate(Window opener, Action<DateTime, DateTime> complete);

        public readonly ILogBase _logBase;

        public event MessageShowDelegate InfoShow;
        public event MessageShowDelegate ErrorShow;
        /// <summary>
        /// The awaited result is true when the user chooses to go on; it gates overwriting an
        /// existing timetable and uploading the organiser after a timetable failure.
        /// </summary>
        public event ErrorConfirmShowDelegate ErrorConfirmShow;
        public delegate Task MessageShowDelegate(Window opener, string title, string message);
        public delegate Task<bool> ErrorConfirmShowDelegate(Window opener, string title, string message);
        
        /// <summary>
        /// Path of the Daily Organiser file, taken from AppSettings.WorkingFile in the organiser
        /// publish state or from the browse dialog; cancelling the dialog sets it back to null.
        /// </summary>
        private string _selectedOrganiserFile;
        /// <summary>
        /// Path of the timetable file to publish, filled the same way for the timetable tab.
        /// </summary>
        private string? _selectedTimetableFile;
        /// <summary>
        /// Group chosen in Legacy mode; the publish button in Legacy mode needs it non-null, and
        /// GetTimetableGroup returns it directly in that mode.
        /// </summary>
        private TDS_ArchiveGroup? _publishGroup;
        /// <summary>
        /// Pairs of display text and mode key; Item2 is what gets compared with and stored in
        /// Registry.PublishMode.
        /// </summary>
        private IEnumerable<Tuple<string, string>>? _modes;
        /// <summary>
        /// Caches filled by DoLoadCampusData or DoLoadGroupsData; LoadSchool resets them to null,
        /// and GetTimetableGroup appends newly created groups to _archiveGroups.
        /// </summary>
        private IEnumerable<Campus>? _campuses;
        private IEnumerable<TDS_ArchiveGroup>? _archiveGroups;
        /// <summary>
        /// In-flight loads kept so a second caller awaits the same task instead of sending another
        /// request; LoadSchool clears them so the next school reloads.
        /// </summary>
        private Task? _loadCampuses;
        private Task? _loadGroups;

        /// <summary>
        /// Only stores the logger and builds the XAML; data loading waits for Window_Loaded.
        /// </summary>
        public MainWindow(ILogBase logBase)
        {
            _logBase = logBase;
            InitializeComponent();
        }

        /// <summary>
        /// Produces yyMMdd from the given date and, unless dateOnly, appends HHmmss from the
        /// current clock. For example, year 2024, month 3, day 5 gives "20240305" and then
        /// "240305"; at 14:07:09 the full form is "240305140709". Each call first sleeps half a
        /// second on the calling thread.
        /// </summary>
        private static string BuildTimestamp(DateTime dateTime, bool dateOnly)
        {
            // bit of hack to make sure that the ns timestamp is unique-ish
            System.Threading.Thread.Sleep(500);

            string timestamp = dateTime.Year.ToString("00") + dateTime.Month.ToString("00") + dateTime.Day.ToString("00");
            // Year.ToString("00") yields four digits for a normal year, so removing the first two
            // characters keeps only the two-digit year.
            timestamp = timestamp.Remove(0, 2);
            if (!dateOnly)
            {
                // The time part comes from DateTime.Now, not from the dateTime argument.
                timestamp += DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00");
            }
            return timestamp;
        }

        /// <summary>
        /// Builds the mode dropdown before InitialVariables so the saved mode is chosen first, then
        /// clears the loading state once the school and the current tab have loaded.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadPublishUI();
            await InitialVariables();
            Loading(this, false);
        }

        /// <summary>
        /// Clears the loading state each time the window becomes visible again, such as when the
        /// host shows it after hiding it.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue)    Loading(this, false);
        }

        /// <summary>
        /// Creates the file dialog helper, shows the service address and version, and picks the
        /// starting tab from the app state. It then loads the school data before the tab, so the
        /// campus combos have items when the tab binds them.
        /// </summary>
        private async Task InitialVariables()
        {
            _selectedFiles = new SelectedFiles();
            lblEnvironment.Content = AppSettings.ServicesUrl;

            #region Sub Apps start in publishing tabs
            // When the app starts straight into a publish state, both tab headers shrink to zero
            // height and the matching tab is selected, leaving only that tab's content usable.
            if (AppSettings.State == AppSettings.AppState.PublishDailyOrganiser || AppSettings.State == AppSettings.AppState.PublishTimetable)
            {
                SetTabHeights(0); // forces it to the very, very top of the publish window

                if (AppSettings.State == AppSettings.AppState.PublishDailyOrganiser)
                {
                    // Index 0 is the Daily Organiser tab and index 1 is the timetable tab,
                    // matching the IsSelected flags set alongside.
                    tabControl.SelectedIndex = 0;
                    tiPublishDailyOrginserFile.IsSelected = true;
                    tiPublishTimetableDevelopment.IsSelected = false;
                }

                if (AppSettings.State == AppSettings.AppState.PublishTimetable)
                {
                    tabControl.SelectedIndex = 1;
                    tiPublishDailyOrginserFile.IsSelected = false;
                    tiPublishTimetableDevelopment.IsSelected = true;
                }
            }
            #endregion

            lblVersion.Content = $"Version {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";

            Loading(this, true);
            // The order matters: LoadSchool fills _campuses and _archiveGroups, which
            // LoadCurrentTab and EnableDisablePublishButton read.
            await LoadSchool();
            await LoadCurrentTab();
            EnableDisablePublishButton();
        }

        private void SetTabHeights(int height)
        {
            tiPublishDailyOrginserFile.Height = height;
            tiPublishTimetableDevelopment.Height = height;
        }

        /// <summary>
        /// Reads the organiser's date range, which PublishDailyOrganiser stores on a new calendar.
        /// Any other extension is treated as XML, and the first StartDate and FinishDate elements
        /// anywhere in the document are converted from OLE Automation numbers.
        /// </summary>
        public Tuple<DateTime, DateTime> GetDOStartAndFinishDate()
        {
            // A V10 organiser file (.dox or .dfx) is JSON, so its dates are the first Settings
            // record's StartDate and FinishDate, OLE Automation dates as in the XML below.
            if (Path.GetExtension(_selectedOrganiserFile)?.ToUpper() is ".DOX" or ".DFX")
            {
                // A file without a Settings array, or with an empty one, throws here; the
                // exception reaches the caller's catch.
                var settings = JObject.Parse(File.ReadAllText(_selectedOrganiserFile))["Settings"]![0]!;
                return new Tuple<DateTime, DateTime>(DateTime.FromOADate((double)settings["StartDate"]!), DateTime.FromOADate((double)settings["FinishDate"]!));
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(_selectedOrganiserFile);

            // GetElementsByTagName searches the whole tree; if the element is missing, node[0] is
            // null and the dereference throws. double.Parse uses the current culture.
            XmlNodeList node = doc.GetElementsByTagName("StartDate");
            DateTime startDate = DateTime.FromOADate(double.Parse(node[0]!.InnerText));

            node = doc.GetElementsByTagName("FinishDate");
            DateTime finishDate = DateTime.FromOADate(double.Parse(node[0]!.InnerText));
            
            doc.Clone();

            return new Tuple<DateTime, DateTime>(startDate, finishDate);
        }

        /// <summary>
        /// Scans the published V9 organiser folder and its subfolders for .ptf9 files and reads
        /// both dates from each name. The result keeps one file per start date, the one with the
        /// newest publish stamp, sorted by start date. Files are pre-ticked only when both bounds
        /// are given and the start date lies inside them, inclusive.
        /// </summary>
        private IEnumerable<TimetableFile> GetDOFileList(DateTime? dtFrom = null, DateTime? dtTo = null)
        {
            List<TimetableFile> files = new List<TimetableFile>();

            if (Directory.Exists(Registry.PublishedVersion9DailyOrganiserFolder))
            {
                string[] dirs = Directory.GetFiles(Registry.PublishedVersion9DailyOrganiserFolder, "*.ptf9", SearchOption.AllDirectories);

                foreach (string dir in dirs)
                {
                    string fileNameOnly = Path.GetFileName(dir);

                    // Names must follow the layout that PublishSingleTimetable builds: a
                    // 12-character yyMMddHHmmss publish stamp, "_" at index 12, a yyMMdd start at
                    // 13 to 18, and "_" at 19. Anything shorter or shaped differently is skipped.
                    if (fileNameOnly.Length <= 19 || fileNameOnly.Substring(12, 1) != "_" || fileNameOnly.Substring(19, 1) != "_") continue;

                    // Rebuilds the dates day-first; for "240305140709_240401_x.ptf9" the start is
                    // "01/04/2024" and the publish stamp is "05/03/2024 14:07:09".
                    // Convert.ToDateTime then parses them with the current culture.
                    string startDate = fileNameOnly.Substring(17, 2) + "/" + fileNameOnly.Substring(15, 2) + "/" + AddMilleniumCentury(fileNameOnly.Substring(13, 2));
                    string publishDate = fileNameOnly.Substring(4, 2) + "/" + fileNameOnly.Substring(2, 2) + "/" + AddMilleniumCentury(fileNameOnly.Substring(0, 2)) + " " + fileNameOnly.Substring(6, 2) + ":" + fileNameOnly.Substring(8, 2) + ":" + fileNameOnly.Substring(10, 2);

                    files.Add(new TimetableFile
                    {
                        FileName = fileNameOnly,
                        FullFileName = dir,
                        StartDate = Convert.ToDateTime(startDate).Date,
                        PublishDate = Convert.ToDateTime(publishDate),
                        IsSelected = ((dtFrom != null && dtTo != null && Convert.ToDateTime(startDate).Date >= dtFrom && Convert.ToDateTime(startDate).Date <= dtTo) ? true : false),
                        IsExists = false,
						IsPublished = false
                    });
                }
            }

            // get the unique start date regardless of version
            return files.GroupBy(dt => dt.StartDate).Select(z => z.OrderByDescending(y => y.PublishDate).First()).OrderBy(o => o.StartDate).ToList();
        }

        /// <summary>
        /// For example, "69" becomes "2069" and "70" becomes "1970"; a year that is not numeric
        /// makes int.Parse throw.
        /// </summary>
        private string AddMilleniumCentury(string year)
        {
            //31/12/1969 -|- 01/01/1970 used as a witching hour.
            //Arbitrary, I know, but this will work until 2069...

            return int.Parse(year) < 70 ? "20" + year : "19" + year;
        }

        /// <summary>
        /// Reloads everything tied to the signed-in school. Clearing the caches and stored tasks
        /// forces fresh campus and group requests, and the two section loaders then run together.
        /// Both go through LoadCampusData, so they share a single request pair.
        /// </summary>
        private async Task LoadSchool()
        {
            Loading(this, true);

            _currentSchool = await Client.Authentication.GetCurrentUserSchool();
            _campuses = null;
            _archiveGroups = null;
            _loadCampuses = null;
            _loadGroups = null;
            
            lblDailyOrganiserSelectedSchool.Content = _currentSchool.Name;
            Log.Write("Loading current school " + _currentSchool.Name, LogLevel.Information);

            // Started before either is awaited so the DO and timetable campus sections fill
            // concurrently.
            var p1 = LoadDOPublishedGroup();
            var p2 = LoadCampusPublishedGroup();
            
            await Task.WhenAll(p1, p2);
            Loading(this, false);
        }

        /// <summary>
        /// Returns the shared load task while either cache is empty, creating it only if none
        /// exists. With both caches filled, it returns an already completed task.
        /// </summary>
        private Task LoadCampusData()
        {
            if(_campuses == null || _archiveGroups == null)
            {
                _loadCampuses ??= DoLoadCampusData();
                return _loadCampuses;
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Loads only the archive groups, for Legacy mode. It keeps its own stored task, separate
        /// from the campus load.
        /// </summary>
        private Task LoadPublishedGroupsData()
        {
            if (_archiveGroups == null)
            {
                _loadGroups ??= DoLoadGroupsData();
                return _loadGroups;
            }
            else
            {
                return Task.CompletedTask;
            }
        }


        /// <summary>
        /// Both requests run in parallel and are awaited before either field is assigned, so the
        /// two caches are always filled together.
        /// </summary>
        private async Task DoLoadCampusData()
        {
            if (_campuses == null || _archiveGroups == null)
            {
                var campusTask = Client.Campuses.List();
                var groupsTask = Client.TimetablesGroups.ArchiveGroup_List();

                await Task.WhenAll(campusTask, groupsTask);

                _campuses = campusTask.Result;
                _archiveGroups = groupsTask.Result;
            }
        }

        /// <summary>
        /// Fills only _archiveGroups; if a campus load later finds _campuses still null, that load
        /// fetches groups again as well.
        /// </summary>
        private async Task DoLoadGroupsData()
        {
            if (_archiveGroups == null)
            {
                _archiveGroups = await Client.TimetablesGroups.ArchiveGroup_List();
            }
        }

        /// <summary>
        /// Binds campuses for the organiser tab, showing the list or the error section depending on
        /// whether any exist. The term sections stay hidden until ddlDOCampus_SelectionChanged
        /// reveals one of them.
        /// </summary>
        private async Task LoadDOPublishedGroup()
        {
            await LoadCampusData();

            ddlDOCampus.ItemsSource = _campuses;

            sectionDOCampuses.Visibility = (_campuses.Any()) ? Visibility.Visible : Visibility.Hidden;
            sectionDOCampusError.Visibility = (_campuses.Any()) ? Visibility.Hidden : Visibility.Visible;

            sectionDOTermDates.Visibility = Visibility.Hidden;
            sectionDOTermDatesError.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds the mode list once, selects the entry whose key matches Registry.PublishMode or
        /// else the first entry, and hides the other mode's sections. When this changes the
        /// selection, ddlMode_SelectionChanged runs and resets the saved term.
        /// </summary>
        private void LoadPublishUI()
        {
            if(_modes == null)
            {
                _modes = new[]
                {
                    Tuple.Create("Campus/Academic Year", "Campus"),
                    Tuple.Create("Legacy Published Timetable Group", "Legacy")
                };
            }

            ddlMode.ItemsSource = _modes;
            // FirstOrDefault gives null when the saved mode matches no key, for example when
            // nothing is saved yet, so the first entry ("Campus") becomes the default.
            ddlMode.SelectedItem = _modes.FirstOrDefault((a) => a.Item2 == Registry.PublishMode) ?? _modes.First();
            switch(((Tuple<string, string>)ddlMode.SelectedItem).Item2)
            {
                case "Campus":
                    sectionLegacy.Visibility = Visibility.Hidden;
                    break;

                case "Legacy":
                    sectionCampuses.Visibility = Visibility.Hidden;
                    sectionCampusError.Visibility = Visibility.Hidden;
                    sectionTermDates.Visibility = Visibility.Hidden;
                    sectionTermDatesError.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Loads groups for Legacy mode, offering only groups with no campus and reselecting the
        /// saved group by ID.
        /// </summary>
        private async Task LoadTTPublishedGroup()
        {
            await LoadPublishedGroupsData();

            // Legacy groups are exactly those whose CampusID is null; campus-linked groups are
            // never offered here.
            ddlLegacyGroup.ItemsSource = _archiveGroups.Where((a) => a.CampusID == null);

            ddlLegacyGroup.SelectedItem = _archiveGroups.FirstOrDefault((a) => a.ID == Registry.PublishGroup);
            sectionLegacy.Visibility = Visibility.Visible;

            _publishGroup = null;
        }

        /// <summary>
        /// Binds campuses for the timetable tab. Each section is shown only in Campus mode: the
        /// list when campuses exist, the error when none do, and the term section only when the
        /// selected campus has terms.
        /// </summary>
        private async Task LoadCampusPublishedGroup()
        {
            await LoadCampusData();

            ddlCampus.ItemsSource = _campuses;

            sectionCampuses.Visibility = (Registry.PublishMode == "Campus" && _campuses.Any()) ? Visibility.Visible : Visibility.Hidden;
            sectionCampusError.Visibility = (Registry.PublishMode != "Campus") ? Visibility.Hidden : _campuses.Any() ? Visibility.Hidden : Visibility.Visible;
            sectionTermDates.Visibility = (Registry.PublishMode == "Campus" && ddlCampus.SelectedItem != null && ((Campus)ddlCampus.SelectedItem).Terms.Any()) ? Visibility.Visible : Visibility.Hidden;
            sectionTermDatesError.Visibility = (Visibility.Hidden);
        }

        /// <summary>
        /// Prepares the organiser tab. The linked file list is built only while ItemsSource is
        /// null, so returning to the tab keeps the user's ticks.
        /// </summary>
        private void LoadDOPublishTab()
        {
            if (AppSettings.State == AppSettings.AppState.PublishDailyOrganiser)
                _selectedOrganiserFile = AppSettings.WorkingFile;
            
            if(!string.IsNullOrEmpty(_selectedOrganiserFile))
            {
                lblDailyOrganiserFile.Content = System.IO.Path.GetFileName(_selectedOrganiserFile);
                lblDailyOrganiserFile.ToolTip = _selectedOrganiserFile;
            }

            if (lstBoxLinkedTimetableFilesList.ItemsSource == null)
            {
                // WPF refuses an ItemsSource while the Items collection holds entries, so the list
                // is emptied first.
                lstBoxLinkedTimetableFilesList.Items.Clear();
                lstBoxLinkedTimetableFilesList.ItemsSource = GetDOFileList();
            }

            LoadPublishUI();
            UpdateMandatoryColor();
        }

        /// <summary>
        /// Rebuilds the linked file list with files pre-ticked by the chosen range. Detaching
        /// ItemsSource first lets Items.Clear run, and the work is synchronous, so a completed task
        /// is returned.
        /// </summary>
        private Task SelectDOFileList(DateTime from, DateTime to)
        {
            lstBoxLinkedTimetableFilesList.ItemsSource = null;
            lstBoxLinkedTimetableFilesList.Items.Clear();
            lstBoxLinkedTimetableFilesList.ItemsSource = GetDOFileList(from, to);

            UpdateMandatoryColor();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Prepares the timetable tab. The date picker defaults to the last publish date, or today
        /// when none is saved; with no saved date, the label shows only its prefix.
        /// </summary>
        private async Task LoadTTPublishTab()
        {
            if (AppSettings.State == AppSettings.AppState.PublishTimetable)
                _selectedTimetableFile = AppSettings.WorkingFile;

            if (!string.IsNullOrEmpty(_selectedTimetableFile))
            {
                lblPublishTimetableFile.Content = System.IO.Path.GetFileName(_selectedTimetableFile);
                lblPublishTimetableFile.ToolTip = _selectedTimetableFile;
            }

            dtpPublishStartDate.SelectedDate = Registry.LastTimetablePublishDate ?? DateTime.Today;
            lblPublishStartDate.Content = "Select start date for the published file: " + Registry.LastTimetablePublishDate;

            await LoadCampusPublishedGroup();

            UpdateMandatoryColor();
        }

        /// <summary>
        /// Loads whichever tab is selected; when neither is, only the loading state toggles.
        /// </summary>
        private async Task LoadCurrentTab()
        {
            Loading(this, true);

            if (tiPublishDailyOrginserFile.IsSelected)
            {
                LoadDOPublishTab();
            }
            else if (tiPublishTimetableDevelopment.IsSelected)
            {
                await LoadTTPublishTab();
            }

            Loading(this, false);
        }

        /// <summary>
        /// Saves the settings, resolves the target group, then publishes any ticked linked
        /// timetables. The organiser is uploaded only when a file is chosen and either every
        /// timetable went through or the user agrees to continue. A calendar is added only after a
        /// successful upload, when no calendar with the same file name exists yet.
        /// </summary>
        private async Task PublishDailyOrganiser()
        {
            Registry.SavePublishWebDoSettings();

            bool timetablesDone = true;
            // The list's ItemsSource is the TimetableFile list from GetDOFileList; Where only
            // picks the ticked items.
            var selectedTimetables = ((IEnumerable<TimetableFile>)lstBoxLinkedTimetableFilesList.ItemsSource).Where((a) => a.IsSelected);
            var group = await GetTimetableGroup();

            if(selectedTimetables.Any())
                timetablesDone = await PublishedTimetables(selectedTimetables);
            

            // Short-circuit evaluation means the confirmation dialog appears only when timetable
            // publishing reported false.
            if(_selectedOrganiserFile != null && (timetablesDone || await ErrorConfirmShow(this, "Publishing Error", "Some timetables weren't uploaded, would you like to proceed with the upload of your Daily Organiser file?")))
            {
                // The setting is a folder identifier kept as text; it is parsed to int for the
                // upload call below.
                string dailyOrganiserFolder = await Client.Settings.GetSetting("dailyOrganiserFolder");
                var existingTimetables = await Client.TimetablesPublished.TD_ListForGroup(group!.ID, 0, 5000);

                // An organiser file is refused for a group that has no published timetables.
                if(!existingTimetables.Any())
                {
                    await ErrorShow(this, "Publishing Error", "The Daily Organiser file could not be published as there are no published timetables in this Published Timetable Group. Please upload a published timetable file to this group or choose another group before trying to upload again.");
                }
                else
                {
                    Loading(this, true);

                    // The dates are read from the local file before upload, so a file that fails
                    // to parse stops here with nothing sent.
                    var range = GetDOStartAndFinishDate();

                    // Only .DOX and .DOF9 are given a format; any other extension is sent with no
                    // version, and the server takes the version from the file name's extension first.
                    FileVersion version = (Path.GetExtension(_selectedOrganiserFile)?.ToUpper()) switch
                    {
                        ".DOX" =>  FileVersion.V10,
                        ".DOF9" =>  FileVersion.V9,
                        _ =>  default
                    };

                    var uploadDoFile = await Client.SystemIO.AddDOF(int.Parse(dailyOrganiserFolder),
                                                              File.ReadAllBytes(_selectedOrganiserFile),
                                                              Path.GetFileName(_selectedOrganiserFile),
                                                              version);

                    // An Id of -1 marks a failed upload, and no calendar is created for it.
                    if (uploadDoFile.Id != -1)
                    {
                        // Calendars are matched by exact, case-sensitive file name, so uploading
                        // the same file again does not add a second calendar.
                        var calendarId = (await Client.Organisers.Calendar_List()).FirstOrDefault(c => c.Name.Equals(Path.GetFileName(_selectedOrganiserFile)));

                        if (calendarId == null)
                        {
                            // The new calendar links the saved campus, term, group and uploaded
                            // file. It runs every day of the week across the range from
                            // GetDOStartAndFinishDate.
                            await Client.Organisers.Calendar_Add(new[] {new Calendar
                            {
                                    CampusID = Registry.PublishCampus,
                                    TermDatesID = Registry.PublishTerm,
                                    ArchiveGroupID = group.ID,
                                    Continuous = true,
                                    DOFID = uploadDoFile.Id,
                                    FirstTimetableDayOrderNo = 0,
                                    Initialised = true,
                                    IsPublished = true,
                                    Name = Path.GetFileName(_selectedOrganiserFile),
                                    StartDate = range.Item1,
                                    EndDate = range.Item2,
                                    UseMonday = true,
                                    UseTuesday = true,
                                    UseWednesday = true,
                                    UseThursday = true,
                                    UseFriday = true,
                                    UseSaturday = true,
                                    UseSunday = true
                            }});
                        }
                    }
                }
            }

            Loading(this, false);
            await InfoShow(this, "Timetable Publishing",  "Your files have been uploaded and are now being prepared for use in Daily Organiser.\n\nWhen this process is complete you will be sent an email.");

            // In the organiser publish state the app exits once the user dismisses the message.
            if (AppSettings.State == AppSettings.AppState.PublishDailyOrganiser)
                Application.Current.Shutdown();
        }

        /// <summary>
        /// Publishes the chosen timetable file with a name of the form publish_start_file, the
        /// layout GetDOFileList parses. For a selected day of year 2024, month 3, day 5 at 14:07:09
        /// and "plan.tfx", the name is "240305140709_240305_plan.tfx". The start date is that day
        /// at midnight, marked as UTC.
        /// </summary>
        private async Task PublishSingleTimetable()
        {
            Registry.SavePublishWebDoSettings();

            // SelectedDate is non-null here because EnableDisablePublishButton keeps the button
            // disabled without a date.
            DateTime date = DateTime.SpecifyKind(dtpPublishStartDate.SelectedDate.Value.Date, DateTimeKind.Utc);

            string publish = BuildTimestamp(dtpPublishStartDate.SelectedDate.Value, false);
            string start = BuildTimestamp(date, true);
            string publishFileV10Name = $"{publish}_{start}_{Path.GetFileName(_selectedTimetableFile)}";

            // Names longer than 256 characters are rejected before any upload or loading state.
            if (publishFileV10Name.Length > 256)
            {
                await ErrorShow(this, "Publishing Error", "File name is too long. \n" + publishFileV10Name);
                return;
            }
            Loading(this, true);
            bool result = await PublishedTimetables(new[]
                        {
                            new TimetableFile
                            {
                                FileName = publishFileV10Name,
                                FullFileName = _selectedTimetableFile,
                                StartDate = date
                            }
                        });

            // On false, the user either declined an overwrite or already saw the blocked-date
            // error, so nothing more is shown.
            if(result)
            {
                await InfoShow(this, "Timetable Publishing", "Your current timetable is being published to Daily Organiser. It will start on " + date.ToString("dd/MM/yyyy") + ".\n\n When this process is complete you will be sent an email.");

                if (AppSettings.State == AppSettings.AppState.PublishTimetable)
                    Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Publishes the files in two passes. The first checks every file against the group's
        /// existing timetables and blocked dates, so a refusal or block stops the whole set before
        /// anything is uploaded. The second uploads each file, overwriting where the user agreed.
        /// Exceptions propagate to the caller, but finally always clears the loading state.
        /// </summary>
        private async Task<bool> PublishedTimetables(IEnumerable<TimetableFile> files)
        {
            var result = true;

            try
            {
                Loading(this, true);

                var group = await GetTimetableGroup();
                string publishedTimetablesFolder = await Client.Settings.GetSetting("publishedTimetablesFolder");
                var existingTimetables = await Client.TimetablesPublished.TD_ListForGroup(group.ID, 0, 5000);
                var overwrites = new Dictionary<TimetableFile, TDArchive>();

                foreach(var file in files)
                {
                    // Matches on calendar date only, so any existing timetable starting that day
                    // counts as a clash.
                    var exitsing = existingTimetables.FirstOrDefault((s) => s.StartDate.Date == file.StartDate.Date);
                    if (exitsing != null)
                    {
                        // The loading state is hidden so the dialog is usable, then shown again
                        // for the upload pass.
                        Loading(this, false);
                        if (await ErrorConfirmShow(this, "Publishing Error", "A published timetable file for this date already exists, would you like to continue and overwrite the current published timetable?"))
                        {
                            // Records which existing archive each file replaces; its Name is
                            // passed to the overwrite call.
                            overwrites.Add(file, exitsing);
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }
                    else if(await Client.TimetablesPublished.TD_Blocked(group.ID, file.StartDate))
                    {
                        // Blocked dates are checked only for files with no existing timetable on
                        // that date.
                        Loading(this, false);
                        await ErrorShow(this, "Publishing Error", "There is currently a blocking operation running on this date, please wait for 5 minutes and retry your publish.");
                        result = false;
                        break;
                    }
                }

                if (result)
                {
                    Loading(this, true);
                    foreach (var file in files)
                    {
                        // The format comes from the file name's extension. .PTF9 and .TDF9 are
                        // both V9, and anything unknown is sent with no version.
                        FileVersion version = (Path.GetExtension(file.FileName).ToUpper()) switch
                        {
                            ".TFX" => FileVersion.V10,
                            ".PTF9" => FileVersion.V9,
                            ".TDF9" => FileVersion.V9,
                            _ => default
                        };

                        // Drops any time of day and marks the date as UTC so the server receives a
                        // bare date.
                        var startDate = new DateTime(file.StartDate.Year, file.StartDate.Month, file.StartDate.Day);
                        startDate = DateTime.SpecifyKind(startDate, DateTimeKind.Utc);

                        var name = Path.GetFileName(file.FileName);
                        // The file's bytes are compressed under its name before sending.
                        byte[] data = ZenvaFen.UtilityMethods.CompressByteStream(name, File.ReadAllBytes(file.FullFileName));
                        if (overwrites.ContainsKey(file))
                        {
                            await Client.TimetablesPublished.TD_PublishOverwrite(group.ID, overwrites[file].Name, data, name, version, startDate, "");
                        }
                        else
                        {
                            await Client.TimetablesPublished.TD_Publish(group.ID, data, name, version, startDate, "");
                        }
                    } 
                }
            }
            finally
            {
                Loading(this, false);
            }

            return result;
        }

        #region label mandatory - show/hide*      

        /// <summary>
        /// Shows a mandatory marker wherever the current tab still lacks a required value. A campus
        /// or term counts as chosen only when its saved ID is above zero.
        /// </summary>
        private void UpdateMandatoryColor()
        {
            if (tiPublishDailyOrginserFile.IsSelected)
            {
                //enkel als de combo's gevuld zijn de mandatory niet tonen
                mandPublishedDailyOrganiserPublishGroup.Visibility = Registry.PublishCampus > 0 && Registry.PublishTerm > 0 ? Visibility.Hidden : Visibility.Visible;
                // The file counts as missing when the label is null or shows the placeholder
                // ("..." after index 0), and only when no linked file is ticked. With a null
                // ItemsSource the comparison yields null rather than false, which hides the
                // marker.
                mandPublishDalyOrganiserFile.Visibility = (lblDailyOrganiserFile.Content == null || lblDailyOrganiserFile.Content.ToString()?.IndexOf("...") > 0) && lstBoxLinkedTimetableFilesList.ItemsSource?.Cast<TimetableFile>().Any((a) => a.IsSelected) == false ? Visibility.Visible : Visibility.Hidden;

                // The linked file marker follows the visibility of the organiser file's border.
                mandPublishDailyOrganiserLinkedTimetableFile.Visibility = borderPublishDalyOrganiserFile.Visibility;
            }

            if (tiPublishTimetableDevelopment.IsSelected)
            {
                // "..." at an index above zero matches the browse placeholder "No timetable
                // development files selected...".
                mandPublishedTimetableFile.Visibility = lblPublishTimetableFile.Content == null || lblPublishTimetableFile.Content.ToString()?.IndexOf("...") > 0 ? Visibility.Visible : Visibility.Hidden;
                mandPublishedTimetablePublishGroup.Visibility = Registry.PublishCampus > 0 && Registry.PublishTerm > 0 ? Visibility.Hidden : Visibility.Visible;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Opens a fixed web form in the default browser; UseShellExecute must be true for
        /// Process.Start to open a URL under .NET Core.
        /// </summary>
        private void LblRequestAnAccountUrl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string url = "https://formstack.io/BA75F";

            ProcessStartInfo p = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = url
            };

            Process.Start(p);
        }

        /// <summary>
        /// Reloads the newly selected tab. The combo handlers mark their SelectionChanged as
        /// handled so the bubbling event does not reach here and reload the tab. Any error is
        /// logged and shown, and then the app shuts down.
        /// </summary>
        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Selecting a tab during startup can raise this before the host assigns Registry;
                // those early events are ignored.
                if (Registry != null)
                {
                    await LoadCurrentTab();
                    EnableDisablePublishButton();
                }
            }
            catch (Exception ex)
            {
                Log.Write("Publishing Error: " + ex.Message + "\n" + ex.StackTrace, LogLevel.Error);
                await ErrorShow(this, "Publishing Error", ex.Message);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Shows the organiser file dialog and updates the label. On cancel, the placeholder text
        /// and a null path are restored, which keeps the publish button disabled and the mandatory
        /// marker visible.
        /// </summary>
        private void BtnDailyOrganiserBrowse_Click(object sender, RoutedEventArgs e)
        {
            var fileName = _selectedFiles.ShowOpenFileDialog(FileTypes.ftDOV9, true);
            lblDailyOrganiserFile.Content = System.IO.Path.GetFileName(fileName);
            lblDailyOrganiserFile.ToolTip = fileName;

            if(!string.IsNullOrEmpty(fileName))
            {
                _selectedOrganiserFile = fileName;
            }
            else
            {
                lblDailyOrganiserFile.Content = "No daily organiser file selected...";
                lblDailyOrganiserFile.ToolTip = null;
                _selectedOrganiserFile = null!;
            }

            EnableDisablePublishButton();
            UpdateMandatoryColor();
        }

        /// <summary>
        /// Same flow as the organiser browse button, but with the timetable file filter and
        /// _selectedTimetableFile.
        /// </summary>
        private void BtnPublishTimetableBrowse_Click(object sender, RoutedEventArgs e)
        {
            var fileName = _selectedFiles.ShowOpenFileDialog(FileTypes.ftTTDV10, true);
            lblPublishTimetableFile.Content = System.IO.Path.GetFileName(fileName);
            lblPublishTimetableFile.ToolTip = fileName;

            if (!string.IsNullOrEmpty(fileName))
            {
                _selectedTimetableFile = fileName;
            }
            else
            {
                lblPublishTimetableFile.Content = "No timetable development files selected...";
                lblPublishTimetableFile.ToolTip = null;
                _selectedTimetableFile = null!;
            }

            UpdateMandatoryColor();
            EnableDisablePublishButton();
        }

        /// <summary>
        /// On the organiser tab the button needs a campus, a term and a file, whatever the mode. On
        /// the timetable tab it needs a campus and term in Campus mode, or a chosen group in Legacy
        /// mode, plus a file and a start date.
        /// </summary>
        private void EnableDisablePublishButton()
        {
            if(tiPublishDailyOrginserFile.IsSelected)
                btnPublish.IsEnabled = Registry.PublishCampus > 0 && Registry.PublishTerm > 0 && !string.IsNullOrEmpty(_selectedOrganiserFile);

            if(tiPublishTimetableDevelopment.IsSelected)
                btnPublish.IsEnabled = ((Registry.PublishMode == "Campus" && Registry.PublishCampus > 0 && Registry.PublishTerm > 0) || (Registry.PublishMode == "Legacy" && _publishGroup != null)) && !string.IsNullOrEmpty(_selectedTimetableFile) && dtpPublishStartDate.SelectedDate != null;
        }

        /// <summary>
        /// Finds the archive group for the current selection. When no group exists for the saved
        /// campus and term, it validates both, creates the group on the server and appends it to
        /// the cache so later calls find it. It returns null after showing an error when the campus
        /// or term is not found.
        /// </summary>
        private async Task<TDS_ArchiveGroup?> GetTimetableGroup()
        {
            TDS_ArchiveGroup? group = null;
            // The organiser tab always uses campus and term, even in Legacy mode.
            if (tiPublishDailyOrginserFile.IsSelected || Registry.PublishMode == "Campus")
                group = _archiveGroups!.FirstOrDefault((a) => a.CampusID == Registry.PublishCampus && a.TermDatesID == Registry.PublishTerm);
            else if (Registry.PublishMode == "Legacy")
                group = _publishGroup;

            if (group == null)
            {
                var campus = _campuses!.FirstOrDefault((a) => a.ID == Registry.PublishCampus);
                if (campus == null)
                {
                    await ErrorShow(this, "Publishing Error", "Please select a campus before publishing.");
                    return null;
                }

                var term = campus.Terms.FirstOrDefault((a) => a.ID == Registry.PublishTerm);
                if (term == null)
                {
                    await ErrorShow(this, "Publishing Error", "Please select a term before publishing.");
                    return null;
                }

                var startDate = term.Ranges.Min((a) => a.StartDate);
                var endDate = term.Ranges.Max((a) => a.EndDate);
                // A term within one calendar year is named by term.Year; a term whose earliest
                // start is in 2024 and latest end in 2025 gives "_2024_2025" after the campus
                // name.
                var termName = startDate.Year == endDate.Year ? term.Year.ToString() : $"{startDate.Year}_{endDate.Year}";

                group = new TDS_ArchiveGroup
                {
                    CampusID = Registry.PublishCampus,
                    TermDatesID = Registry.PublishTerm,
                    Name = campus.Name + "_" + termName,
                };

                group = await Client.TimetablesGroups.ArchiveGroup_Add(group);
                _archiveGroups = _archiveGroups!.Concat(new[] { group });
            }

            return group;
        }

        /// <summary>
        /// Each selection change flips the selected file's tick, then refreshes the button and
        /// markers.
        /// </summary>
        private void LstBoxLinkedTimetableFilesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TimetableFile tdFile = (lstBoxLinkedTimetableFilesList.SelectedItem as TimetableFile) ?? null;
            if (tdFile == null)
                return;

            tdFile.IsSelected = !tdFile.IsSelected;
            
            EnableDisablePublishButton();

            UpdateMandatoryColor();
        }

        /// <summary>
        /// Publishes for the active tab. The organiser tab additionally requires Registry.IsWebDo
        /// to equal "WebDo". Service failures show their TDSMessage, other exceptions their
        /// Message, and both first clear the loading state.
        /// </summary>
        private async void BtnPublish_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tiPublishDailyOrginserFile.IsSelected)
                {
                    if (Registry.IsWebDo != "WebDo")
                    {
                        await ErrorShow(this, "Publishing Error", "You do not have permission to upload file(s)");
                    }
                    else
                    {
                        await PublishDailyOrganiser();
                    }
                }
                
                if(tiPublishTimetableDevelopment.IsSelected)
                    await PublishSingleTimetable();
            }
            catch (TDSFailureException ex)
            {
                Log.Write("Publishing Error: " + ex.Message + "\n" + ex.StackTrace, LogLevel.Error);
                Loading(this, false);
                await ErrorShow(this, "Publishing Error", ex.TDSMessage);
            }
            catch (Exception ex)
            {
                Log.Write("Publishing Error: " + ex.Message + "\n" + ex.StackTrace, LogLevel.Error);
                Loading(this, false);
                await ErrorShow(this, "Publishing Error", ex.Message);
            }
        }

        /// <summary>
        /// The date picker has no change handler here, so the button is re-evaluated when its
        /// calendar closes.
        /// </summary>
        private void DtpPublishStartDate_CalendarClosed(object sender, RoutedEventArgs e)
        {
            EnableDisablePublishButton();
        }

        /// <summary>
        /// false asks the host to change school without reactivating; the callback reloads school
        /// data afterwards.
        /// </summary>
        private void btnSelectSchool_Click(object sender, RoutedEventArgs e)
        {
            ChangeSchool?.Invoke(false, async () => await LoadSchool());
        }

        /// <summary>
        /// Same as changing school, but passes true so the host reactivates.
        /// </summary>
        private void btnReactivate_Click(object sender, RoutedEventArgs e)
        {
            ChangeSchool?.Invoke(true, async () => await LoadSchool());
        }

        /// <summary>
        /// The callback replaces the linked file list, ticking the files whose start date falls
        /// inside the chosen range.
        /// </summary>
        private void btnSelectDateRange_Click(object sender, RoutedEventArgs e)
        {
            SelectDateRangeD?.Invoke(this, async (from, to) =>
            {
                await SelectDOFileList(from, to);
            });
        }
        /// <summary>
        /// Saves the new mode key, hides the other mode's sections and starts loading that mode's
        /// data without awaiting it. The saved term is always reset, so a term must be chosen
        /// again, and marking the event handled stops it bubbling to the tab control.
        /// </summary>
        private void ddlMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var mode = (Tuple<string, string>)e.AddedItems[0]!;
                Registry.PublishMode = mode.Item2;

                switch (mode.Item2)
                {
                    case "Campus":
                        sectionLegacy.Visibility = Visibility.Hidden;
                        LoadCampusPublishedGroup();
                        break;

                    case "Legacy":
                        sectionCampuses.Visibility = Visibility.Hidden;
                        sectionCampusError.Visibility = Visibility.Hidden;
                        sectionTermDates.Visibility = Visibility.Hidden;
                        sectionTermDatesError.Visibility = Visibility.Hidden;
                        LoadTTPublishedGroup();
                        break;
                }
            }
            else
            {
                Registry.PublishCampus = 0;
            }

            Registry.PublishTerm = 0;

            EnableDisablePublishButton();

            UpdateMandatoryColor();

            e.Handled = true;
        }

        /// <summary>
        /// Keeps _publishGroup and the saved group ID in step with the Legacy combo; clearing the
        /// selection sets the saved ID to 0.
        /// </summary>
        private void ddlLegacyGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var archiveGroup = (TDS_ArchiveGroup)e.AddedItems[0]!;
                _publishGroup = archiveGroup;

                Registry.PublishGroup = archiveGroup.ID;
            }
            else
            {
                _publishGroup = null;
                Registry.PublishGroup = 0;
            }

            EnableDisablePublishButton();
            UpdateMandatoryColor();

            e.Handled = true;
        }

        /// <summary>
        /// Saves the campus and fills the term combo with anonymous items holding Id and a display
        /// Name. The Name is the term's Year when its ranges stay within one year, else
        /// "startYear/endYear". Resetting the saved term to 0 forces a term to be chosen again.
        /// </summary>
        private void ddlCampus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count > 0)
            {
                var campus = (Campus)e.AddedItems[0]!;

                Registry.PublishCampus = campus.ID;

                if (campus.Terms.Any())
                {
                    ddlTerm.ItemsSource = campus.Terms.Select((a) =>
                    {
                        var startDate = a.Ranges.Min((b) => b.StartDate);
                        var endDate = a.Ranges.Max((b) => b.EndDate);
                        return new
                        {
                            Id = a.ID,
                            Name = (startDate.Year == endDate.Year) ? $"{a.Year}" : $"{startDate.Year}/{endDate.Year}"
                        };
                    });

                    sectionTermDates.Visibility = Visibility.Visible;
                    sectionTermDatesError.Visibility = Visibility.Hidden;
                }
                else
                {
                    ddlTerm.ItemsSource = null;
                    sectionTermDates.Visibility = Visibility.Hidden;
                    sectionTermDatesError.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Registry.PublishCampus = 0;
            }

            Registry.PublishTerm = 0;

            EnableDisablePublishButton();
            UpdateMandatoryColor();

            e.Handled = true;
        }

        /// <summary>
        /// Reads Id through reflection because the items are the anonymous objects built in
        /// ddlCampus_SelectionChanged. The date picker is then limited to the term's earliest start
        /// and latest end. A null selection becomes the start date, an earlier one is raised to the
        /// start, and a later one is lowered to the end.
        /// </summary>
        private async void ddlTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count > 0)
            {
                System.Type termRange = e.AddedItems[0]!.GetType();
                
                Registry.PublishTerm = (int)termRange.GetProperty("Id")!.GetValue(e.AddedItems[0], null);

                // The saved campus can be missing from the cache, for instance after a school
                // reload, so this lookup can fail.
                var campus = _campuses!.FirstOrDefault((a) => a.ID == Registry.PublishCampus);
                if(campus == null)
                {
                    await ErrorShow(this, "Publishing Error", "Please select a campus before publishing.");
                    return;
                }

                var term = campus.Terms.FirstOrDefault((a) => a.ID == Registry.PublishTerm);
                if(term == null)
                {
                    await ErrorShow(this, "Publishing Error", "Please select a term before publishing.");
                    return;
                }

                var startDate = term.Ranges.Min((a) => a.StartDate);
                var endDate = term.Ranges.Max((a) => a.EndDate);
                dtpPublishStartDate.DisplayDateStart = startDate;
                dtpPublishStartDate.DisplayDateEnd = endDate;

                if (dtpPublishStartDate.SelectedDate == null) dtpPublishStartDate.SelectedDate = startDate;
                else if (dtpPublishStartDate.SelectedDate < startDate) dtpPublishStartDate.SelectedDate = startDate;
                else if (dtpPublishStartDate.SelectedDate > endDate) dtpPublishStartDate.SelectedDate = endDate;
            }

            EnableDisablePublishButton();
            UpdateMandatoryColor();

            e.Handled = true;
        }

        /// <summary>
        /// Organiser counterpart of ddlCampus_SelectionChanged, filling ddlDOTerm and toggling the
        /// organiser term sections.
        /// </summary>
        private void ddlDOCampus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var campus = (Campus)e.AddedItems[0]!;

                Registry.PublishCampus = campus.ID;

                if (campus.Terms.Any())
                {
                    ddlDOTerm.ItemsSource = campus.Terms.Select((a) =>
                    {
                        var startDate = a.Ranges.Min((b) => b.StartDate);
                        var endDate = a.Ranges.Max((b) => b.EndDate);
                        return new
                        {
                            Id = a.ID,
                            Name = (startDate.Year == endDate.Year) ? $"{a.Year}" : $"{startDate.Year}/{endDate.Year}"
                        };
                    });

                    sectionDOTermDates.Visibility = Visibility.Visible;
                    sectionDOTermDatesError.Visibility = Visibility.Hidden;
                }
                else
                {
                    ddlDOTerm.ItemsSource = null;

                    sectionDOTermDates.Visibility = Visibility.Hidden;
                    sectionDOTermDatesError.Visibility = Visibility.Visible;
                }
            }
            else
            {
                Registry.PublishCampus = 0;
            }

            Registry.PublishTerm = 0;

            EnableDisablePublishButton();
            UpdateMandatoryColor();

            e.Handled = true;
        }

        /// <summary>
        /// Saves the term from the anonymous item's Id. Unlike the timetable tab, there is no date
        /// picker to constrain here.
        /// </summary>
        private void ddlDOTerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                System.Type termRange = e.AddedItems[0]!.GetType();

                Registry.PublishTerm = (int)termRange.GetProperty("Id")!.GetValue(e.AddedItems[0], null);
            }

            EnableDisablePublishButton();
            UpdateMandatoryColor();

            e.Handled = true;
        }

        #endregion

        #region Hyperlink Requests

        /// <summary>
        /// Opens the link's absolute URI in the default browser and marks the event handled.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true
            });
            e.Handled = true;
        }

        #endregion

        /// <summary>
        /// Hands sign-out to the host; this window does no cleanup itself.
        /// </summary>
        private void btSignOut_Click(object sender, RoutedEventArgs e)
        {
            Logout();
        }
    }
}
