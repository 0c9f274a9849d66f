/*
 * Checks the jobs' failure paths and one cleanup rule. A missing folder gives a null machine with
 * no error and creates nothing, and apply without stored data ends with an IOException held in
 * Error. Unreadable certificate text stores nothing, and CleanUp drops products with a null or
 * empty code while keeping the rest in order.
 */
using System;
using System.IO;
using System.Linq;
using LicenceTool.Engine.Actions;
using LicenceTool.Engine.Macro;
using LicenceTool.Engine.Model;
using Xunit;

namespace LicenceTool.Engine.Tests
{
    /// <summary>
    /// The error paths and rules that the jobs rest on.
    /// </summary>
    public class ErrorPathTests
    {
        /// <summary>
        /// A fresh GUID under the temporary folder that is never created, so every test here gets a
        /// path that does not exist.
        /// </summary>
        private readonly string _missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        [Fact]
        public void MissingFolderGivesNoMachineFromScanAndStore()
        {
            // Both jobs are started before either is waited on, so they run at the same time on
            // their own background threads.
            var scan = AsyncExchange.StartLocalScan(_missing, _missing, _missing, "Co", null);
            var store = AsyncExchange.StartLocalStore(_missing, _missing, _missing, "Co", _missing, null);
            scan.Wait();
            store.Wait();

            Assert.Null(scan.Error);
            Assert.Null(scan.Result.LocalMachine);
            Assert.Null(store.Error);
            Assert.Null(store.Result.LocalMachine);
            // Neither job may create the store folder when the scan found no machine.
            Assert.False(Directory.Exists(_missing));
        }

        [Fact]
        public void ApplyWithoutStoredDataEndsWithError()
        {
            var tracker = AsyncExchange.StartStoredApply(_missing, null);
            tracker.Wait();

            // IsAssignableFrom also accepts subclasses such as DirectoryNotFoundException.
            Assert.IsAssignableFrom<IOException>(tracker.Error);
        }

        [Fact]
        public void StoreTokenReturnsEmptyForCertificateWithNoToken()
        {
            Assert.Equal(string.Empty, ScanOperation.StoreToken(_missing, "JN1", "not a certificate"));
            Assert.False(Directory.Exists(_missing));
        }

        [Fact]
        public void CleanUpDropsNeighbouringProductsWithoutCode()
        {
            MachineRefEntity machine = new MachineRefEntity();
            machine.Products.Add(new ProductRefEntity() { Name = "A", Code = "A1" });
            machine.Products.Add(new ProductRefEntity() { Name = "B" });
            machine.Products.Add(new ProductRefEntity() { Name = "C", Code = string.Empty });
            machine.Products.Add(new ProductRefEntity() { Name = "D", Code = "D1" });

            ScanOperation.CleanUp(machine);

            Assert.Equal(new[] { "A", "D" }, machine.Products.Select(product => product.Name));
        }
    }
}
