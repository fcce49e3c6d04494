// Plays Word's part for the WelsaTec add-in: a Word stand-in, the add-in loaded as VSTO loads it,
// and the user's and the page's acts read from standard input (see README.md).
using System;
using System.Linq;
using AbstractNorlaniaAddIn;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using OfficeHosts;
using WelsaTec;

namespace WordHost
{
    /// <summary>
    /// Serves the Word Application to the add-in, starts with one empty document, loads the add-in
    /// and turns command lines into calls. It keeps no window field: every command works on Word's
    /// active window and active document.
    /// </summary>
    public class Program : IServiceProvider
    {
        private Application word;
        private IEntryPoint addIn;
        private RibbonHost ribbon;

        public object GetService(Type serviceType) { return serviceType == typeof(Application) ? word : null; }

        [STAThread]
        public static void Main()
        {
            var program = new Program();
            // Start runs from the form's Load event before any command is read, as in the Outlook
            // host.
            new HostShell(program.Execute).Run(program.Start);
        }

        private void Start()
        {
            word = new Application();
            // A document exists before the add-in loads, so ActiveDocument is set when the ready
            // message prints.
            word.Documents.Add();
            addIn = new ThisAddIn(new Microsoft.Office.Tools.Word.Factory(), this);
            addIn.Initialize();
            addIn.InitializeDataBindings();
            // Only the document ribbon id is requested from the add-in.
            ribbon = new RibbonHost(addIn.CreateRibbonExtensibilityObject(), RibbonConstants.RIBBON_ID_WORD_DOCUMENT);
            addIn.FinishInitialization();
            Console.WriteLine("Word " + word.Version + " ready with " + word.ActiveDocument.Name + "; ribbons " + string.Join(", ", ribbon.RibbonIds));
        }

        /// <summary>
        /// Read anew on each use, so it follows new, open and activate.
        /// </summary>
        private Window Window { get { return word.ActiveWindow; } }

        private bool Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 2);
            string verb = words[0];
            string argument = words.Length > 1 ? words[1] : "";
            if (HostShell.SettingsCommand(verb, argument)) return true;
            switch (verb)
            {
                case "new":
                    word.Documents.Add();
                    PrintWindow();
                    break;
                case "open":
                    // "open name a=1; b=2" writes name.properties with one trimmed entry per line
                    // before opening. With no second part, no file is written.
                    string[] open = argument.Split(new[] { ' ' }, 2);
                    if (open.Length > 1)
                        System.IO.File.WriteAllLines(open[0] + ".properties", open[1].Split(';').Select(p => p.Trim()));
                    word.Documents.Open(open[0]);
                    PrintWindow();
                    break;
                case "documents":
                    // Documents are numbered from 1, and activate uses the same numbers. The
                    // active document is marked and followed by the sidebar state of its active
                    // window.
                    for (int i = 1; i <= word.Documents.Count; i++) Console.WriteLine(i + " " + word.Documents[i].Name + (word.Documents[i] == word.ActiveDocument ? " (active)" : "") + Pane(word.Documents[i].ActiveWindow));
                    break;
                case "activate":
                    word.Documents[int.Parse(argument)].Activate();
                    PrintWindow();
                    break;
                case "type":
                    // A literal backslash-n in the argument becomes a line break, so "type a\nb"
                    // types two lines.
                    Window.Selection.TypeText(argument.Replace("\\n", "\n"));
                    break;
                case "select":
                    int[] span = argument.Split(' ').Select(int.Parse).ToArray();
                    // One number gives an empty range at that position ("select 3" is Range(3,
                    // 3)). Two numbers give the start and the end.
                    word.ActiveDocument.Range(span[0], span.Length > 1 ? span[1] : span[0]).Select();
                    break;
                case "select-cell":
                    int[] cell = argument.Split(' ').Select(int.Parse).ToArray();
                    // Takes the table number, row and column, all 1-based, as Word's collections
                    // count.
                    word.ActiveDocument.Tables[cell[0]].Cell(cell[1], cell[2]).Select();
                    break;
                case "ribbon":
                    ribbon.List(RibbonConstants.RIBBON_ID_WORD_DOCUMENT, Window, Console.Out);
                    break;
                case "click":
                    ribbon.Act(argument, Window, null);
                    break;
                case "check":
                    string[] check = argument.Split(' ');
                    // As in the Outlook host, any second word other than "off", or none, sets the
                    // box on.
                    ribbon.Act(check[0], Window, check.Length < 2 || check[1] != "off");
                    break;
                case "js":
                    var sideBar = (SideBarControl)Globals.ThisAddIn.CustomTaskPanes.GetSideBar(Window);
                    Console.WriteLine(sideBar == null ? "no sidebar in this window" : "answer: " + sideBar.js2mscom(argument));
                    break;
                case "doc":
                    PrintDocument(word.ActiveDocument);
                    break;
                case "log":
                    HostShell.PrintLog();
                    break;
                case "quit":
                    // The add-in is shut down before Word quits, and the quit discards unsaved
                    // changes.
                    addIn.OnShutdown();
                    word.Quit(WdSaveOptions.wdDoNotSaveChanges);
                    Console.WriteLine("Word closed");
                    return false;
                default:
                    Console.WriteLine("unknown command: " + verb);
                    break;
            }
            return true;
        }

        private void PrintWindow()
        {
            Console.WriteLine("window: " + word.ActiveDocument.Name + Pane(Window));
        }

        private static string Pane(Window window)
        {
            CustomTaskPane pane = Globals.ThisAddIn.CustomTaskPanes.GetTaskPaneWithSideBar(window);
            if (pane == null) return "";
            return ", sidebar " + (pane.Visible ? "shown" : "hidden") + " " + ((ISideBar)pane.Control).TargetUri + " width " + pane.Width;
        }

        /// <summary>
        /// Prints the name, saved state and selection span, then the text and the tables.
        /// Hyperlinks are shown with their sub-address decoded through FromBase64. Fields,
        /// variables, custom properties and inline shapes follow.
        /// </summary>
        private static void PrintDocument(Document document)
        {
            if (document == null)
            {
                Console.WriteLine("no document");
                return;
            }
            Selection selection = document.ActiveWindow.Selection;
            Console.WriteLine(document.Name + (document.Saved ? ", saved" : ", not saved") + ", selection " + selection.Start + "-" + selection.End);
            Console.WriteLine("  text: " + document.Text.Replace("\n", "\n        "));
            // Tables are numbered from 1 in the order the collection enumerates them.
            int number = 1;
            foreach (Table table in document.Tables) Console.WriteLine("  table " + number++ + ": " + table.ToString().Replace("\n", " / "));
            foreach (Hyperlink link in document.Hyperlinks)
                Console.WriteLine("  hyperlink \"" + link.TextToDisplay + "\" subaddress " + link.SubAddress + " (" + link.SubAddress.FromBase64() + ") address " + link.Address + " tip " + link.ScreenTip);
            foreach (Field field in document.Fields) Console.WriteLine("  field " + field.Type + " code [" + field.Code.Text + "] result \"" + field.Result.Text + "\"");
            foreach (Variable variable in document.Variables) Console.WriteLine("  variable " + variable.Name + " = " + variable.Value);
            foreach (DocumentProperty property in (DocumentProperties)document.CustomDocumentProperties) Console.WriteLine("  property " + property.Name + " = " + property.Value);
            // Pictures print only their file name. Other objects also print their class type, and
            // an icon label when they are shown as an icon.
            foreach (InlineShape shape in document.Shapes)
                Console.WriteLine("  " + (shape.IsPicture ? "picture " : "object " + shape.ClassType + " ") + System.IO.Path.GetFileName(shape.FileName) + (shape.DisplayAsIcon ? " as icon " + shape.IconLabel : ""));
        }
    }
}
