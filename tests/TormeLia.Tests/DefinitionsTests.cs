/*
 * Checks that a Definitions profile keeps what it is given across loads: settings, scripts,
 * database backups, aircraft configurations and BVar mapping profiles. Each test builds a profile
 * with Load, changes it, and has it written, mostly with WriteXML. It then builds a second profile
 * the same way and asserts on what that one found. The constructor and Dispose switch
 * XDG_DATA_HOME to a new folder and back around every test. The Profile collection keeps these
 * tests from running in parallel with each other, since the environment variable is shared by the
 * whole process.
 */
using System;
using System.IO;
using System.Linq;
using TormeLia.MsfsBvarHook;
using TormeLia.Scripting;
using TormeLia.VirtualGauges;
using Xunit;

namespace TormeLia.Tests
{
    /// <summary>
    /// The profile keeps its settings and databases under the local application data folder,
    /// which Mono takes from XDG_DATA_HOME: each test points it at a fresh temporary folder, and
    /// each "fresh load" is a new profile built by the program's own constructor.
    /// </summary>
    [Collection("Profile")]
    public class DefinitionsTests : IDisposable
    {
        private readonly string dataHome;
        /// <summary>
        /// Null when XDG_DATA_HOME was not set before the test.
        /// </summary>
        private readonly string oldDataHome;

        public DefinitionsTests()
        {
            oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // xUnit builds a new instance of the class for every test, so every test gets its own
            // folder; the "N" format gives the Guid as 32 hex digits without hyphens.
            dataHome = Path.Combine(Path.GetTempPath(), "def_tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
        }

        public void Dispose()
        {
            // Restoring a null value removes the variable again, so the process is left as it was
            // found.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            // Failures while deleting are swallowed so that cleanup cannot fail a test that
            // passed.
            try { Directory.Delete(dataHome, true); } catch { }
        }

        private static Definitions Load()
        {
            // The true argument lets Activator call the non-public parameterless constructor;
            // every call builds a new profile from whatever XDG_DATA_HOME names at that moment.
            return (Definitions)Activator.CreateInstance(typeof(Definitions), true);
        }

        private static Script NewScript(string group, string label, string code)
        {
            return new Script() { group = group, label = label, script = code };
        }

        [Fact]
        public void SettingWrittenIsReadBackByAFreshLoad()
        {
            Definitions profile = Load();
            profile.WebFipPort = 44001;
            profile.AutoConnect = false;
            profile.SpeechRecognizerLocale = "de-DE";
            // The web default may be a cockpit layout.
            DesktopFipTemplate cockpit = new DesktopFipTemplate() { guid = Guid.NewGuid(), title = "Cockpit" };
            profile.DesktopFipTemplates.Add(cockpit);
            profile.DefaultWebTemplate = cockpit;
            profile.WriteXML();

            // A second profile whose values can only come from what WriteXML stored.
            Definitions reloaded = Load();
            Assert.Equal(44001, reloaded.WebFipPort);
            Assert.False(reloaded.AutoConnect);
            Assert.Equal("de-DE", reloaded.SpeechRecognizerLocale);
            Assert.Equal("Cockpit", reloaded.DefaultWebTemplate.title);
        }

        /// <summary>
        /// Runs three times: null writes no settings file at all, "" writes an empty one, and the
        /// third writes text that is not valid JSON.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("{ this is not json")]
        public void MissingEmptyOrBrokenSettingsFileGivesDefaults(string content)
        {
            if (content != null)
            {
                // The folder the test expects the profile to read Settings.json from, below the
                // temporary data home.
                string dir = Path.Combine(dataHome, "MELBETRA_SI", "TormeLia");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "Settings.json"), content);
            }
            Definitions profile = Load();
            // A new Parameters holds the default values the loaded profile must match.
            Parameters defaults = new Parameters();
            Assert.Equal(defaults.webFipPort, profile.WebFipPort);
            Assert.Equal(defaults.webAPIPort, profile.WebAPIPort);
            Assert.True(profile.AutoConnect);
        }

        [Fact]
        public void ScriptAddedIsFoundUntilDeleted()
        {
            Definitions profile = Load();
            Assert.True(profile.AddNewScript(NewScript("Lights", "Landing", "1 (>K:LANDING_LIGHTS_ON)"), true, false));
            // A second script with the same group and label is refused with false, and the first
            // one stays: the code read back below is still the first script's.
            Assert.False(profile.AddNewScript(NewScript("Lights", "Landing", "0"), true, false));

            // A script's id is its group and label joined by a hyphen, here "Lights" and
            // "Landing".
            Assert.True(profile.IsScript("Lights-Landing"));
            Assert.Equal("1 (>K:LANDING_LIGHTS_ON)", profile.GetScript("Lights-Landing").script);
            Assert.Equal("1 (>K:LANDING_LIGHTS_ON)", profile.GetScriptCode("Lights-Landing"));
            Assert.Contains("Lights", profile.AllScriptGroups);

            profile.DeleteScript("Lights-Landing", false);
            Assert.False(profile.IsScript("Lights-Landing"));
            // A missing script gives an empty string as its code, not null.
            Assert.Equal("", profile.GetScriptCode("Lights-Landing"));
        }

        [Fact]
        public void RenamedScriptIsFoundUnderItsNewIdOnly()
        {
            Definitions profile = Load();
            profile.AddNewScript(NewScript("Lights", "Taxi", "1"), true, false);
            Assert.Equal("1", profile.GetScriptCode("Lights-Taxi"));
            // The old id is passed together with a script under a new label, TaxiLight.
            profile.UpdateScript("Lights-Taxi", NewScript("Lights", "TaxiLight", "2"), false);

            // After the rename neither IsScript nor GetScriptCode finds anything under the old id.
            Assert.False(profile.IsScript("Lights-Taxi"));
            Assert.Equal("", profile.GetScriptCode("Lights-Taxi"));
            Assert.Equal("2", profile.GetScriptCode("Lights-TaxiLight"));
        }

        [Fact]
        public void ScriptEditWrittenToTheScriptsDatabaseSurvivesAFreshLoad()
        {
            Definitions profile = Load();
            profile.AddNewScript(NewScript("Gear", "Down", "1 (>K:GEAR_DOWN)"), true, true);

            // No WriteXML comes first, so this profile finds Gear-Down only through what
            // AddNewScript did with its arguments (true, true).
            Definitions reloaded = Load();
            Assert.True(reloaded.IsScript("Gear-Down"));
            Assert.Contains("Gear", reloaded.UserScriptGroups);
        }

        [Fact]
        public void RestoredBackupComesBackOnAFreshLoadAndIsNotWrittenOver()
        {
            Definitions profile = Load();
            // Held in the temporary scripts file until the profile is written.
            profile.AddNewScript(NewScript("Gear", "Up", "0 (>K:GEAR_UP)"), true, true);
            // The backup is taken after Gear-Up is added and before Gear-Later is.
            string backup = profile.CreateDBBackup();
            profile.AddNewScript(NewScript("Gear", "Later", "1"), true, true);

            profile.RestoreDBBackup(backup);
            profile.configChanged = true;
            profile.WriteXML();

            Definitions reloaded = Load();
            // Gear-Up is in the backup and Gear-Later was added after it, so the write must keep
            // the restored state and not the later add.
            Assert.True(reloaded.IsScript("Gear-Up"));
            Assert.False(reloaded.IsScript("Gear-Later"));
        }

        [Fact]
        public void ConfigurationSavedIsFoundByAFreshLoadWithItsAssignments()
        {
            Definitions profile = Load();
            AircraftConfiguration cfg = new AircraftConfiguration("Test Plane", "testplane.cfg");
            GlobalHotkey ghk = new GlobalHotkey(true) { midiDeviceId = -1, midiChannel = -1, joystickButton = 3, joystickGuid = Guid.NewGuid() };
            ghk.downEvent = new SimConnectDefinitions.FlightSimEvent("Lights", "LANDING_LIGHTS_ON", "Landing lights on");
            cfg.buttons.Add(ghk);
            cfg.axis.Add(new GlobalAxis(new SimConnectDefinitions.FlightSimAxis("Throttle", "GENERAL ENG THROTTLE LEVER POSITION:1", "percent", 0, 100), "Z", Guid.NewGuid(), "Stick", -1, -1, -1, null, 1));
            profile.configDb.acConfigs.Add(cfg);
            // A second configuration with the same air file, testplane.cfg, marked to load from
            // its master.
            profile.configDb.acConfigs.Add(new AircraftConfiguration("Test Plane Livery", "testplane.cfg") { loadFromMaster = true });
            profile.WriteXML();

            Definitions reloaded = Load();
            AircraftConfiguration back = reloaded.GetConfig("Test Plane");
            Assert.NotNull(back);
            Assert.Equal("LANDING_LIGHTS_ON", back.buttons[0].downEvent.SimulatorEventName);
            Assert.Equal(3, back.buttons[0].joystickButton);
            Assert.Equal("GENERAL ENG THROTTLE LEVER POSITION:1", back.axis[0].assignedAxis.SimulatorVariableName);
            Assert.True(reloaded.GetConfig("Test Plane Livery").loadFromMaster);
            // An id that was never saved gives null, not an exception.
            Assert.Null(reloaded.GetConfig("Other Plane"));
            // A configuration that loads from a master is never the master itself.
            Assert.Equal("Test Plane", reloaded.GetConfigByAirfileId("testplane.cfg").aircraftId);
            // The saved configuration's id finds no template.
            Assert.Null(reloaded.GetTemplate("Test Plane"));
        }

        [Fact]
        public void BVarMappingProfileSavedIsFoundByAFreshLoad()
        {
            Definitions profile = Load();
            BVarMappingProfile prof = new BVarMappingProfile() { guid = Guid.NewGuid(), name = "Lights" };
            prof.mappings.Add(new LVarBVarMapping() { LVarGetVariable = "(L:MY_BEACON, Number)", BVarGetVariable = "(B:LIGHTING_BEACON)", BVarSetVariable = "(>B:LIGHTING_BEACON_SET)", initializeVar = true });
            profile.bvarMappingsDB.mappingProfiles.Add(prof);
            profile.WriteXML();

            // Single throws unless exactly one loaded profile has the saved Guid, so duplicates or
            // a missing profile fail here.
            BVarMappingProfile back = Load().bvarMappingsDB.mappingProfiles.Single(p => p.guid == prof.guid);
            Assert.Equal("Lights", back.name);
            Assert.Equal("(B:LIGHTING_BEACON)", back.mappings.Single().BVarGetVariable);
            Assert.True(back.mappings[0].initializeVar);
            // synchronizeVar was never set, so the reloaded mapping must still hold its default,
            // false.
            Assert.False(back.mappings[0].synchronizeVar);
        }
    }
}
