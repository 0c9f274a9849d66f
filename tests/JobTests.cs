/*
 * Each test builds its own machine under a unique temporary root and deletes it in Dispose; xUnit
 * makes a new instance for every test. The tree holds installs under pf/Co, licence files under
 * pd/Co/JsonNET, a token under ud/Co/JsonNET/Token and an empty store folder. RunScan and RunStore
 * point the jobs at these roots, and Run waits on a tracker and fails the test if any error ended
 * the job.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WelmeLio.ApplicationCore.Boot.Local;
using WelmeLio.Core.Architecture.Interface;
using LicenceTool.Engine.Actions;
using LicenceTool.Engine.Macro;
using LicenceTool.Engine.Model;
using Xunit;

namespace LicenceTool.Engine.Tests
{
    /// <summary>
    /// One test a job, on a machine made in a temporary folder: company "Co" with the product
    /// JsonNET (an install, a full and a trial licence and a token) and an install with no licence.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// These IDs are static, so they are created once and shared by all tests in the class;
        /// only _root differs between instances.
        /// </summary>
        private static readonly Guid FullID = Guid.NewGuid();
        private static readonly Guid TrialID = Guid.NewGuid();
        private static readonly Guid LocalTokenID = Guid.NewGuid();
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string _tokenDirectory;

        public JobTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "pf", "Co", "Json"));
            Directory.CreateDirectory(Path.Combine(_root, "pf", "Co", "Engine"));
            // The referenced Json.NET assembly is copied as JsonNET.exe, so the version the scan
            // reports, asserted to start with "13.0.3", comes from that assembly.
            File.Copy(typeof(JsonConvert).Assembly.Location, Path.Combine(_root, "pf", "Co", "Json", "JsonNET.exe"));
            // This install has no licence folder under pd, so the scan is expected to drop it.
            File.Copy(typeof(AsyncExchange).Assembly.Location, Path.Combine(_root, "pf", "Co", "Engine", "Engine.exe"));
            // The licence folder is named after the product JsonNET, not the install folder Json.
            string licenceDirectory = Directory.CreateDirectory(Path.Combine(_root, "pd", "Co", "JsonNET")).FullName;
            // The two licences share product code JN1 and differ only in Kind, which decides what
            // the store job keeps.
            File.WriteAllText(Path.Combine(licenceDirectory, "full.license"), "{\"ID\":\"" + FullID + "\",\"ProductCode\":\"JN1\",\"Kind\":\"Full\"}");
            File.WriteAllText(Path.Combine(licenceDirectory, "trial.license"), "{\"ID\":\"" + TrialID + "\",\"ProductCode\":\"JN1\",\"Kind\":\"Trial\"}");
            _tokenDirectory = Directory.CreateDirectory(Path.Combine(_root, "ud", "Co", "JsonNET", "Token")).FullName;
            // Issued to this machine from yesterday to thirty days ahead, so the token counts as
            // valid.
            File.WriteAllText(Path.Combine(_tokenDirectory, "local.token"), Certificate(LocalTokenID, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(30)));
            Directory.CreateDirectory(Store);
        }

        private string Store
        {
            get { return Path.Combine(_root, "store"); }
        }

        public void Dispose()
        {
            // The recursive delete also removes everything the jobs wrote into the store.
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ScanFindsProductWithItsLicencesAndTokenAndDropsUnlicensedInstall()
        {
            MachineRefEntity machine = RunScan();

            ProductRefEntity product = Assert.Single(machine.Products);
            Assert.Equal(MachineID.Local.ID, machine.MachineID);
            Assert.Equal("JsonNET", product.Name);
            Assert.Equal("JN1", product.Code);
            Assert.StartsWith("13.0.3", product.Version);
            // Both sides are sorted because the order in which files are found is not fixed.
            Assert.Equal(new[] { FullID, TrialID }.OrderBy(id => id), product.Licenses.Select(l => l.LicenseID).OrderBy(id => id));
            Assert.Equal(LocalTokenID, Assert.Single(product.Tokens).TokenID);
            // TokenPath is the full token folder, the one that apply rewrites.
            Assert.Equal(_tokenDirectory, product.TokenPath);
        }

        [Fact]
        public void StoreKeepsFullLicenceOnlyAndWritesDataJson()
        {
            // Only the full licence survives the store job; the trial one is left out.
            ProductRefEntity product = Assert.Single(RunStore().Products);

            Assert.Equal(FullID, Assert.Single(product.Licenses).LicenseID);
            // The snapshot is written under a folder named by this machine's ID inside the store.
            Assert.True(File.Exists(Path.Combine(Store, MachineID.Local.ID, "Data.json")));
        }

        [Fact]
        public void LoadReadsStoredSnapshotWithSavedToken()
        {
            RunStore();
            Guid savedID = Guid.NewGuid();
            // The saved token is issued today, and load is expected to list it among the product's
            // tokens.
            ScanOperation.StoreToken(Store, "JN1", Certificate(savedID, DateTime.Today, DateTime.Today.AddDays(30)));

            MachineRefEntity machine = Assert.Single(Run(AsyncExchange.StartStoredLoad(Store, null)).LocalMachines);

            ProductRefEntity product = Assert.Single(machine.Products);
            Assert.Equal("JN1", product.Code);
            Assert.Contains(product.Tokens, token => token.TokenID == savedID);
        }

        [Fact]
        public void ApplyReplacesLocalTokensWithValidStoredOnes()
        {
            RunStore();
            string valid = ScanOperation.StoreToken(Store, "JN1", Certificate(Guid.NewGuid(), DateTime.Today, DateTime.Today.AddDays(30)));
            // This second token expired thirty days ago, so apply must not copy it.
            ScanOperation.StoreToken(Store, "JN1", Certificate(Guid.NewGuid(), DateTime.Today.AddDays(-60), DateTime.Today.AddDays(-30)));

            Run(AsyncExchange.StartStoredApply(Store, null));

            // After apply the token folder holds only the valid stored token, and the original
            // local.token is gone.
            Assert.Equal(new[] { Path.GetFileName(valid) }, Directory.GetFiles(_tokenDirectory).Select(Path.GetFileName));
        }

        [Fact]
        public void StoreTokenWritesByMachineCodeAndIssueDate()
        {
            // A fixed date keeps the expected file name predictable; it is written year-month-day.
            DateTime issued = new DateTime(2026, 3, 1);

            string path = ScanOperation.StoreToken(Store, "JN1", Certificate(Guid.NewGuid(), issued, issued.AddDays(30)));

            // The expected path is joined with backslashes, so this assertion holds only where
            // that is the path separator.
            Assert.Equal(Store + "\\" + MachineID.Local.ID + "\\JN1\\2026-03-01.token", path);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void LicenceCheckRequestCarriesAllLicenceIDsAndVersion()
        {
            MachineRefEntity machine = RunScan();

            var request = Assert.Single(ScanOperation.MakeLicenseCheckCommands(machine));

            Assert.Equal(MachineID.Local.ID, request.MachineID);
            Assert.Equal("JN1", request.ProductCode);
            // The request carries the licence IDs as strings, both full and trial, not only the
            // full one.
            Assert.Equal(new[] { FullID.ToString(), TrialID.ToString() }.OrderBy(id => id), request.LicenseIDs.OrderBy(id => id));
            Assert.Equal(machine.Products[0].Version, request.CurrentVersion);
        }

        private MachineRefEntity RunScan()
        {
            return Run(AsyncExchange.StartLocalScan(Path.Combine(_root, "pf"), Path.Combine(_root, "pd"), Path.Combine(_root, "ud"), "Co", null)).LocalMachine;
        }

        private MachineRefEntity RunStore()
        {
            return Run(AsyncExchange.StartLocalStore(Path.Combine(_root, "pf"), Path.Combine(_root, "pd"), Path.Combine(_root, "ud"), "Co", Store, null)).LocalMachine;
        }

        /// <summary>
        /// Error is checked before Result is returned, so a failed job fails the test here instead
        /// of surfacing later as a null result.
        /// </summary>
        private static TResult Run<TResult>(ITracker<TResult> tracker)
        {
            tracker.Wait();
            Assert.Null(tracker.Error);
            return tracker.Result;
        }

        /// <summary>
        /// ComputerID is this machine's ID, so a token built here passes the machine check and is
        /// valid until its expiry date.
        /// </summary>
        private static string Certificate(Guid id, DateTime issued, DateTime expires)
        {
            return JsonConvert.SerializeObject(new { ID = id, ComputerID = MachineID.Local.ID, DateIssued = issued, DateExpires = expires });
        }
    }
}
