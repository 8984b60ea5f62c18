/*
 * Writes three add-in descriptors into a new temporary folder and points DESKTOPADDINS_PATH at it.
 * It then runs AddinManager for a device with PIN 0x2100000A. Each add-in that syncs leaves a
 * ".synced" file next to its descriptor, holding the PIN in hex and then one database per line.
 * The tests read that file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalneVio.AddinSync;
using CalneVio.AddinSync.Model;
using CalneVio.Services.Device;
using CalneVio.Tests.Shell;
using Xunit;

namespace CalneVio.Tests.Organizer
{
    /// <summary>
    /// The add-in sync module's AddinManager over the add-in bridge (AddinSync) and the desktop add-in manager
    /// stand-in (stubs/DesktopApiClientMgmt), with add-ins installed in a temporary folder.
    /// </summary>
    [Collection("Desktop add-ins")]
    public class AddinSyncTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "addins-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly IDevice _device = InterfaceDouble<IDevice>.With(new Dictionary<string, object> { { "PIN", 0x2100000Au } });

        public AddinSyncTests()
        {
            Install("a-calendar", "enabled=\"true\" contentProtection=\"true\"", "Calendar", "Reminders");
            Install("b-notes", "enabled=\"false\"", "Notes");
            Install("c-crm", "enabled=\"true\"", "Accounts", "Leads", "Orders");
            // The variable is set only after all three descriptors are written.
            Environment.SetEnvironmentVariable("DESKTOPADDINS_PATH", _folder);
        }

        public void Dispose()
        {
            // Clearing the variable keeps later tests in the collection from reading a deleted
            // folder.
            Environment.SetEnvironmentVariable("DESKTOPADDINS_PATH", null);
            Directory.Delete(_folder, true);
        }

        private void Install(string name, string attributes, params string[] databases)
        {
            File.WriteAllText(Path.Combine(_folder, name + ".addin.xml"),
                "<addin name=\"" + name + "\" vendor=\"Example\" version=\"1.0\" " + attributes + ">" +
                string.Concat(databases.Select(d => "<database>" + d + "</database>")) + "</addin>");
        }

        private string[] Synced(string name)
        {
            string file = Path.Combine(_folder, name + ".addin.xml.synced");
            // Null means the add-in never synced, as opposed to a sync of no databases.
            return File.Exists(file) ? File.ReadAllLines(file) : null;
        }

        [Fact]
        public void EnabledAddinsAreSynchronizedWithProgress()
        {
            AddinManager manager = new AddinManager();
            List<IPluginEvent> events = new List<IPluginEvent>();
            manager.PluginEvent += (sender, e) => { events.Add(e); return IPluginEvent.EventResult.Handled; };

            List<IPlugin> addins = manager.GetRegisteredAddins(_device);
            manager.ProcessPlugins(0, _device, null, this);

            Assert.Equal(new[] { "a-calendar", "b-notes", "c-crm" }, addins.Select(a => a.Name));
            Assert.Equal(new[] { "Calendar", "Reminders" }, addins[0].Databases);
            Assert.Equal(new[] { "2100000A", "Calendar", "Reminders" }, Synced("a-calendar"));
            Assert.Null(Synced("b-notes"));
            Assert.Equal(new[] { "2100000A", "Accounts", "Leads", "Orders" }, Synced("c-crm"));
            // The first five event values expected are 1 for the content-protection notice, then
            // 0, 0.5 and 1 across a-calendar's two databases, then 0 as c-crm starts.
            Assert.Equal(new[] { 1f, 0f, 0.5f, 1f, 0f }, events.Take(5).Select(e => e.Value).ToArray());
            Assert.Equal(new[] { IPluginEvent.EventType.ContentProtectionNotify, IPluginEvent.EventType.ProgressChanged },
                events.Take(2).Select(e => e.Type).ToArray());
        }

        [Fact]
        public void CancelStopsTheRunningAddinAndTheRest()
        {
            AddinManager manager = new AddinManager();
            manager.GetRegisteredAddins(_device);
            manager.PluginEvent += (sender, e) =>
            {
                // Cancelling on the Reminders event stops a-calendar after Calendar, and c-crm
                // never writes a file.
                if (e.Description == "Reminders")
                    manager.OnCancelEvent();
                return IPluginEvent.EventResult.Handled;
            };

            manager.ProcessPlugins(0, _device, null, this);

            Assert.Equal(new[] { "2100000A", "Calendar" }, Synced("a-calendar"));
            Assert.Null(Synced("c-crm"));
        }
    }
}
