/*
 * Prepares the registry the add-in reads and shares it, through an xUnit collection fixture, with
 * every test class in the Office collection. Parallel runs are off for the whole assembly, so no
 * two tests touch the registry or the Office objects at once. The fixture snapshots both hives'
 * keys, wipes and rewrites them, and builds each application's world lazily. On disposal it puts
 * the snapshots back. PageSideBar and Protocol play the web page: requests are built as JSON
 * dictionaries and passed through the sidebar's js2mscom, and both answers and pushed messages are
 * parsed back into dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using AbstractNorlaniaAddIn;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorlaniaAddIns.Tests
{
    /// <summary>
    /// The registry entries every test reads: two machine contexts, a machine ribbon button and user
    /// links allowed. They are written before any class reads the registry and removed at the end,
    /// with the user's own values put back.
    /// </summary>
    public sealed class OfficeFixture : IDisposable
    {
        /// <summary>
        /// Subkey path used under both the machine and the user hive; the snapshots, the writes
        /// below and WordDocumentHandlerTests' FeatureMask value all address it.
        /// </summary>
        public const string Key = @"Software\NorlaniaAddIn";
        public const string PortalUrl = "http://localhost:8080/test-portal/";
        public const string OtherUrl = "http://localhost:8080/test-other/";
        /// <summary>
        /// Field initializers run before the constructor body, so these snapshots capture the keys
        /// as they were before the constructor deletes them.
        /// </summary>
        private readonly Snapshot machine = new Snapshot(Registry.LocalMachine, Key);
        private readonly Snapshot user = new Snapshot(Registry.CurrentUser, Key);
        /// <summary>
        /// Each world is built on the first read of its property, which can only happen after the
        /// constructor has finished writing the registry.
        /// </summary>
        private readonly Lazy<OutlookWorld> outlook = new Lazy<OutlookWorld>(() => new OutlookWorld());
        private readonly Lazy<WordWorld> word = new Lazy<WordWorld>(() => new WordWorld());

        public OfficeFixture()
        {
            // The false argument makes a missing tree no error; deleting both trees gives every
            // run the same start, so leftover user values cannot change what the add-in reads.
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            using (var key = Registry.LocalMachine.CreateSubKey(Key))
            {
                key.SetValue("UserCanSaveAppLinks", 1, RegistryValueKind.DWord);
                key.SetValue("DefaultWebContext", "test-portal");
            }
            // The first context has no Ribbons value; the second lists TestButton, matching the
            // Ribbons\TestButton key below, so switching to it brings that button.
            WriteContext("test-portal", PortalUrl, "Test portal", "#1E90FF", null);
            // The colours are given once in hex and once by name; WordTests compares a button
            // image's first pixel against Teal.
            WriteContext("test-other", OtherUrl, "Other portal", "Teal", "TestButton,EditAnalysisWS_Document");
            using (var key = Registry.LocalMachine.CreateSubKey(Key + @"\Ribbons\TestButton"))
            {
                key.SetValue("ActionId", "test-action");
                key.SetValue("Text", "Test button");
                key.SetValue("Order", 1, RegistryValueKind.DWord);
                // The same flag the ribbon-action tests send to get the document as a blob in the
                // action event.
                key.SetValue("Flags", RibbonDTO.FLAG_INCLUDE_DOCUMENT, RegistryValueKind.DWord);
                key.SetValue("RibbonIDFilter", RibbonConstants.RIBBON_ID_WORD_DOCUMENT);
            }
            // The add-in reads its features once; this domain runs with all of them.
            Assert.Equal(0xFFFF, Preferences.Instance.FeatureMask);
            // A failing check here throws from the constructor, so xUnit fails every test in the
            // collection instead of running them with fewer features.
            Assert.True(AddInUtil.FeatureRibbons);
        }

        /// <summary>
        /// Writes one context under Contexts\name; a null ribbons leaves the Ribbons value absent
        /// rather than empty.
        /// </summary>
        private static void WriteContext(string name, string url, string label, string color, string ribbons)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Key + @"\Contexts\" + name))
            {
                key.SetValue("Url", url);
                key.SetValue("ActionLabel", label);
                key.SetValue("Color", color);
                if (ribbons != null) key.SetValue("Ribbons", ribbons);
            }
        }

        /// <summary>
        /// Later reads return the same instance, so all test classes share one Outlook and one Word
        /// world.
        /// </summary>
        public OutlookWorld Outlook { get { return outlook.Value; } }
        public WordWorld Word { get { return word.Value; } }

        /// <summary>
        /// The Word world is disposed only if some test built it; the registry is then rolled back,
        /// machine hive first.
        /// </summary>
        public void Dispose()
        {
            if (word.IsValueCreated) word.Value.Dispose();
            machine.Restore();
            user.Restore();
        }

        /// <summary>A key's values and subkeys as they were, to put back.</summary>
        private sealed class Snapshot
        {
            private readonly RegistryKey hive;
            private readonly string path;
            /// <summary>
            /// Each entry is key path, value name, data and kind; a null name marks that the key
            /// itself existed, so keys with no values are recreated too. Entries are in depth-first
            /// order, parents before children.
            /// </summary>
            private readonly List<Tuple<string, string, object, RegistryValueKind>> values = new List<Tuple<string, string, object, RegistryValueKind>>();

            public Snapshot(RegistryKey hive, string path)
            {
                this.hive = hive;
                this.path = path;
                Read(path);
            }

            /// <summary>
            /// A missing key adds nothing, so a tree that did not exist is left deleted by Restore.
            /// </summary>
            private void Read(string keyPath)
            {
                using (var key = hive.OpenSubKey(keyPath))
                {
                    if (key == null) return;
                    values.Add(Tuple.Create(keyPath, (string)null, (object)null, RegistryValueKind.Unknown));
                    foreach (string name in key.GetValueNames()) values.Add(Tuple.Create(keyPath, name, key.GetValue(name), key.GetValueKind(name)));
                    foreach (string sub in key.GetSubKeyNames()) Read(keyPath + @"\" + sub);
                }
            }

            /// <summary>
            /// Deleting first removes whatever the tests added; replaying the list then recreates
            /// each key in order, opening it if it already exists, and writes each value back with
            /// its recorded kind.
            /// </summary>
            public void Restore()
            {
                hive.DeleteSubKeyTree(path, false);
                foreach (var value in values)
                    using (var key = hive.CreateSubKey(value.Item1))
                        if (value.Item2 != null) key.SetValue(value.Item2, value.Item3, value.Item4);
            }
        }
    }

    /// <summary>
    /// This name ties the fixture to the classes marked [Collection("Office")]; xUnit builds one
    /// OfficeFixture for them all and disposes it after the last one.
    /// </summary>
    [CollectionDefinition("Office")]
    public class OfficeCollection : ICollectionFixture<OfficeFixture>
    {
    }

    /// <summary>A sidebar whose page is this test: it keeps what the add-in sends to the page.</summary>
    public class PageSideBar : SideBarControl
    {
        /// <summary>
        /// Every message the add-in pushes, parsed, in arrival order; tests filter it by
        /// Protocol.Op or clear it to ignore earlier events.
        /// </summary>
        public readonly List<Dictionary<string, object>> Sent = new List<Dictionary<string, object>>();

        public PageSideBar(string url) : base(new Uri(url)) { }

        /// <summary>
        /// Overrides the outgoing delivery so each message is parsed and kept here instead.
        /// </summary>
        public override void mscom2js(string json)
        {
            Sent.Add(Protocol.Parse(json));
        }

        /// <summary>
        /// One page request: the JSON goes through js2mscom and the answer it returns is parsed; a
        /// null answer gives null.
        /// </summary>
        public Dictionary<string, object> Call(int op, params object[] args)
        {
            return Protocol.Parse(js2mscom(Protocol.Request(op, args)));
        }
    }

    /// <summary>The page's side of the protocol, keyed by the string table's placeholders.</summary>
    public static class Protocol
    {
        /// <summary>
        /// The key names come from StringTable rather than being written out, so this side uses
        /// whatever the table holds.
        /// </summary>
        public static readonly string Op = StringTable.Get(4716);
        public static readonly string RefNo = StringTable.Get(4724);
        public static readonly string Args = StringTable.Get(4734);
        public static readonly string Status = StringTable.Get(4746);
        public static readonly string Message = StringTable.Get(4762);
        /// <summary>
        /// JavaScriptSerializer turns JSON arrays into ArrayList and small numbers into int, which
        /// is why tests cast answers that way.
        /// </summary>
        private static readonly JavaScriptSerializer serializer = new JavaScriptSerializer();

        public static string Request(int op, params object[] args)
        {
            // The reference is derived from the op, e.g. op 7 gives "ref-7", so requests with the
            // same op share it; args always serializes as an array, empty when none are passed.
            return serializer.Serialize(new Dictionary<string, object> { { Op, op }, { RefNo, "ref-" + op }, { Args, args } });
        }

        public static Dictionary<string, object> Parse(string json)
        {
            return json == null ? null : serializer.Deserialize<Dictionary<string, object>>(json);
        }

        public static object Arg(this Dictionary<string, object> message, int index = 0)
        {
            // The IList cast covers the serializer's ArrayList; a message without an Args key
            // throws here.
            return ((IList)message[Args])[index];
        }

        public static string Json(this object value) { return serializer.Serialize(value); }
    }
}
