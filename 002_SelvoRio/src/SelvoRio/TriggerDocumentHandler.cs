/*
 * Checks whether an opened mail carries add-in trigger data and, if it does, hands it off. Handle
 * reads the base URL, token and empty flag into fields, first from the message headers and then
 * from hidden custom properties. It then parses the token. On success it schedules a later step
 * that discards the inspector and calls OnTrigger, which starts a process for a new mail using the
 * web context matched to the base URL.
 */
using System;
using System.Text.RegularExpressions;
using AbstractNorlaniaAddIn;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace SelvoRio
{
  public class TriggerDocumentHandler
  {
    /// <summary>
    /// Filled by whichever Read method succeeds. Handle reads them afterwards.
    /// </summary>
    protected string baseUrl;
    protected string rawToken;
    protected bool empty;

    /// <summary>
    /// Returns true only when trigger data was found and the token parsed. The trigger itself runs
    /// later. SafeAction.Call is given false as its fallback result.
    /// </summary>
    public bool Handle (_Inspector inspector)
    {
      return SafeAction.Call (() =>
      {
        var com = new ComRegistry ();
        try
        {
          object item = com.Register (inspector.CurrentItem);
          Log.Debug ("Inspecting mail with caption " + inspector.Caption);
          // Custom properties are consulted only when the header read returns false.
          if (!ReadMetadataFromMessageHeaders (com, item) &&
              !ReadMetadataFromCustomProperties (com, item))
          {
            return false;
          }
        }
        finally
        {
          // The item is released here, before the token is parsed, because only the copied strings
          // are needed after this point.
          com.ReleaseAll ();
        }

        var token = new AddInAuthToken ();
        if (!token.Parse (rawToken))
        {
          return false;
        }

        // Deferred, so the inspector is closed without saving and the trigger runs after Handle
        // has returned.
        ThreadUtil.InvokeLater(p => 
        {
          Log.Debug("Removing temp NORLANIA encrypted mail");
          inspector.Close(OlInspectorClose.olDiscard);
          OnTrigger(baseUrl, token);
        });

        // The message describes the state without the token value, only whether one is present.
        return true;
      }, false, () => $"Was checking triggers: {baseUrl} {(string.IsNullOrEmpty (rawToken) ? "no token" : "token present")} {empty}");
    }

    /// <summary>
    /// Resets all three fields first, so a failed read leaves no values from an earlier mail.
    /// </summary>
    protected virtual bool ReadMetadataFromMessageHeaders (ComRegistry com, object item)
    {
      baseUrl = null;
      rawToken = null;
      empty = false;

      if (Log.IsDebug)
      {
        // The token's value, folded lines too, is left out of the log.
        Log.Debug("Headers: " + Regex.Replace(OutlookUtil.GetMailHeaderString(com, item), "^(X-Add-In-NORLANIA-Token:)([^\\r\\n]|\\r\\n[ \\t])*", "$1 ***", RegexOptions.Multiline));
      }

      var headers = OutlookUtil.GetMailHeaders (com, item);

      headers.TryGetValue ("X-Add-In-NORLANIA-Base-Url", out baseUrl);
      Log.Debug ("BaseUrl: " + baseUrl);
      // A missing or empty base URL ends the read without looking for the token.
      if (string.IsNullOrEmpty (baseUrl)) return false;

      headers.TryGetValue ("X-Add-In-NORLANIA-Token", out rawToken);
      Log.Debug ("Token: " + (string.IsNullOrEmpty (rawToken) ? "missing" : "present"));
      if (string.IsNullOrEmpty (rawToken)) return false;

      string emptyStr = "";
      // TryGetValue overwrites the initial value, so empty is true only for exactly "1". A value
      // of "0", "true" or a missing header gives false.
      headers.TryGetValue ("X-Add-In-NORLANIA-Empty", out emptyStr);
      empty = "1" == emptyStr;
      Log.Debug("Empty: " + empty);

      return true;
    }

    /// <summary>
    /// Follows the same order and rules as the header read, but uses hidden properties with
    /// unprefixed names.
    /// </summary>
    protected virtual bool ReadMetadataFromCustomProperties(ComRegistry com, object item)
    {
      baseUrl = null;
      rawToken = null;
      empty = false;

      baseUrl = OutlookUtil.GetHiddenProperty(item, "NORLANIA-Base-Url");
      Log.Debug("BaseUrl: " + baseUrl);
      if (string.IsNullOrEmpty(baseUrl)) return false;

      rawToken = OutlookUtil.GetHiddenProperty(item, "NORLANIA-Token");
      Log.Debug("Token: " + (string.IsNullOrEmpty(rawToken) ? "missing" : "present"));
      if (string.IsNullOrEmpty(rawToken)) return false;

      empty = "1" == OutlookUtil.GetHiddenProperty(item, "NORLANIA-Empty");
      Log.Debug("Empty: " + empty);

      return true;
    }

    /// <summary>
    /// Virtual so subclasses can replace the action. This version passes the token's RawToken and
    /// the web context found for baseUrl.
    /// </summary>
    protected virtual void OnTrigger (string baseUrl, AddInAuthToken token)
    {
      var com = new ComRegistry();
      try
      {
        OutlookUtil.StartProcessForNewMail(com, WebContext.Find(baseUrl), token.RawToken);
      }
      finally
      {
        com.ReleaseAll();
      }
    }
  }
}
