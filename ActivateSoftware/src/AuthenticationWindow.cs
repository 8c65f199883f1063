/*
 * Hosts a web-view sign-in. The constructor wraps the window's web view in WebViewComponents,
 * passes its error and info messages on through this window's own events, and sends its completion
 * to SetSession. On load the window shows the assembly version, points the web view at the login
 * address and then clears the loading state. SetSession stores the session and user names in
 * Registry, sets a flag from the fetched permissions and raises AuthenticationComplete. Callers
 * must assign Registry, Loading, InfoShow and ErrorShow before these paths run.
 */
using System;
using System.Threading.Tasks;
using ActivateSoftware.Logger;
using System.Security.Authentication;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Controls.Primitives;
using ActivateSoftware.Code;
using ActivateSoftware.Tools;

namespace ActivateSoftware;

[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public partial class AuthenticationWindow : Window
{
    public delegate Task MessageShowDelegate(Window opener, string title, string message);
    public delegate void AuthenticationCompleteDelegate();

    private readonly WebViewComponents _webViewComponents;
    public App.SetLoadingDelegate Loading;

    public event MessageShowDelegate InfoShow;
    public event MessageShowDelegate ErrorShow;
    public event AuthenticationCompleteDelegate AuthenticationComplete;
    public Registry Registry;
    public readonly ActiveSoftware.Services.ILogBase _logBase;

    public AuthenticationWindow(ActiveSoftware.Services.ILogBase logBase)
    {
        _logBase = logBase;
        InitializeComponent();

        _webViewComponents = new WebViewComponents(webView);

        // The lambdas read ErrorShow and InfoShow when a message arrives, not at subscription, so
        // handlers attached after construction still receive messages; with no handler attached,
        // the call throws.
        _webViewComponents.ErrorShow += (handle, title, message) => ErrorShow(handle, title, message);
        _webViewComponents.InfoShow += (handle, title, message) => InfoShow(handle, title, message);
        _webViewComponents.AuthenticationComplete += SetSession;
        // This call is not awaited, so the constructor can return before initialization finishes.
        _webViewComponents.InitialWebViewComponentsAsync();

        Log.Write("AuthenticationWindow", Microsoft.Extensions.Logging.LogLevel.Information);

    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        lblVersion.Content = $"Version {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version}";

        await AuthenticateUser();

        // This runs only after AuthenticateUser returns; passing false clears this window's
        // loading state.
        Loading(this, false);
    }

    private void Window_Closed(object sender, EventArgs e)
    {
        webView.Dispose();
    }

    private async Task AuthenticateUser()
    {
        _webViewComponents.SetAuthenticationUrl();

        lblEnvironment.Content = AppSettings.LoginUrl;
    }

    /// <summary>
    /// The method is async void, so callers cannot await it; every exception is caught below
    /// instead of reaching them.
    /// </summary>
    public async void SetSession(SAML.ResponseDigest response)
    {
        ZenvaFen.Security.PermissionSet permissionSets = new ZenvaFen.Security.PermissionSet();
        try
        {
            Log.Write("Loading School request from Session", Microsoft.Extensions.Logging.LogLevel.Information);
            SAMLResponseParse sr = new SAMLResponseParse(response);

            Registry.SessionId = sr.Session;
            // The session id is saved on its own here, while the names and the flag are saved
            // together later by SaveSettings.
            Registry.SaveSessionId();

            Registry.FirstName = sr.FirstName;
            Registry.LastName = sr.LastName;

            ZenvaFen.Session.SessionAccess.Set("TDSAuthorization", sr.Session);

            permissionSets = await BrataZo.Client.Authentication.GetPermissionSet();
            // TryGetValue leaves the out value false when a key is absent, so a missing permission
            // counts as not granted.
            permissionSets.ReadAdminPermissions.TryGetValue(ZenvaFen.Security.Security.Permission.ReadSchedule, out var read1);
            permissionSets.ReadAdminPermissions.TryGetValue(ZenvaFen.Security.Security.Permission.ReadAssessment, out var read2);
            permissionSets.WriteAdminPermissions.TryGetValue(ZenvaFen.Security.Security.Permission.ReadSchedule, out var write1);
            permissionSets.WriteAdminPermissions.TryGetValue(ZenvaFen.Security.Security.Permission.ReadAssessment, out var write2);

            // If read and write are both true for both ReadSchedule and ReadAssessment, the flag
            // is "WebDo". If any one is false or absent, it is the empty string, which overwrites
            // an earlier value.
            if (read1 && read2 && write1 && write2) Registry.IsWebDo = "WebDo";
            else Registry.IsWebDo = "";
            Registry.SaveSettings();

            Log.Write("Saving of session is complete", Microsoft.Extensions.Logging.LogLevel.Information);
            AuthenticationComplete?.Invoke();
        }
        catch(Exception ex)
        {
            Log.Write($"Authentication Error: {ex.Message}\n{ex.StackTrace}", Microsoft.Extensions.Logging.LogLevel.Error);
            // The message has no owner window, and shutdown is requested only after the awaited
            // message task completes.
            await ErrorShow(null, "Authentication Error", $"An error occured: {ex.Message}");
            Application.Current.Shutdown();
        }
    }

    /// <summary>
    /// Clears the fields that SetSession fills, saves them with both save calls, then clears the
    /// web view's cache.
    /// </summary>
    public void ResetCache()
    {
        Registry.SessionId = "";
        Registry.SaveSessionId();
        Registry.FirstName = "";
        Registry.LastName = "";
        Registry.IsWebDo = "";
        Registry.SaveSettings();

        _webViewComponents.ResetCache();
    }
}
