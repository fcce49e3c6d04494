/*
 * Hosts a web page inside a user control. On first paint it creates a borderless WorkaroundForm,
 * re-parents that form's window into the control with the Win32 SetParent call, and keeps the
 * form's size matched on every resize. JSON strings travel both ways. js2mscom hands text from the
 * page to the InboundJsonEvent subscriber and returns that subscriber's reply. mscom2js pushes
 * text to the page through WebView2 or the IE11 WebBrowser, whichever
 * Preferences.Instance.WebView2Enabled selects. Sending is refused until the form reports that its
 * browser has finished loading, and Dispose stops and closes the form.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// ADDIN SideBarControl Class
/// </summary>
namespace AbstractNorlaniaAddIn {
  public class SideBarControl : UserControl, ISideBar {

    #region properties
    public event OnInboundJsonEvent InboundJsonEvent;

    /// <summary>ContextDecorationColor</summary>
    private Color _ContextDecorationColor;
    public Color ContextDecorationColor {
      get { return _ContextDecorationColor; }
      set { _ContextDecorationColor = value; }
    }

    /// <summary>TargetUri</summary>
    private Uri _TargetUri;
    public Uri TargetUri {
      get { return _TargetUri; }
      private set { _TargetUri = value; }
    }

    /// <summary>Controller</summary>
    private IAddIn _Controller;
    public IAddIn Controller {
      get { return _Controller; }
      set { _Controller = value; }
    }

    /// <summary>UserControl</summary>
    public UserControl UserControl {
      get { return this; }
    }

    /// <summary>AttachedWorkaroundForm</summary>
    private WorkaroundForm _AttachedWorkaroundForm;

    /// <summary>AttachedToWebBrowser</summary>
    public bool AttachedToWebBrowser {
      // True only when a form exists and its browser has completed a navigation or document load;
      // false before the first paint and again after DisposeBrowser.
      get { return (null != _AttachedWorkaroundForm) && _AttachedWorkaroundForm.AttachedToWebBrowser; }
    }
    #endregion

    #region constructor
    /// <summary>
    /// The uri is only stored here; no browser exists until the first Paint event builds the form.
    /// </summary>
    public SideBarControl(Uri uri) {
      this.TargetUri = uri;
      this.SuspendLayout();
      this.Name = "NorlaniaSidebar";
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Size = new System.Drawing.Size(368, 552);
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.SideBarControl_Paint);
      this.Resize += new System.EventHandler(this.SideBarControl_Resize);
      this.ResumeLayout(false);
    }
    #endregion

    #region(un)initialize
    /// <summary>DisposeBrowser</summary>
    /// <see cref="UserControl.Dispose():Dispose"/>
    protected override void Dispose(bool disposing) {
      Log.Debug("SideBarControl Dispose() disposing=" + disposing);
      SafeAction.Run(() => {
        DisposeBrowser();
      });
      base.Dispose(disposing);
    }

    /// <summary>DisposeBrowser</summary>
    private void DisposeBrowser() {
      if (null != _AttachedWorkaroundForm) {
        // WorkaroundForm builds only the control matching this preference, so the other browser
        // property is null here.
        if (Preferences.Instance.WebView2Enabled) {
          _AttachedWorkaroundForm.WebView2Control.Stop();
        } else {
          _AttachedWorkaroundForm.IE11Control.Stop();
        }
        _AttachedWorkaroundForm.Close();
        // Clearing the field turns AttachedToWebBrowser false, so later mscom2js calls log a
        // warning and return.
        _AttachedWorkaroundForm = null;
      }
    }
    #endregion

    #region overrides
    private void SideBarControl_Paint(object c, PaintEventArgs e) {
      SafeAction.Run(() => {
        if (DesignMode) { return; }
        // The null check limits form creation to the first paint; later paints find the field set
        // and do nothing.
        if (null == _AttachedWorkaroundForm) {
          this.SuspendLayout();
          WorkaroundForm sideBarForm = new WorkaroundForm(this, this.TargetUri, this.ContextDecorationColor);
          // Makes the form's window a child of this control's window, so the page is drawn inside
          // the sidebar and not as a separate top-level window.
          SetParent(sideBarForm.Handle, this.Handle);
          sideBarForm.Width = this.Width;
          sideBarForm.Height = this.Height;
          sideBarForm.Show();
          sideBarForm.FormBorderStyle = FormBorderStyle.None;
          sideBarForm.Dock = DockStyle.Fill;
          sideBarForm.Location = new Point(0, 0);
          sideBarForm.Width = this.Width;
          sideBarForm.Height = this.Height;
          _AttachedWorkaroundForm = sideBarForm;
          this.ResumeLayout();
        }
      });
    }

    private void SideBarControl_Resize(object c, EventArgs e) {
      SafeAction.Run(() => {
        if (null != _AttachedWorkaroundForm) {
          // Keeps the embedded form exactly the control's size whenever the sidebar is resized.
          _AttachedWorkaroundForm.Width = this.Width;
          _AttachedWorkaroundForm.Height = this.Height;
        }
      });
    }
    #endregion

    //------------------------------------------------------
    #region js2mscom: function that is called by ScriptInterface
    //------------------------------------------------------
    //
    public virtual String js2mscom(String json) {
      // Returns null for null or empty JSON or when nobody subscribed to InboundJsonEvent;
      // otherwise returns whatever the subscriber returns.
      Func<string> action = delegate () {
        if (Log.IsDebug) {
          Log.Debug("js2mscom: json: " + json);
        }
        if (String.IsNullOrEmpty(json)) { return null; }
        if (this.InboundJsonEvent == null) { return null; }
        return this.InboundJsonEvent(json);
      };
      // In the designer the handler is never invoked and the caller gets null.
      if (this.DesignMode) { return null; };
      return SafeAction.Call(action, null, () => { return "ERROR"; });
    }
    #endregion

    //------------------------------------------------------
    #region mscom2js: function that injects json calls into the browser control
    //------------------------------------------------------

    //
    public virtual void mscom2js(String json) {
      if (Log.IsDebug) {
        Log.Debug("mscom2js: json: " + json);
      }
      // Before the first load completes there is no page to receive the message, so it is logged
      // and dropped without throwing.
      if (!this.AttachedToWebBrowser) {
        Log.Warn("mscom2js - browser control is not attached, JSON failed: " + json);
        return;
      }

      object oResult;
      if (Preferences.Instance.WebView2Enabled) {
        // PostWebMessageAsString returns nothing, so success is recorded as true; on the IE11 path
        // the result is whatever the page's js2mscom function returns.
        _AttachedWorkaroundForm.WebView2Control.CoreWebView2.PostWebMessageAsString(json);
        oResult = true;
      } else {
        oResult = _AttachedWorkaroundForm.IE11Control.Document.InvokeScript("js2mscom", new object[] { json });
      }
      if (Log.IsDebug) {
        Log.Debug("mscom2js:InvokeScript: result: " + oResult);
      }

      // Anything but boolean true throws, so an IE11 page function that returns null, false or a
      // string such as "ok" makes this call fail.
      if ((oResult is Boolean) && ((Boolean)oResult) == true) { return; }
      throw new Exception("InvokeScript failed");
    }
    #endregion
    /// <summary>
    /// Explicit ISideBar member forwarding to the control's Name, which the constructor sets to
    /// "NorlaniaSidebar".
    /// </summary>
    string ISideBar.Name { get => this.Name; set => this.Name = value; }

    //
    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
  }
}
