/*
 * Hosts a sign-in page in a WebView2 control and turns the SAML response it receives into a
 * ResponseDigest for subscribers. InitialWebViewComponentsAsync creates the browser environment
 * with a profile folder under the temp path and hooks initialization. The navigation and response
 * handlers are attached only after initialization completes. SetAuthenticationUrl then builds a
 * SAML request with a fresh requestId and navigates to it. A status-200 body starting with a
 * samlp:Response element hides the control and raises AuthenticationComplete with the digest
 * parsed using that same requestId.
 */
using ActivateSoftware.Code;
using ActivateSoftware.Logger;
using ActivateSoftware.SAML;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ActivateSoftware.Tools
{
	public class WebViewComponents
	{
		public delegate void AuthenticationCompleteDelegate(ResponseDigest response);
		public event AuthenticationCompleteDelegate AuthenticationComplete;

		public delegate Task MessageShowDelegate(Window opener, string title, string message);
		public event MessageShowDelegate InfoShow;
		public event MessageShowDelegate ErrorShow;

		private WebView2 webView;
        public WebView2 WebView { get => webView; set => webView = value; }

        private Uri uri;
        public Uri Uri { get => uri; set => uri = value; }

        /// <summary>
        /// Set on each SetAuthenticationUrl call and passed to GetAuthResponse, so a response is
        /// parsed with the id of the latest request.
        /// </summary>
        private string requestId;

        /// <summary>
        /// Reads the shared login setting, so it includes any trailing slash that
        /// SetAuthenticationUrl adds.
        /// </summary>
        public string Environment { get => AppSettings.LoginUrl;  }

		public WebViewComponents(WebView2 webView)
		{
			this.webView = webView;
		}

		/// <summary>
		/// Writes only to .NET trace listeners; nothing is shown to the user.
		/// </summary>
		private static void UpdateResponseText (string value)
		{
            System.Diagnostics.Trace.TraceInformation(value);
		}

        public async Task InitialWebViewComponentsAsync()
        {
            // ResetCache builds this same folder path, so the two must stay in step.
            string cacheFolder = System.IO.Path.GetTempPath() + @"CALLANIXDesktopAuthentication";
			if (!Directory.Exists(cacheFolder))
			{
				Directory.CreateDirectory(cacheFolder);
			}
            if (!Directory.Exists(cacheFolder + @"\EBWebView"))
            {
                Directory.CreateDirectory(cacheFolder + @"\EBWebView");
            }
			// Subscribed before EnsureCoreWebView2Async, so the handler is already in place when
			// initialization finishes.
			webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;

			// If creating the environment or the web view, or reading the browser version throws, the
			// runtime is treated as missing: a bundled installer is started silently when it exists,
			// otherwise the download page opens in the default browser.
			try
			{
				var environment = await CoreWebView2Environment.CreateAsync(null, cacheFolder, null);

				await webView.EnsureCoreWebView2Async(environment);

				string version = webView.CoreWebView2.Environment.BrowserVersionString;
				UpdateResponseText("webView Version is: " + version);
				UpdateResponseText("InitialWebViewComponentsAsync");
			}
			catch (Exception ex)
			{
				Log.Write(ex.Message, Microsoft.Extensions.Logging.LogLevel.Error);
                UpdateResponseText(ex.Message);
				// Run the bundled WebView2 installer if present, otherwise open the download page
				var installPath = Directory.GetParent(Assembly.GetExecutingAssembly().Location);
				// If GetParent returns null, the concatenation leaves a root-relative path
				// containing only the file name.
				var microsoftEdgeWebview2SetupInstallerPath = installPath?.ToString() + @"\MicrosoftEdgeWebview2Setup.exe";
				if (!File.Exists(microsoftEdgeWebview2SetupInstallerPath))
				{
					ProcessStartInfo ps = new ProcessStartInfo("https://developer.microsoft.com/en-us/microsoft-edge/webview2/#download-section")
					{
						UseShellExecute = true,
						Verb = "open"
					};
					Process.Start(ps);
				}
				else
				{
					// Starts the installer with no window and redirected streams and does not wait
					// for it. Nothing here retries initialization afterwards.
					Process.Start(new ProcessStartInfo(microsoftEdgeWebview2SetupInstallerPath, "/silent /install")
					{
						CreateNoWindow = true,
						UseShellExecute = false,
						RedirectStandardError = true,
						RedirectStandardOutput = true,
						RedirectStandardInput = true
					});
				}
			}

			
		}

		/// <summary>
		/// Recursively deletes the browser profile subfolder but keeps the root folder. The next
		/// InitialWebViewComponentsAsync creates the subfolder again.
		/// </summary>
		public void ResetCache()
		{
			string cacheFolder = System.IO.Path.GetTempPath() + @"CALLANIXDesktopAuthentication";
            if (!Directory.Exists(cacheFolder))
            {
                Directory.CreateDirectory(cacheFolder);
            }
            if (Directory.Exists(cacheFolder + @"\EBWebView"))
            {
                Directory.Delete(cacheFolder + @"\EBWebView", true);
            }
        }
		
		public void SetUrl(Uri uri)
        {
            webView.Source = uri;
        }

        /// <summary>
        /// async void: callers cannot await it, and the requestId is replaced before any check
        /// runs.
        /// </summary>
        public async void SetAuthenticationUrl()
        {
            requestId = Guid.NewGuid().ToString();            
			// Adds a trailing slash to the shared LoginUrl before the empty check. For example,
			// "abc" becomes "abc/", and the request URL becomes "abc/" followed by SystemToken.
			if (!string.IsNullOrEmpty(AppSettings.LoginUrl) && AppSettings.LoginUrl.Substring(AppSettings.LoginUrl.Length - 1, 1) != "/")
			{
				AppSettings.LoginUrl += "/";
            }
			if (string.IsNullOrEmpty(AppSettings.LoginUrl))
			{
				// InfoShow needs a subscriber. After the message is awaited, the application shuts
				// down.
				await InfoShow(null, "Missing Configuration", "Authentication URL is not defined. Please define the Authentication URL in Configure Settings.");
				Application.Current.Shutdown();
				return;
            }
			string requestUrl = AppSettings.LoginUrl + AppSettings.SystemToken; 

            string request = SAMLHelper.GetAuthRequest("DesktopClient", requestId, "", requestUrl);
            // The SAML request is URL-encoded into the query string, next to a fixed RelayState,
            // an empty Domain and Raw=1.
            uri = new Uri(requestUrl + "?RelayState=token&Domain=&SAMLRequest=" + WebUtility.UrlEncode(request)+ "&Raw=1");
            SetUrl(uri);

        }

		/// <summary>
		/// Runs after initialization, so CoreWebView2 is non-null when its events are subscribed.
		/// </summary>
		private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
		{
			UpdateResponseText("WebView_CoreWebView2InitializationCompleted");
			webView.NavigationStarting += new EventHandler<CoreWebView2NavigationStartingEventArgs>(WebView_NavigationStarting);
			webView.SourceChanged += new EventHandler<CoreWebView2SourceChangedEventArgs>(WebView_SourceChanged);
			webView.SourceUpdated += new EventHandler<System.Windows.Data.DataTransferEventArgs> (WebView_SourceUpdated);
			webView.ContentLoading += new EventHandler<CoreWebView2ContentLoadingEventArgs> (WebView_ContentLoading);
			webView.NavigationCompleted += new EventHandler<CoreWebView2NavigationCompletedEventArgs> (WebView_NavigationCompleted );

			webView.CoreWebView2.WebResourceResponseReceived += new EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs>(CoreWebView2_WebResourceResponseReceived);
			webView.CoreWebView2.NavigationCompleted += new EventHandler<CoreWebView2NavigationCompletedEventArgs>(CoreWebView2_NavigationCompleted);
			webView.CoreWebView2.HistoryChanged += new EventHandler<object>(CoreWebView2_HistoryChanged);

		}

		private void CoreWebView2_HistoryChanged(object sender, object e)
		{
			UpdateResponseText("CoreWebView2_HistoryChanged");
		}

		private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
		{
			UpdateResponseText("CoreWebView2_NavigationCompleted");
		}

		/// <summary>
		/// Status 500 awaits ErrorShow and then still goes on to read the body. Any other status
		/// that is not 200 is ignored.
		/// </summary>
		private async void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
		{
			UpdateResponseText("CoreWebView2_WebResourceResponseReceived");
			if (e.Response.StatusCode == 500)
				await ErrorShow(null, "", "Internal service error and dno response");
			else if (e.Response.StatusCode != 200)
				return;

			Stream contentStream = null;
            try
            {
                // A failure to fetch the body is logged and then handled the same way as a missing
                // body.
                contentStream = await e.Response.GetContentAsync();
            }
            catch (Exception exception)
            {
				Log.Write(exception.Message, Microsoft.Extensions.Logging.LogLevel.Error);
            }

			if (contentStream == null)
				return;

			string content;
			using (StreamReader reader = new StreamReader(contentStream))
			{
				content = await reader.ReadToEndAsync();
			}

			// Only a body that begins exactly with this element counts. Leading whitespace or an
			// XML declaration would not match.
			if (content.StartsWith("<samlp:Response"))
			{
				// The control is hidden and given zero height before subscribers receive the
				// digest.
				this.webView.Visibility = System.Windows.Visibility.Hidden;
				this.webView.Height = 0;
				AuthenticationComplete?.Invoke(SAMLHelper.GetAuthResponse(content, AppSettings.CertFingerprint, "DesktopClient", requestId));
			}
		}

		/// <summary>
		/// Reads CoreWebView2, which exists here because this handler is attached only after
		/// initialization.
		/// </summary>
		private void WebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
		{
			UpdateResponseText("webView Version is: " + webView.CoreWebView2.Environment.BrowserVersionString);
			UpdateResponseText("WebView_NavigationStarting");
		}

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            UpdateResponseText("WebView_NavigationCompleted");
        }

        private void WebView_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            UpdateResponseText("WebView_ContentLoading");
        }

        private void WebView_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            UpdateResponseText("WebView_SourceUpdated");
        }

        private void WebView_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            UpdateResponseText("WebView_SourceChanged");
        }
    }
}
