using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DravitixApiStub;
using Xunit;

namespace GarreLor.Tests
{
    /// <summary>
    /// Opens the stand-in service on the address that App.config gives the program,
    /// and points the settings folder at a temporary folder.
    /// </summary>
    public class StubServiceFixture : IDisposable
    {
        /// <summary>
        /// The N-format Guid gives a 32-hex-digit folder name, so separate runs never share files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "GarreLor.Tests", Guid.NewGuid().ToString("N"));
        private readonly ServiceHost host;

        public StubServiceFixture()
        {
            Directory.CreateDirectory(Folder);
            // .NET on Unix derives SpecialFolder.ApplicationData from XDG_CONFIG_HOME, so this
            // must be set before any GlobalTools reads or writes settings.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));

            string address = new GlobalTools().dravitix.Endpoint.Address.Uri.ToString();
            string accounts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.xml");
            host = DravitixApiService.Open(address, accounts, Path.Combine(Folder, "outbox"));
        }

        public void Dispose()
        {
            host.Close();
            // The recursive delete also removes the outbox and the settings written under the
            // config folder.
            Directory.Delete(Folder, true);
        }
    }

    public class GlobalToolsTests : IClassFixture<StubServiceFixture>
    {
        private readonly StubServiceFixture fixture;
        private readonly string settingsFolder;

        public GlobalToolsTests(StubServiceFixture fixture)
        {
            this.fixture = fixture;
            // the same folder as GlobalTools.readSettings makes, fresh for each test
            settingsFolder = string.Format("{0}\\GarreLor\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            File.Delete(settingsFolder + "GarreLor.xml");
        }

        /// <summary>
        /// The bool from authenticate is ignored here; callers check apiHandle and DravitixUser
        /// instead.
        /// </summary>
        private GlobalTools logOn(string userId, string password)
        {
            GlobalTools tools = new GlobalTools();
            tools.settingUserId = userId;
            tools.settingUserAuth = tools.GetAuthString(password);
            tools.authenticate();
            return tools;
        }

        [Fact]
        public void FirstRunWritesSettingsThatReadBackAfterTheUpdateCheck()
        {
            GlobalTools tools = new GlobalTools();
            // With no settings file yet, readSettings reports false.
            Assert.False(tools.readSettings());
            tools.settingUserId = "alice";
            // Any string can be stored as the auth value; it is expected to read back unchanged.
            tools.settingUserAuth = "0123ABCD";
            tools.settingLogActive = true;
            tools.writeXMLSettingsFile();

            // the never-made update check is older than a week: it asks the service and saves today
            GlobalTools again = new GlobalTools();
            Assert.True(again.readSettings());
            Assert.Equal("alice", again.settingUserId);
            Assert.Equal("0123ABCD", again.settingUserAuth);
            Assert.True(again.settingLogActive);
            // The read counts as an update check, so its date becomes today and is also written
            // back to the file in yyyy-MM-dd form.
            Assert.Equal(DateTime.Today, again.settingLastUpdateCheck);
            Assert.Contains(string.Format("<LastUpdateCheck>{0:yyyy-MM-dd}</LastUpdateCheck>", DateTime.Today), File.ReadAllText(settingsFolder + "GarreLor.xml"));
        }

        [Fact]
        public void GetAuthStringIsTheHexSha1OfLowerCaseUserIdAndPassword()
        {
            GlobalTools tools = new GlobalTools();
            tools.settingUserId = "Alice";
            Assert.Equal("BE2F86A2A8596B1BB7AD0A1F62E1BB9B7381AA59", tools.GetAuthString("Secret"));
            // Upper and lower case passwords must give the same string.
            Assert.Equal(tools.GetAuthString("secret"), tools.GetAuthString("SECRET"));
        }

        [Fact]
        public void ParseINIFileListsTiffPagesInOrderAndDeletesEmfFilesAndTheIni()
        {
            string job = Directory.CreateDirectory(Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N"))).FullName;
            string[] tiffs = Enumerable.Range(0, 3).Select(i => Path.Combine(job, string.Format("page{0}.tif", i))).ToArray();
            // Eleven EMF entries make the last key File10, so the deletion must also handle
            // two-digit keys.
            string[] emfs = Enumerable.Range(0, 11).Select(i => Path.Combine(job, string.Format("page{0}.emf", i))).ToArray();
            foreach (string f in tiffs.Concat(emfs)) File.WriteAllText(f, "x");

            string ini = Path.Combine(job, "job.ini");
            File.WriteAllLines(ini, new[] { "[TIFF]" }
                .Concat(tiffs.Select((f, i) => string.Format("File{0}={1}", i, f)))
                .Concat(new[] { "", "[EMF]", "Count=11" })
                .Concat(emfs.Select((f, i) => string.Format("File{0}={1}", i, f))));

            GlobalTools tools = new GlobalTools();
            Assert.True(tools.parseINIFile(ini));
            // TiffFiles must list the paths in the INI's File0, File1, File2 order, while the TIFF
            // files themselves stay on disk.
            Assert.Equal(tiffs, tools.TiffFiles);
            Assert.All(tiffs, f => Assert.True(File.Exists(f)));
            Assert.All(emfs, f => Assert.False(File.Exists(f)));
            Assert.False(File.Exists(ini));
        }

        [Fact]
        public void LogAppendsToTheDatedLogFileOnlyWhenActive()
        {
            GlobalTools tools = new GlobalTools();
            tools.readSettings();
            // The name is the day, month and two-digit year followed by GarreLor.log, inside the
            // settings folder.
            string logFile = string.Format("{0}\\{1:ddMMyy}GarreLor.log", settingsFolder, DateTime.Today);
            File.Delete(logFile);

            tools.settingLogActive = false;
            tools.log("not written");
            // When logging is off, log must not even create the file.
            Assert.False(File.Exists(logFile));

            tools.settingLogActive = true;
            tools.log("first");
            tools.log("second");
            string[] lines = File.ReadAllLines(logFile);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(": first", lines[0]);
            Assert.EndsWith(": second", lines[1]);

            // the log file can't be written and the event source can't be made (no admin rights): log() still returns
            File.Delete(logFile);
            // A directory at the log file's path makes the file write fail.
            Directory.CreateDirectory(logFile);
            string closed = Path.Combine(fixture.Folder, "eventlog");
            File.WriteAllText(closed, "");
            // The local event log store sits under a path whose parent is a plain file, so
            // creating an event source fails too.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(closed, "store"));
            try
            {
                // Record.Exception gives null when the call throws nothing, so log must swallow
                // both failures.
                Assert.Null(Record.Exception(() => tools.log("third")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                Directory.Delete(logFile);
            }
        }

        [Fact]
        public void AuthenticateGivesAHandleAndTheAccountOnlyForTheRightPassword()
        {
            GlobalTools tools = logOn("alice", "fax2024");
            Assert.True(tools.apiHandle.HasValue);
            Assert.Equal("Alpha Traders Ltd", tools.DravitixUser.Company);

            GlobalTools wrong = logOn("alice", "wrong");
            // A wrong password must leave no handle, so later calls that use apiHandle.Value
            // cannot go ahead.
            Assert.False(wrong.apiHandle.HasValue);
            Assert.Null(wrong.DravitixUser);
        }

        [Fact]
        public void RefreshDataLoadsOnlyTheUsersOwnAddressBook()
        {
            GlobalTools tools = logOn("bruno", "Print99");
            tools.data.refreshData();

            Assert.Equal(new[] { "Eve" }, tools.data.clients.Select(c => c.FirstName));
            Assert.Equal(new[] { "Customers", "Partners" }, tools.data.ClientGroups.Select(g => g.Name));
            // Each mapping is checked as GroupCode:ClientCode.
            Assert.Equal(new[] { "20:4" }, tools.data.Mappings.Select(m => m.GroupCode + ":" + m.ClientCode));
        }
    }
}
