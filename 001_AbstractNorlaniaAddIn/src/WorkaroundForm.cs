/*
 * Owns the actual browser for a SideBarControl and builds it lazily on the form's first paint. It
 * creates either a WebView2 control, set up in asynchronous steps, or an IE11 WebBrowser that
 * navigates at once. On the WebView2 path, environment creation, core initialisation and
 * navigation run in that order, and each continuation is marshalled back to the UI thread through
 * SafeAction.InvokeUI. A completed navigation or document load sets AttachedToWebBrowser, which
 * the sidebar checks before sending. Messages from the page arrive either through
 * WebMessageReceived, filtered to the target's scheme and server, or through the COM-visible
 * IE11_ScriptInterface; both paths end in SideBarControl.js2mscom.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace AbstractNorlaniaAddIn {
  public class WorkaroundForm : Form {
    #region properties
    private readonly SideBarControl _SideBarControl;
    private readonly Uri _TargetUri;
    /// <summary>
    /// Assigned as the WebBrowser's ObjectForScripting on the IE11 path, so page script reaches it
    /// as window.external and calls js2mscom on it.
    /// </summary>
    private readonly IE11_ScriptInterface _IE11_ScriptInterface;

    private WebBrowser _IE11Control;

    /// <summary>IE11Control</summary>
    public WebBrowser IE11Control {
      get { return _IE11Control; }
      private set { _IE11Control = value; }
    }

    private WebView2 _WebView2Control;

    /// <summary>WebView2Control</summary>
    public WebView2 WebView2Control {
      get { return _WebView2Control; }
      private set { _WebView2Control = value; }
    }

    /// <summary>
    /// Set once by the first completed load and never reset, so it stays true through later
    /// navigations.
    /// </summary>
    private bool _AttachedToWebBrowser;

    /// <summary>AttachedToWebBrowser</summary>
    public bool AttachedToWebBrowser {
      get { return _AttachedToWebBrowser; }
      private set { _AttachedToWebBrowser = value; }
    }
    #endregion

    public WorkaroundForm(SideBarControl sideBarControl, Uri targetUri, Color contextDecorationColor) {
      _SideBarControl = sideBarControl;
      _TargetUri = targetUri;
      _IE11_ScriptInterface = new IE11_ScriptInterface(sideBarControl);
      // The form shows the context colour until the browser control covers it.
      BackColor = contextDecorationColor;
      Paint += SideBarForm_Paint;
    }

    private void SetAttachedToWebBrowserTrue() {
      if (Log.IsTrace) {
        Log.Trace("WorkaroundForm ContainsFocus=" + ContainsFocus);
      }
      // Makes repeated completions, such as one DocumentCompleted per frame or every later
      // navigation, a no-op.
      if (this.AttachedToWebBrowser) { return; }
      this.AttachedToWebBrowser = true;
    }

    //
    private void SideBarForm_Paint(object c, EventArgs e) {
      SafeAction.Run(() => {
        // Only the first paint builds the browser control; later paints only repaint.
        if (null != IE11Control || null != WebView2Control) { return; }
        if (Preferences.Instance.WebView2Enabled) {
          new_WebView2_control();
        } else {
          new_IE11_control();
        }
      });
    }

    #region new control creators
    private void new_WebView2_control() {
      if (DesignMode) { return; }

      this.SuspendLayout();
      FormBorderStyle = FormBorderStyle.None;
      Dock = DockStyle.Fill;
      Location = new Point(0, 0);
      CoreWebView2EnvironmentOptions options = new CoreWebView2EnvironmentOptions();
      // Allows the page to sign in with the Windows primary account instead of prompting.
      options.AllowSingleSignOnUsingOSPrimaryAccount = true;
      WebView2 webView2 = new WebView2();
      webView2.Name = "WebView2";
      webView2.Dock = DockStyle.Fill;
      webView2.Location = new Point(0, 0);
      webView2.NavigationCompleted += WebView2_NavigationCompleted;
      webView2.WebMessageReceived += WebView2_WebMessageReceived;
      // The property is assigned before the asynchronous setup finishes, so the paint guard
      // already sees a control and a second paint cannot start another setup.
      WebView2Control = webView2;
      Controls.Add(webView2);
      this.ResumeLayout();

      // Every form uses the same user-data folder, "WebView2.UserData" under the add-in folder.
      String userFolder = FileUtil.NorlaniaAddInFolder + Path.DirectorySeparatorChar + "WebView2.UserData";
      // The continuation runs off the UI thread, so control work is posted back to it; task.Result
      // rethrows if creating the environment failed.
      CoreWebView2Environment.CreateAsync(null, userFolder, options).ContinueWith(task => {  // Note: Invoke UI for Control-Operations
        SafeAction.InvokeUI(WebView2Control, () => { embed_WebView2_control(task.Result); });
      });
    }

    private void new_IE11_control() {
      if (DesignMode) { return; }
      this.SuspendLayout();
      FormBorderStyle = FormBorderStyle.None;
      Dock = DockStyle.Fill;
      Location = new Point(0, 0);
      WebBrowser browser = new WebBrowser();
      browser.Name = "webBrowser1";
      browser.Dock = DockStyle.Fill;
      browser.IsWebBrowserContextMenuEnabled = false;
      browser.ScrollBarsEnabled = false;
      browser.DocumentCompleted += WebBrowser_DocumentCompleted;
      browser.ObjectForScripting = _IE11_ScriptInterface;
      if (Preferences.Instance.BrowserScriptErrorsSuppressed) {
        browser.ScriptErrorsSuppressed = true;
      }
      browser.Location = new Point(0, 0);
      IE11Control = browser;
      Controls.Add(browser);
      this.ResumeLayout();
      // Navigation starts immediately, unlike the WebView2 path, which must first wait for its
      // core to be ready.
      browser.Navigate(_TargetUri);
    }
    #endregion

    #region call form other thread
    private void embed_WebView2_control(CoreWebView2Environment env) {
      Log.Info("EnsureCoreWebView2Async ...");
      // CoreWebView2 is usable only after this initialisation completes, so navigation is chained
      // onto its continuation.
      WebView2Control.EnsureCoreWebView2Async(env).ContinueWith(task => {  // Note: Invoke UI for Control-Operations
        SafeAction.InvokeUI(WebView2Control, () => { go_WebView2(); });
      });
    }
    #endregion

    #region go_WebView2
    private void go_WebView2() {
      Log.Info("Developer Tools at  Control + Shift + I");
      WebView2Control.CoreWebView2.Navigate(_TargetUri.AbsoluteUri);
    }
    #endregion

    #region handlers: control event handlers
    private void WebView2_NavigationCompleted(object c, CoreWebView2NavigationCompletedEventArgs e) {
      if (DesignMode) { return; }
      SafeAction.Run(() => { SetAttachedToWebBrowserTrue(); }, () => { return "attach to web browser failed"; });
    }

    private void WebView2_WebMessageReceived(object c, CoreWebView2WebMessageReceivedEventArgs e) {
      // Messages from a page whose scheme, host or port differs from the target's are dropped; for
      // example, the same host served over http when the target uses https is rejected.
      if (!IsTargetOrigin(e.Source)) {
        Log.Warn("WebView2 message ignored, source is not the portal origin: " + e.Source);
        return;
      }
      string json = e.TryGetWebMessageAsString();
      // Note: dispatch the browser command to the SideBarControl
      String result = _SideBarControl.js2mscom(json); // form JS do C# 
      // Every accepted message gets a reply: the result of js2mscom is posted straight back to the
      // page.
      WebView2Control.CoreWebView2.PostWebMessageAsString(result); // form C# to JS
    }

    private bool IsTargetOrigin(String source) {
      Uri sourceUri;
      // A null target, or a source that does not parse as an absolute URI, counts as no match.
      if (_TargetUri == null || !Uri.TryCreate(source, UriKind.Absolute, out sourceUri)) { return false; }
      // SchemeAndServer compares scheme, host and port without regard to case and ignores path and
      // query, so any page on the portal's server is accepted.
      return Uri.Compare(sourceUri, _TargetUri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
    }

    private void WebBrowser_DocumentCompleted(object c, WebBrowserDocumentCompletedEventArgs e) {
      if (DesignMode) { return; }
      // This can fire once per frame; the guard in SetAttachedToWebBrowserTrue makes the later
      // calls harmless.
      SafeAction.Run(() => { SetAttachedToWebBrowserTrue(); }, () => { return "attach to web browser failed"; });
    }
    #endregion

  }

  /// <summary>
  /// COM visibility is what lets the WebBrowser expose this object to page script.
  /// </summary>
  [ComVisible(true)]
  public class IE11_ScriptInterface {
    private readonly SideBarControl sideBar;
    public IE11_ScriptInterface(SideBarControl host) { sideBar = host; }
    /// <summary>
    /// Forwards to the sidebar, so IE11 calls follow the same null and error rules as WebView2
    /// messages; the return value goes straight back to the calling script.
    /// </summary>
    public string js2mscom(string json) { return sideBar.js2mscom(json); }
  }
}
