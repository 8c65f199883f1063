/*
 * Starts the application and drives its window flow. On startup it reads a numeric mode and an
 * optional working file from the command line, loads appsettings.json and lets URLs held by the
 * Registry object override the configured services and login paths. It then registers the windows
 * as singletons and builds the provider. Initialise checks the stored session: a missing or
 * rejected one opens the authentication window, while a valid one leads to school selection or to
 * the main window. Window events are answered here by opening dialogs, re-authenticating or
 * shutting down, and a shared loading overlay and a remembered window centre keep dialogs placed
 * where the user last moved a window.
 */
using ActiveSoftware.Services;
using ActivateSoftware.Logger;
using ActivateSoftware.Tools;
using ITfoxtec.Identity.Saml2;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using ZenvaFen.Communication;
using ZenvaFen.Dependency;
using ZenvaFen.Session;
using ZenvaFen.Settings;

namespace ActivateSoftware
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    [SupportedOSPlatform("windows")]
    public partial class App : Application
    {
        /// <summary>
        /// Has the same signature as SetLoading, which is the method handed to each window's
        /// Loading property.
        /// </summary>
        public delegate void SetLoadingDelegate(Window owner, bool state);

        /// <summary>
        /// Stops OpenMain from showing the main window a second time; Reauthenticate clears it when
        /// it hides the main window.
        /// </summary>
        private bool _mainOpen = false;
        /// <summary>
        /// True while the authentication window is open and unfinished; if that window becomes
        /// hidden while this is still true, the app shuts down instead of moving on to school
        /// selection.
        /// </summary>
        private bool _authenticating = false;

        /// <summary>
        /// Replaced whenever ReplaceService rebuilds the provider, so code should read it at the
        /// point of use rather than keep a copy.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; }
        /// <summary>
        /// Kept after the provider is built so that ReplaceService can swap a registration and
        /// build a new provider.
        /// </summary>
        private static IServiceCollection _serviceCollection;
        private AuthenticationWindow _authenticationWindow;
        private SchoolList _schoolListWindow;
        private SelectDateRange _selectDateRangeWindow;
        private LicenceWindow _licenceWindow;
        /// <summary>
        /// These window fields are static because the static ShowError and SetWindowLocation, which
        /// GlobalHandler reaches, use them.
        /// </summary>
        private static ErrorWindow? _errorWindow;
        private static ErrorConfirmWindow? _errorConfirmWindow;
        private static InfoWindow _infoWindow;
        private static MainWindow _mainWindow;
        private static Loading _loadingWindow;

        /// <summary>
        /// Shared with the authentication, school list and main windows; holds the session id,
        /// current school, serial number and URL overrides that drive the startup choices.
        /// </summary>
        private Registry _registry;
        /// <summary>
        /// Callback handed over by MainWindow_ChangeSchool; it runs once when the school list hides
        /// and is then cleared, so the default after-selection path is skipped for that selection.
        /// </summary>
        private Action? _schoolSelectComplete;

        /// <summary>
        /// Centre point, in WPF units, of the last tracked window that moved; null until one moves,
        /// and SetWindowLocation centres later windows on it.
        /// </summary>
        private static Vector? _windowLocation;

        /// <summary>
        /// Last loading state that was requested; a delayed hide compares against it so that a show
        /// requested during the delay wins.
        /// </summary>
        private bool _displayState;

        protected override void OnStartup(StartupEventArgs e)
        {
            var curDomain = AppDomain.CurrentDomain;
            // Hooked first so that failures later in startup are still logged and shown.
            curDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalHandler);

            // Ensures spinning deals with the proxy properly
            HttpClient.DefaultProxy.Credentials = CredentialCache.DefaultCredentials;

            // The first argument picks the mode and the second, if present, the working file; for
            // example "2" alone gives PublishDailyOrganiser with no working file, and any number
            // outside 1 to 5 gives Default.
            if (e.Args.Length > 0)
            {
                AppSettings.State = int.Parse(e.Args[0]) switch
                {
                    1 => AppSettings.AppState.DesktopActivation,
                    2 => AppSettings.AppState.PublishDailyOrganiser,
                    3 => AppSettings.AppState.PublishTimetable,
                    4 => AppSettings.AppState.CourseManagerImport,
                    5 => AppSettings.AppState.CourseManagerExport,
                    _ => AppSettings.AppState.Default,
                };
                AppSettings.WorkingFile = e.Args.Length > 1 ? e.Args[1] : null;
            }
            else AppSettings.State = AppSettings.AppState.Default;

            Log.Write("TTS Activation App Initialise", LogLevel.Information);

            // optional is false, so Build fails when appsettings.json is not present.
            IConfigurationBuilder builder = new ConfigurationBuilder().AddJsonFile("appsettings.json", optional: false, reloadOnChange: true);

            _registry = new Registry();

            var configuration = builder.Build();

            Log.Write("Appsettings read and loaded", LogLevel.Information);

            // Written into the configuration before ConfigureServices so that the services set up
            // from the CALLANIX section see the registry URL rather than the file's value.
            if (!string.IsNullOrEmpty(_registry.TDSTimetableDatastoreURL)) configuration["CALLANIX:TDS_ServicesPath"] = _registry.TDSTimetableDatastoreURL;
            _serviceCollection = new ServiceCollection();
            ConfigureServices(_serviceCollection, configuration);

            // Each value is read with an empty-string default.
            AppSettings.SystemToken = Settings.GetSetting("SystemToken", "");
            AppSettings.CertFingerprint = Settings.GetSetting("SAMLFingerprint", "");
            // For both URLs the registry value takes priority over the setting when it is
            // non-empty.
            if (!string.IsNullOrEmpty(_registry.TDSTimetableDatastoreURL)) AppSettings.ServicesUrl = _registry.TDSTimetableDatastoreURL; else AppSettings.ServicesUrl = Settings.GetSetting("TDS_ServicesPath", "");
            if (!string.IsNullOrEmpty(_registry.TDSAuthenticationURL)) AppSettings.LoginUrl = _registry.TDSAuthenticationURL; else AppSettings.LoginUrl = Settings.GetSetting("TDS_AuthenticationPath", "");
            AppSettings.ClientId = Settings.GetSetting("O365ClientId", "");
            AppSettings.Tenant = Settings.GetSetting("O365Tenant", "");

            AppSettings.Instance = Settings.GetSetting("O365Instance", "");

            Log.Write("Services path : " + AppSettings.ServicesUrl, LogLevel.Information);
            Log.Write("Authentication path : " + AppSettings.LoginUrl, LogLevel.Information);


            // Built only after all registrations; every window resolved later comes from this
            // provider.
            ServiceProvider = _serviceCollection.BuildServiceProvider();

            // Puts the stored session id under "TDSAuthorization" before the first server call
            // that Initialise makes.
            SessionAccess.Set("TDSAuthorization", _registry.SessionId);

            // Not awaited, so OnStartup returns once Initialise reaches its first await, and the
            // session check finishes afterwards.
            Initialise();
        }

        /// <summary>
        /// Logs the message and stack trace, then shows an ownerless error dialog; the empty title
        /// makes ShowError fall back to "Error".
        /// </summary>
        private static async void GlobalHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Log.Write("An unhandled error occurred: " + e.Message + "\n" + e.StackTrace, LogLevel.Error);
            await ShowError(null, "", "An unhandled error occurred: " + e.Message);
        }

        /// <summary>
        /// Resolves the loading window once, records the requested state, then moves the work onto
        /// the loading window's dispatcher from a pool thread so that the caller does not wait on
        /// the one-second delay in DoSetLoading; any exception from that call is swallowed.
        /// </summary>
        private void SetLoading(Window opener, bool state)
        {
            if (_loadingWindow == null) _loadingWindow = ServiceProvider.GetRequiredService<Loading>();

            _displayState = state;
            Task.Run(() =>
            {
                try
                {
                    _loadingWindow.Dispatcher.Invoke(() => DoSetLoading(opener, state));
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Showing parks the overlay off screen at -1000 before Show, so it does not appear at a
        /// default position, then sizes it to the opener (or 300 by 300) and moves it over the
        /// opener. Hiding waits a second and hides only when no newer request has arrived: a hide
        /// followed within that second by a show sets _displayState back to true, so the pending
        /// hide returns.
        /// </summary>
        private void DoSetLoading(Window opener, bool state)
        {
            if (state)
            {
                _loadingWindow.Owner = opener;
                _loadingWindow.Top = -1000;
                _loadingWindow.Left = -1000;

                _loadingWindow.Show();

                if (opener != null) _loadingWindow.SetSize(opener.Width, opener.Height);
                else _loadingWindow.SetSize(300, 300);
                // With an opener, SetWindowLocation copies the opener's top-left corner, so
                // together with the size above the overlay covers the opener.
                SetWindowLocation(_loadingWindow, opener);
                _loadingWindow.Activate();
            }
            else if (!state)
            {
                System.Threading.Thread.Sleep(1000);

                if (state != _displayState) return;

                _loadingWindow.Hide();
                opener?.Activate();
            }
        }

        /// <summary>
        /// reset is true only when Reauthenticate calls it; it forces the authentication window
        /// whatever the stored session holds.
        /// </summary>
        private async Task Initialise(bool reset = false)
        {
            SetLoading(null, true);
            if (reset || !(await CheckSession(_registry.SessionId)))
            {
                Log.Write("Current session invalid", LogLevel.Information);

                SetLoading(null, false);

                // Set before the window is shown so that closing it before AuthenticationComplete
                // ends the app.
                _authenticating = true;

                _authenticationWindow = ServiceProvider.GetRequiredService<AuthenticationWindow>();

                _authenticationWindow.Loading = SetLoading;
                _authenticationWindow.Registry = _registry;

                SetLoading(_authenticationWindow, true);

                // The cache is cleared on logout, or when no session id was stored.
                if (reset || string.IsNullOrEmpty(_registry.SessionId)) _authenticationWindow.ResetCache();

                _authenticationWindow.LocationChanged += Window_LocationChanged;
                _authenticationWindow.InfoShow += ShowInfo;
                _authenticationWindow.ErrorShow += ShowError;
                // The visibility change is used as the close signal; AuthenticationWindow_Closed
                // acts only when the window becomes hidden.
                _authenticationWindow.IsVisibleChanged += AuthenticationWindow_Closed;
                _authenticationWindow.AuthenticationComplete += new(MainWindow_AuthenticationComplete);

                SetWindowLocation(_authenticationWindow);

                _authenticationWindow.Show();
                _authenticationWindow.Activate();
            }
            else
            {
                Log.Write("Current session valid", LogLevel.Information);
                SetLoading(null, false);

                // With no school or no serial number the school list opens without registering;
                // otherwise DesktopActivation mode opens it with registering and every other mode
                // goes straight to the main window.
                if (_registry.CurrentSchool == 0 || string.IsNullOrEmpty(_registry.SerialNumber)) SelectSchool(null, false);
                else
                {
                    if (AppSettings.State == AppSettings.AppState.DesktopActivation)
                        SelectSchool(null, true);
                    else
                    {
                        this.OpenMain();
                    }
                }
            }
        }

        /// <summary>
        /// An empty id returns false without a server call. Otherwise the id is set as the session
        /// value and the session counts as valid when the server returns a school for the current
        /// user. An AuthenticationFailure quietly yields false, while any other error is logged and
        /// shown first.
        /// </summary>
        private async Task<bool> CheckSession(string sessionId)
        {
            Log.Write("Checking existing session", LogLevel.Information);
            try
            {
                if (string.IsNullOrEmpty(sessionId)) return false;

                SessionAccess.Set("TDSAuthorization", sessionId);

                return (await BrataZo.Client.Authentication.GetCurrentUserSchool()) != null;
            }
            catch (ZenvaFen.Security.Errors.AuthenticationFailure)
            {
            }
            catch (Exception e)
            {
                Log.Write("An error occured: " + e.Message + "\n" + e.StackTrace, LogLevel.Error);
                await ShowError(null, "Error", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Finds the monitor from the window's native handle, using the Windows Forms Screen API.
        /// </summary>
        public static System.Windows.Forms.Screen GetScreenFrom(Window window)
        {
            System.Windows.Interop.WindowInteropHelper windowInteropHelper = new(window);
            return System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            Window window = (Window)sender;

            // For example, Left 100 and Width 400 give a centre X of 300.
            _windowLocation = new Vector(window.Left + (window.Width / 2), window.Top + (window.Height / 2));
        }

        /// <summary>
        /// Falls back to the loading window's presentation source when the window has none yet, and
        /// returns 1 when neither has one. M11 is the horizontal device scale, so 1.5 gives 144 dpi
        /// and a ratio of 1.5; scales below 1 are treated as 1.
        /// </summary>
        private static double GetDpiRatio(Window window)
        {
            var source = System.Windows.PresentationSource.FromVisual(window) ?? System.Windows.PresentationSource.FromVisual(_loadingWindow);

            if(source == null) return 1.0;

            double dpi = 96.0 * source.CompositionTarget.TransformToDevice.M11;
            double modifier = 1;
            if (dpi > 96) modifier = dpi / 96;
            return modifier;
        }

        /// <summary>
        /// With a parent, only the parent's top-left corner is copied. Without one, the
        /// working-area pixels are converted to WPF units, so 1920 pixels at a ratio of 1.5 become
        /// 1280, and the window is centred on the remembered point or on the screen.
        /// </summary>
        private static void SetWindowLocation(Window window, Window parent = null)
        {
            if (parent != null)
            {
                window.Left = parent.Left;
                window.Top = parent.Top;
            }
            else
            {
                double modifier = GetDpiRatio(window);

                System.Windows.Forms.Screen screen = GetScreenFrom(window);
                double screenWidth = screen.WorkingArea.Width / modifier;
                double screenHeight = screen.WorkingArea.Height / modifier;

                if (_windowLocation is not null)
                {
                    double left = _windowLocation.Value.X - (window.Width / 2);
                    double top = _windowLocation.Value.Y - (window.Height / 2);

                    // Pulls the window back at the right and bottom edges; for example, a centre X
                    // of 1200 with Width 400 gives left 1000, whose right edge of 1400 is past
                    // 1280, so left becomes 880.
                    if (left + window.Width > screenWidth) left = screenWidth - window.Width;
                    if (top + window.Height> screenHeight) top = screenHeight - window.Height;

                    window.Left = left;
                    window.Top = top;
                }
                else
                {
                    // Calculate central finish point
                    double finish_left = (screenWidth - window.Width) / 2;
                    // For example, a 1280-wide area and a 400-wide window give a left of 440.
                    double finish_top = (screenHeight - window.Height) / 2;

                    window.Left = finish_left;
                    window.Top = finish_top;
                }
            }
        }

        /// <summary>
        /// Reuses the singleton school list. Handlers are attached only on the first call so that
        /// repeated calls do not subscribe twice, while the owner, the Loading callback and the
        /// register flag are refreshed on each call.
        /// </summary>
        private void SelectSchool(Window opener, bool shouldRegister)
        {
            Log.Write("Prompting user for school", LogLevel.Information);

            var firstTime = _schoolListWindow is null;

            _schoolListWindow = firstTime ? ServiceProvider.GetRequiredService<SchoolList>() : _schoolListWindow;
            _schoolListWindow.Owner = opener;

            _schoolListWindow.Loading = SetLoading;
            _schoolListWindow.ShouldRegister = shouldRegister;
            _schoolListWindow.Registry = _registry;

            if (firstTime)
            {
                _schoolListWindow.LocationChanged += Window_LocationChanged;
                _schoolListWindow.IsVisibleChanged += SchoolListWindow_IsVisibleChanged;
                _schoolListWindow.SchoolLicenceShow += ShowLicence;
                _schoolListWindow.ErrorShow += ShowError;
                _schoolListWindow.SchoolSelected += SchoolListWindow_SchoolSelected;
            }

            SetWindowLocation(_schoolListWindow);
            // Modal: this call returns only after the window hides or closes, which
            // SchoolListWindow_SchoolSelected triggers by hiding it.
            _schoolListWindow.ShowDialog();
            _schoolListWindow.Activate();
        }

        /// <summary>
        /// The confirm action is passed through unchanged as the window's ReturnAction.
        /// </summary>
        private void ShowLicence(Window opener, string school, string expiry, string code, Action confirm)
        {
            _licenceWindow = ServiceProvider.GetRequiredService<LicenceWindow>();
            _licenceWindow.Owner = opener;
            _licenceWindow.School = school;
            _licenceWindow.Expiry = expiry;
            _licenceWindow.Code = code;
            _licenceWindow.ReturnAction = confirm;

            SetWindowLocation(_licenceWindow);
            _licenceWindow.ShowDialog();
        }

        /// <summary>
        /// The returned task completes when the window calls ReturnAction; a null or empty title
        /// becomes "Information".
        /// </summary>
        private Task ShowInfo(Window opener, string title, string message)
        {
            TaskCompletionSource result = new();
            _infoWindow = ServiceProvider.GetRequiredService<InfoWindow>();
            _infoWindow.Owner = opener;
            _infoWindow.Title = (title?.Length ?? 0) > 0 ? title : "Information";
            _infoWindow.Message = message;

            _infoWindow.ReturnAction = () => { result.SetResult(); };

            SetWindowLocation(_infoWindow);
            _infoWindow.ShowDialog();

            return result.Task;
        }

        /// <summary>
        /// Static so that GlobalHandler can reach it; otherwise it follows the same pattern as
        /// ShowInfo, with "Error" as the fallback title.
        /// </summary>
        private static Task ShowError(Window opener, string title, string message)
        {
            TaskCompletionSource result = new();
            _errorWindow = ServiceProvider.GetRequiredService<ErrorWindow>();
            _errorWindow.Owner = opener;
            _errorWindow.Title = (title?.Length ?? 0) > 0 ? title : "Error";
            _errorWindow.Message = message;

            _errorWindow.ReturnAction = () => { result.SetResult(); };

            SetWindowLocation(_errorWindow);
            _errorWindow.ShowDialog();
            
            return result.Task;
        }

        /// <summary>
        /// The task carries the bool that the window passes to ReturnAction.
        /// </summary>
        private Task<bool> ShowErrorConfirm(Window opener, string title, string message)
        {
            TaskCompletionSource<bool> result = new();
            _errorConfirmWindow = ServiceProvider.GetRequiredService<ErrorConfirmWindow>();
            _errorConfirmWindow.Owner = opener;
            _errorConfirmWindow.Title = (title?.Length ?? 0) > 0 ? title : "Error";
            _errorConfirmWindow.Message = message;

            _errorConfirmWindow.ReturnAction = (response) => { result.SetResult(response); };

            SetWindowLocation(_errorConfirmWindow);
            _errorConfirmWindow.ShowDialog();

            return result.Task;
        }


        /// <summary>
        /// Shows the loading overlay over the existing date window, or with no opener on the first
        /// call, then reuses the singleton and hooks LocationChanged only once.
        /// </summary>
        private void SelectDateRange(Window opener, Action<DateTime, DateTime> complete)
        {
            SetLoading(_selectDateRangeWindow, true);

            var firstTime = _selectDateRangeWindow is null;

            _selectDateRangeWindow = firstTime ? ServiceProvider.GetRequiredService<SelectDateRange>() : _selectDateRangeWindow;
            _selectDateRangeWindow.Owner = opener;
            _selectDateRangeWindow.Loading = SetLoading;

            if (firstTime)
            {
                _selectDateRangeWindow.LocationChanged += Window_LocationChanged;
            }

            _selectDateRangeWindow.ReturnAction = () =>
            {
                // Convert.ToDateTime turns an unselected (null) date into DateTime.MinValue.
                DateTime fromdate = Convert.ToDateTime(_selectDateRangeWindow.dtpFromDate.SelectedDate);
                DateTime toDate = Convert.ToDateTime(_selectDateRangeWindow.dtpToDate.SelectedDate);

                // The window is hidden before complete runs, so the callback's own windows are not
                // left behind this dialog.
                _selectDateRangeWindow.Hide();
                complete?.Invoke(fromdate, toDate);
            };

            SetWindowLocation(_selectDateRangeWindow);
            _selectDateRangeWindow.ShowDialog();
        }

        /// <summary>
        /// The loading overlay is shown before the window is resolved; handlers are attached only
        /// for the first instance, and Registry and Loading are set again on each open.
        /// </summary>
        private void OpenMain()
        {
            if (!_mainOpen)
            {
                _mainOpen = true;
                SetLoading(_mainWindow, true);

                var firstTime = _mainWindow is null;

                _mainWindow = firstTime ? ServiceProvider.GetRequiredService<MainWindow>() : _mainWindow;

                _mainWindow.Loading = SetLoading;
                _mainWindow.Registry = _registry;

                if (firstTime)
                {
                    _mainWindow.LocationChanged += Window_LocationChanged;
                    _mainWindow.ChangeSchool += MainWindow_ChangeSchool;
                    _mainWindow.Logout += Reauthenticate;
                    _mainWindow.InfoShow += ShowInfo;
                    _mainWindow.ErrorShow += ShowError;
                    _mainWindow.ErrorConfirmShow += ShowErrorConfirm;
                    _mainWindow.SelectDateRangeD += MainWindow_SelectDateRange;
                    // Closing the main window ends the app, through MainWindow_Closed.
                    _mainWindow.Closed += MainWindow_Closed;
                }

                SetWindowLocation(_mainWindow);

                _mainWindow.Show();
                _mainWindow.Activate();
            }
        }

        private void MainWindow_SelectDateRange(Window opener, Action<DateTime, DateTime> complete)
        {
            this.SelectDateRange(opener, complete);
        }

        /// <summary>
        /// Stores the callback so that SchoolListWindow_IsVisibleChanged runs it instead of its
        /// default path, then opens the list owned by the main window.
        /// </summary>
        private void MainWindow_ChangeSchool(bool shouldRegister, Action complete)
        {
            _schoolSelectComplete = complete;
            SelectSchool(_mainWindow, shouldRegister);
        }

        private void AuthenticationWindow_Closed(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue false means the window has just become hidden.
            if (!((bool)e.NewValue))
            {
                if (_authenticating) Current.Shutdown();
                else SelectSchool(null, false);
            }
        }

        private void MainWindow_AuthenticationComplete()
        {
            Log.Write("User authentication completed", LogLevel.Information);

            // Cleared before Close so that the resulting hide leads to school selection rather
            // than shutdown.
            _authenticating = false;
            _authenticationWindow.Close();
            // Swaps the registration so that the next Initialise resolves a new authentication
            // window instead of this closed one.
            this.ReplaceService<AuthenticationWindow>(_serviceCollection);
        }

        private async void SchoolListWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only on Hidden. A pending callback runs once; otherwise a known serial number
            // opens the main window in every mode except Default, where nothing follows. With no
            // serial number an error is shown and the app shuts down.
            if (_schoolListWindow.Visibility == Visibility.Hidden)
            {
                if (_schoolSelectComplete is not null)
                {
                    _schoolSelectComplete();
                    _schoolSelectComplete = null;
                }
                else if (!string.IsNullOrEmpty(_registry.SerialNumber))
                {
                    if (AppSettings.State != AppSettings.AppState.Default) OpenMain();
                }
                else
                {
                    await ShowError(_schoolListWindow, "Licence Error", "The school selected does not have a valid licence number, please retry with another school.");
                    Current.Shutdown();
                }
            }
        }

        private void SchoolListWindow_SchoolSelected()
        {
            Log.Write("School selection completed", LogLevel.Information);
            _schoolListWindow.Hide();
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Current.Shutdown();
        }

        private void Reauthenticate()
        {
            if (_mainOpen)
            {
                // Hides the main window rather than closing it, so the same instance can be shown
                // again after login without triggering MainWindow_Closed.
                _mainWindow.Hide();
                _mainOpen = false;
            }

            Initialise(true);
        }

        /// <summary>
        /// Every window is a singleton, so each resolve returns the same instance until
        /// ReplaceService rebuilds the provider; the log file goes to log.txt in the temp folder.
        /// </summary>
        private void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddSingleton<ILogBase>((provider) => new LogBase(new FileInfo(Path.GetTempPath() + "log.txt")));
            services.AddSingleton<AuthenticationWindow>();
            services.AddSingleton<Loading>();
            services.AddSingleton<LicenceWindow>();
            services.AddSingleton<ErrorWindow>();
            services.AddSingleton<ErrorConfirmWindow>();
            services.AddSingleton<InfoWindow>();
            services.AddSingleton<SchoolList>();
            services.AddSingleton<MainWindow>();
            services.AddSingleton<SelectDateRange>();
            services.AddCALLANIXDependency(configuration);
            services.AddCALLANIXSettings(configuration);
            services.AddTDSAdapter(configuration);
        }

        /// <summary>
        /// Removes the first registration for TService, adds a fresh singleton registration and
        /// builds a new provider. Does nothing when the type is not registered. The new provider
        /// creates its own singletons, so later resolves of any registered type return new
        /// instances, while windows already held in fields stay as they are.
        /// </summary>
        private void ReplaceService<TService>(IServiceCollection services)
        {
            var service = _serviceCollection.FirstOrDefault(d => d.ServiceType == typeof(TService));
            if (service is not null)
            {
                _serviceCollection.Remove(service);
                _serviceCollection.AddSingleton(typeof(TService));
                ServiceProvider = _serviceCollection.BuildServiceProvider();
            }
        }
    }
}
