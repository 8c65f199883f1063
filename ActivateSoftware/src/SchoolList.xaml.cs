/*
 * Shows the signed-in user's schools in a filterable list and switches the authenticated school
 * when one is picked. Each time the window becomes visible, LoadingSchoolList fetches and sorts
 * the schools once, caches them in _schools and preselects the school the session is on. Picking
 * an item runs SelectSchool through SelectSchoolSafe. SelectSchool switches the server-side
 * school, resets the stored publish choices and, when registration is due, fills the licence
 * fields from the subscriptions before raising SchoolSelected and SchoolLicenceShow. Loading,
 * filtering and selection share the _isLoading flag, so selection changes made by the code itself
 * don't switch schools.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ActivateSoftware.Logger;
using ActivateSoftware.Tools;
using Microsoft.Extensions.Logging;
using TDS_Client = BrataZo.Client;
using BrataZo.Services;

namespace ActivateSoftware
{
    /// <summary>
    /// SchoolList.xaml
    /// </summary>
    [SupportedOSPlatform("windows")]
    public partial class SchoolList : Window
    {
        #region Events and Delegates
        /// <summary>
        /// Handlers return a Task that is awaited, so the code after an error report continues only
        /// when the handler's task completes.
        /// </summary>
        public delegate Task ErrorShowDelegate(Window opener, string title, string message);
        public event ErrorShowDelegate? ErrorShow;
        public delegate void SchoolSelectedDelegate();
        public event SchoolSelectedDelegate? SchoolSelected;
        /// <summary>
        /// Receives the school name, the formatted expiry, the licence code and a confirm callback,
        /// and only that callback writes the registration to the registry.
        /// </summary>
        public delegate void SchoolLicenceShowDelegate(Window opener, string school, string expiry, string code, Action confirm);
        public event SchoolLicenceShowDelegate? SchoolLicenceShow;
        /// <summary>
        /// Called with true when work starts and with false when it ends. It is invoked without a
        /// null check, so it must be assigned before the window is shown.
        /// </summary>
        public App.SetLoadingDelegate Loading;
        #endregion
        #region Properties
        public Registry Registry;
        /// <summary>
        /// When true, selecting a school re-reads the licence details even if a serial number is
        /// already stored. It is reset to false after a subscription is found.
        /// </summary>
        public bool ShouldRegister = false;
        /// <summary>
        /// Cached schools sorted by name. Null until the first successful load; after that, showing
        /// the window again only refreshes the view.
        /// </summary>
        private IEnumerable<TDS_UserSchool>? _schools = null;
        /// <summary>
        /// True while the list is filled or refiltered. SelectSchool returns at once while it is
        /// set.
        /// </summary>
        private bool _isLoading = false;
        #endregion
        #region Constructor
        public SchoolList()
        {
            InitializeComponent();
            // Closing only hides the window, so every reshow raises this event and reloads the
            // list.
            this.IsVisibleChanged += SchoolList_IsVisibleChanged;
        }

        private void SchoolList_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
                LoadingSchoolList();
        }
        #endregion
        #region Form Methods

        /// <summary>
        /// The school list is fetched only on the first load; later calls reuse _schools and just
        /// refresh the filtered view. Errors are logged and reported, and the indicator and flag
        /// are cleared in either case because those lines come after the catch.
        /// </summary>
        private async Task LoadingSchoolList()
        {
            _isLoading = true;

            Loading.Invoke(this, true);

            try
            {
                // Putting the placeholder back counts as no filter in SchoolFilter, so every
                // school shows.
                SetPlaceholder();
                if (_schools == null)
                {
                    var schools = await TDS_Client.Schools.ListForUser();
                    // OrderBy is deferred, so the sort runs each time the list enumerates
                    // _schools.
                    _schools = schools.OrderBy(a => a.Name);
                    SetListItems();
                }
                else
                    CollectionViewSource.GetDefaultView(lstBoxMain.ItemsSource).Refresh();

                var schoolCurrent = await TDS_Client.Authentication.GetCurrentUserSchool();

                // Setting SelectedItem raises SelectionChanged, but _isLoading is still true, so
                // SelectSchool ignores it. If the current school is not in the list, the selection
                // is cleared.
                var selected = _schools?.FirstOrDefault(a => a.Id == schoolCurrent.ID);
                lstBoxMain.SelectedItem = selected;
                if (selected != null)
                    lstBoxMain.ScrollIntoView(selected);
            }
            catch (Exception ex)
            {
                Log.Write($"Data load error: {ex.Message}\n{ex.StackTrace}", LogLevel.Error);
                await ErrorShow!.Invoke(this, "Data Load Error", ex.Message);
            }

            Loading.Invoke(this, false);
            _isLoading = false;
        }

        private void SetListItems()
        {
            lstBoxMain.ItemsSource = _schools;
            // The filter is set on the default view of this ItemsSource, which is the same view
            // that Refresh is later called on.
            CollectionViewSource.GetDefaultView(lstBoxMain.ItemsSource).Filter = SchoolFilter;
        }

        #endregion

        #region Buttons and activations

        private void SetPlaceholder()
        {
            filter.Text = "Filter Schools...";
            // Grey text marks the placeholder; RemovePlaceholder switches the text back to white.
            filter.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFAAAAAA")!;
        }
        private void RemovePlaceholder()
        {
            filter.Text = "";
            filter.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFFFF")!;
        }
        private void Filter_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(filter.Text))
                SetPlaceholder();
        }

        private void Filter_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the exact placeholder is cleared, so text the user typed survives a refocus.
            if (filter.Text == "Filter Schools...")
                RemovePlaceholder();
        }

        private bool SchoolFilter(object item)
        {
            // Empty text or the placeholder matches every item. Otherwise, typing "north" keeps a
            // school whose Name or DisplayName contains "North" in any case.
            if (string.IsNullOrEmpty(filter.Text) || filter.Text == "Filter Schools...")
                return true;
            var p = (TDS_UserSchool)item;
            return p.DisplayName.Contains(filter.Text, StringComparison.OrdinalIgnoreCase) || p.Name.Contains(filter.Text, StringComparison.OrdinalIgnoreCase);
        }

        private void Filter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null checks skip refiltering until the list control and its items are in place.
            if (lstBoxMain != null && lstBoxMain.ItemsSource != null)
            {
                // Setting the placeholder also raises TextChanged, and that case is skipped here.
                // _isLoading keeps any selection change caused by Refresh from switching schools.
                if (filter.Text != "Filter Schools...")
                {
                    _isLoading = true;
                    CollectionViewSource.GetDefaultView(lstBoxMain.ItemsSource).Refresh();
                    _isLoading = false;
                }
            }
        }

        private async void LstBoxMain_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each item's StackPanel carries its school Id in Tag. Clicking the item that is
            // already selected raises no SelectionChanged, so this handler runs the selection
            // again in that case.
            var itemSchoolId = (int)((StackPanel)sender).Tag;
            var itemSourceSchool = _schools!.FirstOrDefault(a => a.Id == itemSchoolId);
            if (itemSourceSchool == lstBoxMain.SelectedItem)
                await SelectSchoolSafe(itemSourceSchool);
        }

        private async void LstBoxMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change, whether made by the user or by the code, arrives here.
            // SelectSchool's _isLoading check drops the ones made by the code.
            await SelectSchoolSafe((TDS_UserSchool)lstBoxMain.SelectedItem);
        }

        private async Task SelectSchoolSafe(TDS_UserSchool selectedSchool)
        {
            try
            {
                await SelectSchool(selectedSchool);
            }
            catch (Exception ex)
            {
                Log.Write($"School selection error: {ex.Message}\n{ex.StackTrace}", LogLevel.Error);
                // SelectSchool may have turned the loading indicator on before it failed, so the
                // indicator is turned off before the error is shown.
                Loading.Invoke(this, false);
                await ErrorShow!.Invoke(this, "School Selection Error", ex.Message);
            }
        }

        private async Task SelectSchool(TDS_UserSchool selectedSchool)
        {
            if (_isLoading) return;
            
            Loading.Invoke(this, true);

            var schoolCurrent = await TDS_Client.Authentication.GetCurrentUserSchool();
            // The server is only called when the session is on a different school.
            if (schoolCurrent.ID != selectedSchool!.Id)
                await TDS_Client.Authentication.SetAuthenticatedSchool(selectedSchool.Id);

            Registry.CurrentSchool = selectedSchool!.Id;
            // Group, campus and term belong to the previous school, so they are zeroed and saved
            // together with the new school Id.
            Registry.PublishGroup = 0;
            Registry.PublishCampus = 0;
            Registry.PublishTerm = 0;
            Registry.SaveCurrentSchoolSettings();

            // Registration runs when ShouldRegister is set or when no serial number is stored yet.
            if (ShouldRegister || string.IsNullOrEmpty(Registry.SerialNumber))
            {
                var subscriptions = await TDS_Client.ProductSubscriptions.List();
                // The subscriptions are turned into an array once, so both FirstOrDefault searches
                // run over the same data.
                var tdsProductSubscriptions = subscriptions as TDS_ProductSubscription[] ?? subscriptions.ToArray();
                var desktopApp = tdsProductSubscriptions.FirstOrDefault(w => w.ClientSystemName.Equals("Desktop Client V10"));
                if (desktopApp != null)
                {
                    // Takes the desktop subscription's licence code, or the other named
                    // subscription's code when that one is empty. The result is null if neither
                    // has a code.
                    var serialNumber = string.IsNullOrEmpty(desktopApp.LicenceCode) ? tdsProductSubscriptions.FirstOrDefault(w => w.ClientSystemName.Equals("Administration Console"))?.LicenceCode : desktopApp.LicenceCode;
                    var convertedDate = desktopApp.ExpiryDate.UtcDateTime;
                    if (Registry.TDSAuthenticationURL.ToLower().IndexOf("test") > 0)
                        Registry.SerialNumber = "Test";

                    Registry.School = selectedSchool.Name;
                    Registry.SerialNumber = serialNumber!;
                    // The expiry is stored as UTC date text in day/month/year order.
                    Registry.SoftwareMaintenance = convertedDate.ToString("dd/MM/yyyy");
                    Log.Write($"School selected: {selectedSchool.Name}", LogLevel.Information);
                    Loading.Invoke(this, false);

                    SchoolSelected?.Invoke();
                    // The licence dialog gets the values just set. Its confirm action writes them
                    // to the registry and, in DesktopActivation state, shuts down the application.
                    SchoolLicenceShow?.Invoke(this, Registry.School, Registry.SoftwareMaintenance, Registry.SerialNumber, () =>
                    {
                        Registry.SaveRegisteredSchoolSettings();
                        if (AppSettings.State == AppSettings.AppState.DesktopActivation)
                            Application.Current.Shutdown();
                    });
                    ShouldRegister = false;
                }
                else
                {
                    Log.Write("No Desktop Subscription available", LogLevel.Error);
                    await ErrorShow!.Invoke(this, "Subscription Missing", "No Desktop Subscription available. Please contact DalriRia Support Team");
                    Loading.Invoke(this, false);
                    SchoolSelected?.Invoke();
                    // With no subscription, the current school is reset to 0 and saved before the
                    // application shuts down.
                    Registry.CurrentSchool = 0;
                    Registry.SaveCurrentSchoolSettings();
                    Application.Current.Shutdown();
                }
            }
            else
            {
                Loading.Invoke(this, false);
                SchoolSelected?.Invoke();
            }
        }

        #endregion

        #region Disable Window Closing

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding the window keeps this instance for reuse.
            e.Cancel = true;
            Hide();
        }

        #endregion
    }
}
