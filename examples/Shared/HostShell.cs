// The Office part that both host programs share: the ribbon as Office drives it (the custom UI
// XML, its onLoad and its callbacks called by name), a WinForms message loop, and the commands
// read from standard input, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using AbstractNorlaniaAddIn;
using Microsoft.Office.Core;

namespace OfficeHosts
{
    /// <summary>
    /// Drives the add-in's ribbon as Office does. It fetches the custom UI XML for each ribbon id
    /// and calls onLoad once. List and Act then invoke the callbacks that the XML names on the
    /// adapter, by reflection. layouts maps each ribbon id to its parsed XML.
    /// </summary>
    public class RibbonHost
    {
        private readonly IRibbonExtensibility adapter;
        private readonly Dictionary<string, XDocument> layouts = new Dictionary<string, XDocument>();

        public RibbonHost(IRibbonExtensibility adapter, params string[] ribbonIds)
        {
            this.adapter = adapter;
            RibbonUI = new RibbonUI();
            // With no adapter, RibbonUI is still set but layouts stays empty. List then prints "no
            // ribbon" and Act throws for every id.
            if (adapter == null) return;
            foreach (string id in ribbonIds)
            {
                string xml = adapter.GetCustomUI(id);
                // Ids whose XML is null or empty are skipped, so they never appear in RibbonIds.
                if (!string.IsNullOrEmpty(xml)) layouts[id] = XDocument.Parse(xml);
            }
            // onLoad is read only from the layout that Values yields first, and it is called once
            // with the shared RibbonUI. That object's InvalidateCount then records the add-in's
            // requests to redraw.
            XElement root = layouts.Values.FirstOrDefault()?.Root;
            string onLoad = (string)root?.Attribute("onLoad");
            if (onLoad != null) Call(onLoad, RibbonUI);
        }

        public RibbonUI RibbonUI { get; }
        public IEnumerable<string> RibbonIds { get { return layouts.Keys; } }

        /// <summary>
        /// Looks up a public method by its name. A missing name throws MissingMethodException. An
        /// exception inside the callback arrives wrapped by Invoke, and ReadCommands prints its
        /// InnerException message.
        /// </summary>
        private object Call(string callback, params object[] args)
        {
            MethodInfo method = adapter.GetType().GetMethod(callback);
            if (method == null) throw new MissingMethodException(adapter.GetType().Name, callback);
            return method.Invoke(adapter, args);
        }

        /// <summary>
        /// Returns null when the control lacks the attribute. So a missing getVisible counts as
        /// visible and a missing getEnabled as enabled.
        /// </summary>
        private object Get(XElement control, string attribute, object window)
        {
            string callback = (string)control.Attribute(attribute);
            return callback == null ? null : Call(callback, new RibbonControl((string)control.Attribute("id"), window));
        }

        /// <summary>Prints the visible controls of the ribbon as Office would ask for them in this window.</summary>
        public void List(string ribbonId, object window, TextWriter output)
        {
            if (!layouts.TryGetValue(ribbonId ?? "", out XDocument layout))
            {
                output.WriteLine("no ribbon for " + ribbonId);
                return;
            }
            // The walk starts only at tab elements; each tab and its descendants are printed,
            // indented by depth.
            foreach (XElement tab in layout.Descendants().Where(e => e.Name.LocalName == "tab")) List(tab, window, output, 0);
        }

        private void List(XElement control, object window, TextWriter output, int depth)
        {
            // Only an explicit false hides a control, and its children are skipped with it.
            if (Equals(Get(control, "getVisible", window), false)) return;
            string line = new string(' ', 2 * depth) + control.Name.LocalName + " " + control.Attribute("id")?.Value;
            if (Get(control, "getLabel", window) is string label) line += " \"" + label + "\"";
            if (Equals(Get(control, "getEnabled", window), false)) line += " disabled";
            // The pressed state is shown only for controls that have getPressed: [x] when the
            // callback returns true, [ ] for anything else, null included.
            if (control.Attribute("getPressed") != null) line += Equals(Get(control, "getPressed", window), true) ? " [x]" : " [ ]";
            // The image is shown only when getImage returns an ImagePictureDisp and getShowImage
            // returns true.
            if (Get(control, "getImage", window) is ImagePictureDisp picture && Get(control, "getShowImage", window) is true)
                line += " image " + picture.Image.Width + "x" + picture.Image.Height + FrameColour(picture);
            output.WriteLine(line);
            foreach (XElement child in control.Elements()) List(child, window, output, depth + 1);
        }

        private static string FrameColour(ImagePictureDisp picture)
        {
            // Looks at the top-left pixel. A fully transparent pixel gives "". Otherwise the RGB
            // part is printed without alpha, so opaque red (ARGB FF FF 00 00) prints " framed
            // #FF0000".
            var pixel = ((System.Drawing.Bitmap)picture.Image).GetPixel(0, 0);
            return pixel.A == 0 ? "" : " framed #" + (pixel.ToArgb() & 0xFFFFFF).ToString("X6");
        }

        /// <summary>A click on a button, or a checkbox set, in this window.</summary>
        public void Act(string id, object window, bool? pressed)
        {
            // Searches every layout and takes the first element with this id, so an id shared by
            // two ribbons resolves to the first one found. Buttons get the control only;
            // checkboxes get the control and the new state.
            XElement control = layouts.Values.SelectMany(l => l.Descendants()).FirstOrDefault(e => (string)e.Attribute("id") == id);
            if (control == null) throw new ArgumentException("no control " + id);
            string onAction = (string)control.Attribute("onAction");
            if (pressed == null) Call(onAction, new RibbonControl(id, window));
            else Call(onAction, new RibbonControl(id, window), pressed.Value);
        }
    }

    /// <summary>Runs the message loop and hands each line of standard input to the command handler on its thread.</summary>
    public class HostShell
    {
        /// <summary>
        /// The command handler; it returns false to end the session.
        /// </summary>
        private readonly Func<string, bool> execute;
        /// <summary>
        /// The hidden form that each command is marshalled onto, so commands run on the UI thread.
        /// </summary>
        private Control loop;

        public HostShell(Func<string, bool> execute) { this.execute = execute; }

        public void Run(Action start)
        {
            // A minimized form with no taskbar entry gives the message loop a control to
            // BeginInvoke on. Application.Run returns once the form closes.
            var form = new Form { ShowInTaskbar = false, WindowState = FormWindowState.Minimized };
            loop = form;
            form.Load += (s, e) =>
            {
                start();
                // Reading begins only after start has run. The reading thread is a background
                // thread, so it does not keep the process alive after the form closes.
                new Thread(ReadCommands) { IsBackground = true }.Start();
            };
            System.Windows.Forms.Application.Run(form);
        }

        private void ReadCommands()
        {
            string line;
            // ReadLine returns null at the end of input, which ends the session as quit does.
            while ((line = Console.In.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without echo.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                var done = new ManualResetEventSlim();
                bool goOn = true;
                // BeginInvoke rather than Invoke lets this thread keep polling while the command
                // is blocked in a modal dialog.
                loop.BeginInvoke((MethodInvoker)delegate
                {
                    try { goOn = execute(line); }
                    catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
                    finally { done.Set(); }
                });
                // A modal dialog keeps the command running; the next line then talks to the dialog.
                while (!done.Wait(100) && !(bool)loop.Invoke((Func<bool>)(() => Settings != null))) { }
                // goOn is read after done is set, or after a dialog has appeared. In the dialog
                // case it is still true, so reading goes on.
                if (!goOn) break;
            }
            // Closing the form ends Application.Run, and Main returns.
            loop.BeginInvoke((MethodInvoker)(() => ((Form)loop).Close()));
        }

        public static InfoForm Settings
        {
            // The first open InfoForm, or null. While one is open, the reader moves on to the next
            // line even though the command is still blocked.
            get { return System.Windows.Forms.Application.OpenForms.OfType<InfoForm>().FirstOrDefault(); }
        }

        /// <summary>The settings dialog's commands: show, choose a context, set the log level, ok, cancel.</summary>
        public static bool SettingsCommand(string verb, string argument)
        {
            // Any verb beginning with "settings" is claimed here. Without a dialog it prints a
            // notice and returns true. An unknown settings verb reaches the return false at the
            // end and falls through to the host's switch, which reports it as unknown.
            if (!verb.StartsWith("settings")) return false;
            InfoForm form = Settings;
            if (form == null)
            {
                Console.WriteLine("no settings dialog is open");
                return true;
            }
            // Searches the dialog's controls recursively by name and takes the first match; if no
            // control has that name, First throws.
            T Find<T>(string name) where T : Control { return (T)form.Controls.Find(name, true).First(); }
            var contexts = Find<ComboBox>("webContextOptions");
            switch (verb)
            {
                case "settings":
                    Console.WriteLine("settings: " + form.Text);
                    Console.WriteLine("  version: " + Find<TextBox>("versionField").Text);
                    Console.WriteLine("  context: " + Find<TextBox>("urlField").Text);
                    for (int i = 0; i < contexts.Items.Count; i++)
                        Console.WriteLine("  " + (i == contexts.SelectedIndex ? "*" : " ") + (i + 1) + " " + contexts.Items[i]);
                    foreach (RadioButton level in Find<GroupBox>("logLevelGroup").Controls.OfType<RadioButton>().Where(r => r.Checked))
                        Console.WriteLine("  log level: " + level.Text);
                    Console.WriteLine("  log file: " + Find<TextBox>("logfileName").Text);
                    return true;
                case "settings-context":
                    // Takes a 1-based number: "settings-context 2" selects index 1.
                    contexts.SelectedIndex = int.Parse(argument) - 1;
                    return true;
                case "settings-level":
                    // Matches the radio button by its text, ignoring case; if no button matches,
                    // First throws.
                    Find<GroupBox>("logLevelGroup").Controls.OfType<RadioButton>().First(r => string.Equals(r.Text, argument, StringComparison.OrdinalIgnoreCase)).Checked = true;
                    return true;
                case "settings-ok":
                    // OK and cancel click the dialog's accept and cancel buttons, as a user's
                    // click would.
                    form.AcceptButton.PerformClick();
                    return true;
                case "settings-cancel":
                    form.CancelButton.PerformClick();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Byte offset in the log file up to which PrintLog has already printed.
        /// </summary>
        private static long logShown;
        /// <summary>
        /// Log entries stamped earlier than this, one second before the statics were initialized,
        /// are treated as old and not printed.
        /// </summary>
        private static readonly DateTime started = DateTime.Now.AddSeconds(-1);

        private static bool IsNew(string entry)
        {
            // Parses the text before the first '#' as a time in the invariant culture. An entry
            // without a parseable time counts as new.
            return !DateTime.TryParse(entry.Split('#')[0], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime time) || time >= started;
        }

        /// <summary>Prints what the add-in wrote to its log since the last call.</summary>
        public static void PrintLog()
        {
            string file = Log.ActiveLogFile;
            // With no log file, nothing is printed and the offset stays as it is.
            if (file == null || !File.Exists(file)) return;
            // FileShare.ReadWrite allows reading while the add-in's logger still holds the file
            // open for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // A file shorter than the offset has been replaced or truncated, so reading starts
                // again from the beginning.
                if (stream.Length < logShown) logShown = 0;
                stream.Seek(logShown, SeekOrigin.Begin);
                string text = new StreamReader(stream).ReadToEnd();
                logShown = stream.Length;
                // Entries start with the time; the warnings of releasing stand-in objects, which are
                // no COM objects, are left out.
                foreach (string entry in Regex.Split(text, @"(?m)^(?=\d+/\d+/\d+ )"))
                    if (entry.Length > 0 && !entry.Contains("Value must be a Com object") && IsNew(entry)) Console.Write(entry);
            }
        }
    }
}
