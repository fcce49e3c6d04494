using System;
using System.Drawing;

namespace AbstractNorlaniaAddIn {
  /// <summary>
  /// A web-context is reference to web-address of served by a http-server.
  /// <para>
  /// The class <see cref=" WebContext"/> contains static constants defining how to create a fully
  /// qualified web-address. The address has a prefix consisting of a host and a portal, derived from <see cref="WebContext.Url"/>.
  /// For portal-api calls the prefix is completed by the suffix appType, accessToken and action derived from the constants
  /// <see cref="PROP_TYPE"/>, <see cref="PROP_ACCESS_TOKEN"/> and <see cref="PROP_ACTION"/>.
  /// </para>
  /// </summary>
  public class WebContext {
    #region properties

    /// <summary>PROP_OFFICE_ADDIN_HTML</summary>
    public const String PROP_OFFICE_ADDIN_HTML = "office-addin.html";

    /// <summary>PROP_ACCESS_TOKEN</summary>
    /// <see cref="NewPortalUrl(string,string,string)"/>
    /// <see cref="WebContext"/>
    public const String PROP_ACCESS_TOKEN = "addin_token";

    /// <summary>PROP_TYPE</summary>
    /// <see cref="NewPortalUrl(string,string,string)"/>
    /// <see cref="WebContext"/>
    public const String PROP_TYPE = "addin_type";

    /// <summary>PROP_ACTION</summary>
    /// <see cref="NewPortalUrl(string,string,string)"/>
    /// <see cref="WebContext"/>
    public const String PROP_ACTION = "addin_action";

    /// <summary>PROP_NEW_CSID</summary>
    /// <see cref="NewPortalUrl(string,string,string)"/>
    /// <see cref="WebContext"/>
    public const String PROP_NEW_CSID = "forceNewClientSession";

    /// <summary>TYPE_WORD</summary>
    public const String TYPE_WORD = "word";

    /// <summary>TYPE_OUTLOOK</summary>
    public const String TYPE_OUTLOOK = "outlook";

    /// <summary>ACTION_DOCUMENT_FOR_PERSON</summary>
    public const String ACTION_DOCUMENT_FOR_PERSON = "person";

    /// <summary>ACTION_DOCUMENT_FOR_COMPANY</summary>
    public const String ACTION_DOCUMENT_FOR_COMPANY = "company";

    /// <summary>ACTION_DOCUMENT_FOR_CUSTOMER</summary>
    public const String ACTION_DOCUMENT_FOR_CUSTOMER = "customer";

    /// <summary>ACTION_MAIL_FOR_PERSON</summary>
    public const String ACTION_MAIL_FOR_PERSON = "person";

    /// <summary>ACTION_MAIL_FOR_COMPANY</summary>
    public const String ACTION_MAIL_FOR_COMPANY = "company";

    /// <summary>ACTION_MAIL_FOR_CUSTOMER</summary>
    public const String ACTION_MAIL_FOR_CUSTOMER = "customer";

    /// <summary>ACTION_EXPLORER</summary>
    public const String ACTION_EXPLORER = "explorer";

    /// <summary>ACTION_MAIL_READ</summary>
    public const String ACTION_MAIL_READ = "mailRead";

    /// <summary>ACTION_MAIL_COMPOSE</summary>
    public const String ACTION_MAIL_COMPOSE = "mailCompose";

    /// <summary>ACTION_APPOINTMENT</summary>
    public const String ACTION_APPOINTMENT = "appointment";

    //
    private String _Key;

    /// <summary>Key</summary>
    public String Key {
      get { return _Key; }
      private set { _Key = value; }
    }

    private String _Url;

    /// <summary>Url</summary>
    public String Url {
      get { return _Url; }
      private set { _Url = value; }
    }

    private String _Description;

    /// <summary>Description</summary>
    public String Description {
      get { return _Description; }
      private set { _Description = value; }
    }

    //
    private Color _BackColor;

    /// <summary>BackColor</summary>
    public Color BackColor {
      get { return _BackColor; }
      private set { _BackColor = value; }
    }

    private String[] _RibbonKeys;

    /// <summary>RibbonKeys</summary>
    /// <see cref="WebContext"/>
    public String[] RibbonKeys {
      get { return _RibbonKeys; }
      private set { _RibbonKeys = value; }
    }
    #endregion

    #region constructors
    private WebContext() {
    }

    /// <summary>
    /// A context as the registry describes it; the colour is an HTML colour such as "#1E90FF" or
    /// "Teal", and a missing or unreadable one is left empty.
    /// </summary>
    public WebContext(String key, String url, String description, String color, String[] ribbonKeys) {
      Key = key;
      Url = url;
      Description = description;
      RibbonKeys = ribbonKeys;
      try {
        BackColor = String.IsNullOrEmpty(color) ? Color.Empty : ColorTranslator.FromHtml(color);
      } catch (Exception) {
        BackColor = Color.Empty;
      }
    }
    #endregion

    #region method Find
    //
    public static WebContext Find(String url) {
      // Unknown addresses still yield an object, with a null key and no ribbon keys, so callers
      // never receive null.
      WebContext unknown = new WebContext { Key = null, Url = url, Description = "unknown", RibbonKeys = new String[0] };
      foreach (WebContext w in RegistryUtil.GetAllWebContexts()) {
        // Exact, case-sensitive string match; a trailing slash difference counts as a different
        // context.
        if (w.Url == url) { return w; }
      }
      return unknown;
    }
    #endregion

    #region method NewPortalUrl
    /// <summary>
    /// Builds Url + "/cecc/catalogapiredirection.ashx?addin_type=...&amp;forceNewClientSession=1",
    /// with token and action added only when not null.
    /// </summary>
    public Uri NewPortalUrl(String appType, String accessToken, String action) {
      String ret = Url;
      if (!ret.EndsWith("/")) { ret += "/"; }
      ret += "cecc/catalogapiredirection.ashx?";
      // Values are appended without escaping, so a token containing & or = changes the query.
      ret += String.Format("{0}={1}", PROP_TYPE, appType);
      if (accessToken != null) {
        ret += "&" + String.Format("{0}={1}", PROP_ACCESS_TOKEN, accessToken);
      }
      if (action != null) {
        ret += "&" + String.Format("{0}={1}", PROP_ACTION, action);
      }
      // Always requests a new client session.
      ret += "&" + String.Format("{0}={1}", PROP_NEW_CSID, 1);
      // Throws UriFormatException when Url is not an absolute address.
      return new Uri(ret);
    }
    #endregion

    #region method ToString GetHashCode Equals
    public override String ToString() {
      return String.Join("=>", Description, Url);
    }
    public override int GetHashCode() {
      // Hash follows the same URL-only rule as Equals, keeping hashed collections consistent.
      if (Url != null) { return Url.GetHashCode(); }
      return 0;
    }
    /// <summary>
    /// Two WebContext objects are equal if both have the same URL - others parameters are auxiliary.
    /// </summary>
    /// <param name="o">the other WebContext object or any object</param>
    /// <returns>true if their URLs are identical</returns>
    public override Boolean Equals(object o) {
      WebContext other = o as WebContext;
      return (other != null) && this.Url == other.Url;
    }
    #endregion
  }
}
