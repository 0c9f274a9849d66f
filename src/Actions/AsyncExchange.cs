/*
 * Launches four jobs through Messenger.Start over a machine's product, licence and token data: a
 * live scan, a scan that also saves its result as JSON, a load of every saved result, and an apply
 * step that copies saved tokens back into product token folders. Each static Start method packs
 * its arguments into a params object and passes it with the matching action type to
 * Messenger.Start, together with the completion callback. Each action's Execute reads its input
 * from monitor.Parameter, reports progress text and ends by setting monitor.Result. Store, load
 * and apply share one saved layout: <LocalDirectory>\<MachineID>\Data.json, with token files under
 * <LocalDirectory>\<MachineID>\<product code>, the folder ScanOperation.StoreToken writes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using WelmeLio.Core.Architecture.AsyncWorker;
using WelmeLio.Core.Architecture.Interface;
using WelmeLio.ApplicationCore.Boot;
using WelmeLio.ApplicationCore.Boot.Local;
using WelmeLio.ApplicationCore.Boot.Product.Licensing;
using WelmeLio.Core.IO.Bulk;
using WelmeLio.Core.Text.Serialisation.JSON;
using WelmeLio.Core.Text.Serialisation.JSON.Output;
using WelmeLio.Core.Architecture.Background;
using LicenceTool.Engine.Model;
using LicenceTool.Engine.Macro;

namespace LicenceTool.Engine.Actions
{
    /// <summary>
    /// Holds no state. Each method returns the tracker Messenger.Start gives back and passes
    /// actComplete on unchanged.
    /// </summary>
    public class AsyncExchange
    {
        /// <summary>
        /// Nothing is written to disk. LocalScanAction fills LocalScanResult.LocalMachine, which
        /// stays null if any of the three directories is missing.
        /// </summary>
        public static ITracker<LocalScanResult> StartLocalScan(string programFilesDirectory, string programDataDirectory, string userDataDirectory, string companyName, 
            Action<ITracker<LocalScanResult>> actComplete)
        {
            LocalScanParams localScanParams = new LocalScanParams()
            {
                ProgramFilesDirectory = programFilesDirectory,
                ProgramDataDirectory = programDataDirectory,
                UserDataDirectory = userDataDirectory,
                CompanyName = companyName
            };
            return Messenger.Start<LocalScanAction, LocalScanParams, LocalScanResult>(localScanParams, actComplete);
        }

        /// <summary>
        /// Loads every saved Data.json found under appLocalDirectory and adds each product's stored
        /// tokens to the loaded records.
        /// </summary>
        public static ITracker<StoredLoadResult> StartStoredLoad(string appLocalDirectory, Action<ITracker<StoredLoadResult>> actComplete)
        {
            StoredLoadParams storeLoadParams = new StoredLoadParams()
            {
                LocalDirectory = appLocalDirectory
            };
            return Messenger.Start<StoredLoadAction, StoredLoadParams, StoredLoadResult>(storeLoadParams, actComplete);
        }

        /// <summary>
        /// Takes the same scan inputs as StartLocalScan plus appLocalDirectory, where
        /// LocalStoreAction writes the result as
        /// &lt;appLocalDirectory&gt;\&lt;MachineID&gt;\Data.json.
        /// </summary>
        public static ITracker<LocalStoreResult> StartLocalStore(string programFilesDirectory, string programDataDirectory, string userDataDirectory, string companyName, 
            string appLocalDirectory, Action<ITracker<LocalStoreResult>> actComplete)
        {
            LocalStoreParams localStoreParams = new LocalStoreParams()
            {
                ProgramFilesDirectory = programFilesDirectory,
                ProgramDataDirectory = programDataDirectory,
                UserDataDirectory = userDataDirectory,
                CompanyName = companyName,
                LocalDirectory = appLocalDirectory
            };
            return Messenger.Start<LocalStoreAction, LocalStoreParams, LocalStoreResult>(localStoreParams, actComplete);
        }

        /// <summary>
        /// Reads only the Data.json saved under this machine's own ID. If StartLocalStore has not
        /// run for this machine against the same appLocalDirectory, the action's StreamReader
        /// throws because the file does not exist.
        /// </summary>
        public static ITracker<StoredApplyResult> StartStoredApply(string appLocalDirectory, Action<ITracker<StoredApplyResult>> actComplete)
        {
            StoredApplyParams applyParams = new StoredApplyParams()
            {
                LocalDirectory = appLocalDirectory
            };
            return Messenger.Start<StoredApplyAction, StoredApplyParams, StoredApplyResult>(applyParams, actComplete);
        }
    }

    #region StoredApply
    class StoredApplyParams
    {
        public string LocalDirectory { get; set; }
    }

    public class StoredApplyResult
    {
        public MachineRefEntity LocalMachine { get; set; }
    }

    class StoredApplyAction : IAsynAction<StoredApplyParams, StoredApplyResult>
    {
        /// <summary>
        /// Nothing to prepare here; all the work is done in Execute.
        /// </summary>
        public void Initialise(Monitor<StoredApplyParams, StoredApplyResult> monitor)
        {
        }

        /// <summary>
        /// The order matters because the saved machine record supplies each product's TokenPath and
        /// Code. ApplyStoredTokens uses those to find both the destination folder and the
        /// stored-token folder. A missing or unreadable Data.json is not caught here, so in that
        /// case no token file is touched.
        /// </summary>
        public void Execute(Monitor<StoredApplyParams, StoredApplyResult> monitor)
        {
            MachineRefEntity rootMachineRef = null;

            monitor.SetMessageTemplate("Starting task");

            // read stored machine reference data, application should check to ensure that the clone machine is already listed ...
            using (StreamReader sr = new StreamReader(MakeMachineDataFilePath(monitor.Parameter.LocalDirectory)))
            {
                rootMachineRef = JSON.DecodeFrom<MachineRefEntity>(sr);
            }

            // read from MachineRef, to see which tokens we have available/need to copy to product directories
            ApplyStoredTokens(monitor, rootMachineRef, monitor.Parameter.LocalDirectory);

            monitor.SetMessageTemplate("Done");
            monitor.Result = new StoredApplyResult()
            {
                LocalMachine = rootMachineRef,
            };
        }

        public void Abandon()
        {
        }

        private string MakeMachineDataFilePath(string directoryTarget)
        {
            // The path uses this machine's ID, not a value from the data. For example,
            // directoryTarget C:\Store with ID M1 gives C:\Store\M1\Data.json.
            return Path.Combine(directoryTarget, MachineID.Local.ID) + Path.DirectorySeparatorChar + "Data.json";
        }

        /// <summary>
        /// Skips a product when its TokenPath folder does not exist or its Code is blank. Once the
        /// monitor stops running it returns at the next product, so earlier products are already
        /// rewritten and later ones are left untouched.
        /// </summary>
        private void ApplyStoredTokens(IMonitor monitor, MachineRefEntity machineRef, string localDirectory)
        {
            DirectoryIterator dirIterator = new DirectoryIterator();

            foreach (var product in machineRef.Products)
            {
                if (!monitor.Running)
                {
                    return;
                }

                if (Directory.Exists(product.TokenPath) && !string.IsNullOrWhiteSpace(product.Code))
                {
                    // Existing tokens are deleted before any stored token is checked. If the
                    // stored folder has no valid token, the product's token folder ends up with no
                    // .token files.
                    CleanLocalTokens(product.TokenPath);

                    // read all the tokens in the stored directory, and find valid ones
                    string strStoredTokenDirectory = localDirectory + "\\" + machineRef.MachineID + "\\" + product.Code;
                    // Any exception, such as a missing stored folder or a failed copy, silently
                    // ends copying for this product. Tokens already deleted stay deleted.
                    try
                    {
                        foreach (var itr in dirIterator.Execute(strStoredTokenDirectory, DirectoryIterator.FileType.File, @"*.token", false))
                        {
                            // itr.Name is used as the full path of the stored file.
                            ExecutionToken token = ExecutionToken.FromFile(itr.Name);
                            // A token that fails to parse or fails IsValid is not copied.
                            if (token != null && token.IsValid())
                            {
                                // stored token is valid, simply copy that version in
                                string strUserTokenPath = product.TokenPath + "\\" + Path.GetFileName(itr.Name);
                                // Keeps the stored file name and overwrites any file of the same
                                // name in the token folder.
                                File.Copy(itr.Name, strUserTokenPath, true);
                            }
                        }
                    }
                    catch  // unauthorised etc
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only *.token files directly in this folder, since EnumerateFiles defaults to the
        /// top directory. Any failure stops the deletion quietly and leaves the remaining files in
        /// place.
        /// </summary>
        private void CleanLocalTokens(string tokenPathDest)
        {
            // simply remove the tokens that already exist and replace with the ones we have
            try
            {
                foreach (var eachFile in Directory.EnumerateFiles(tokenPathDest, "*.token"))
                {
                    File.Delete(eachFile);
                }
            }
            catch
            {
            }
        }
    }
    #endregion

    #region LocalStore
    class LocalStoreParams
    {
        public string ProgramFilesDirectory { get; set; }
        public string ProgramDataDirectory { get; set; }
        public string UserDataDirectory { get; set; }
        public string CompanyName { get; set; }
        public string LocalDirectory { get; set; }
    }

    public class LocalStoreResult
    {
        public MachineRefEntity LocalMachine { get; set; }
    }

    class LocalStoreAction : IAsynAction<LocalStoreParams, LocalStoreResult>
    {
        public void Initialise(Monitor<LocalStoreParams, LocalStoreResult> monitor)
        {
        }

        /// <summary>
        /// Runs the same four scan steps as LocalScanAction, but with allLicenses false. Only
        /// licences reporting IsFull are kept, and a product with none gets no Code and is then
        /// dropped by CleanUp. The order is required: ScanProductInstalls creates the record,
        /// ScanProductLicenses sets Code, and CleanUp must run last to remove products that have no
        /// Code.
        /// </summary>
        public void Execute(Monitor<LocalStoreParams, LocalStoreResult> monitor)
        {
            MachineRefEntity machineRef = null;

            // Null values are left out of the file. Products, Licenses and Tokens are getter-only
            // properties on the model classes.
            OutputOptions saveOptions = new OutputOptions()
            {
                UseExtensions = false,
                UseFastGuid = false,
                SerializeNullValues = false,
                ShowReadOnlyProperties = true
            };

            monitor.SetMessageTemplate("Starting task");

            if (Directory.Exists(monitor.Parameter.ProgramFilesDirectory) && 
                Directory.Exists(monitor.Parameter.ProgramDataDirectory) && 
                Directory.Exists(monitor.Parameter.UserDataDirectory))
            {
                machineRef = ScanOperation.ScanProductInstalls(monitor, monitor.Parameter.ProgramFilesDirectory, monitor.Parameter.CompanyName);
                ScanOperation.ScanProductLicenses(monitor, machineRef, monitor.Parameter.ProgramDataDirectory, monitor.Parameter.CompanyName, false);
                ScanOperation.ScanLocalTokens(monitor, machineRef, monitor.Parameter.UserDataDirectory, monitor.Parameter.CompanyName);
                ScanOperation.CleanUp(machineRef);
            }
            // If any of the three directories is missing, machineRef stays null, nothing is
            // written and the result carries a null LocalMachine.
            if (machineRef != null)
            {
                using (StreamWriter sw = new StreamWriter(MakeMachineDataFilePath(monitor.Parameter.LocalDirectory, machineRef)))
                {
                    JSON.EncodeToFormated<MachineRefEntity>(machineRef, sw, saveOptions);
                }
            }

            monitor.SetMessageTemplate("Done");
            monitor.Result = new LocalStoreResult()
            {
                LocalMachine = machineRef,
            };
        }

        public void Abandon()
        {
        }

        /// <summary>
        /// Creates &lt;directoryTarget&gt;\&lt;MachineID&gt; if needed so the StreamWriter can open
        /// the file there. StreamWriter overwrites an existing Data.json.
        /// </summary>
        private string MakeMachineDataFilePath(string directoryTarget, MachineRefEntity machineRef)
        {
            string strDirectory = Path.Combine(directoryTarget, machineRef.MachineID);
            Directory.CreateDirectory(strDirectory);
            return strDirectory + Path.DirectorySeparatorChar + "Data.json";
        }
    }
    #endregion

    #region StoredLoad
    class StoredLoadParams
    {
        public string LocalDirectory { get; set; }
    }

    public class StoredLoadResult
    {
        public List<MachineRefEntity> LocalMachines { get; set; }
    }

    class StoredLoadAction : IAsynAction<StoredLoadParams, StoredLoadResult>
    {
        public void Initialise(Monitor<StoredLoadParams, StoredLoadResult> monitor)
        {
        }

        /// <summary>
        /// If the monitor stops during ScanMachines, the partial list is still returned.
        /// ScanStoredTokens then returns at its first product check.
        /// </summary>
        public void Execute(Monitor<StoredLoadParams, StoredLoadResult> monitor)
        {
            List<MachineRefEntity> machines = null;

            monitor.SetMessageTemplate("Starting task");

            machines = ScanMachines(monitor, monitor.Parameter.LocalDirectory);

            foreach (MachineRefEntity machineRef in machines)
            {
                ScanStoredTokens(monitor, machineRef, monitor.Parameter.LocalDirectory);
            }

            monitor.SetMessageTemplate("Done");
            monitor.Result = new StoredLoadResult()
            {
                LocalMachines = machines,
            };
        }

        public void Abandon()
        {
        }

        /// <summary>
        /// Decodes each Data.json found into a machine record. Files written by LocalStoreAction
        /// sit at &lt;directoryToScan&gt;\&lt;MachineID&gt;\Data.json, one level below the folder
        /// passed here. Read and decode errors are not caught in this method.
        /// </summary>
        private List<MachineRefEntity> ScanMachines(IMonitor monitor, string directoryToScan)
        {
            List<MachineRefEntity> machines = new List<MachineRefEntity>();
            var dirIterator = new DirectoryIterator();
            foreach (var itr in dirIterator.Execute(directoryToScan, DirectoryIterator.FileType.File, @"Data.json", true))
            {
                if (!monitor.Running)
                {
                    break;
                }

                MachineRefEntity machineRef;
                using (StreamReader sr = new StreamReader(itr.Name))
                {
                    machineRef = JSON.DecodeFrom<MachineRefEntity>(sr);
                }
                machines.Add(machineRef);
            }

            return machines;
        }

        /// <summary>
        /// Skips products with a blank Code. Unlike StoredApplyAction, it lists tokens whether or
        /// not they pass IsValid; only files that FromFile returns null for are left out.
        /// </summary>
        private void ScanStoredTokens(IMonitor monitor, MachineRefEntity machineRef, string localDirectory)
        {
            DirectoryIterator dirIterator = new DirectoryIterator();

            foreach (var product in machineRef.Products)
            {
                if (!monitor.Running)
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(product.Code))
                {
                    // Built from the MachineID read from the file, not from the folder the file
                    // was found in.
                    string strStoredTokenDirectory = localDirectory + "\\" + machineRef.MachineID + "\\" + product.Code;
                    try
                    {
                        foreach (var itr in dirIterator.Execute(strStoredTokenDirectory, DirectoryIterator.FileType.File, @"*.token", false))
                        {
                            ExecutionToken token = ExecutionToken.FromFile(itr.Name);
                            if (token != null)
                            {
                                TokenRefEntity tokenRef = new TokenRefEntity()
                                {
                                    TokenID = token.ID,
                                    Name = token.ToString(),
                                    Path = itr.Name
                                };
                                product.Tokens.Add(tokenRef);
                            }
                        }
                    }
                    catch  // unauthorised etc
                    {
                    }
                }
            }
        }
    }
    #endregion

    #region LocalScan
    class LocalScanParams
    {
        public string ProgramFilesDirectory { get; set; }
        public string ProgramDataDirectory { get; set; }
        public string UserDataDirectory { get; set; }
        public string CompanyName { get; set; }
    }

    public class LocalScanResult
    {
        public MachineRefEntity LocalMachine { get; set; }
    }

    class LocalScanAction : IAsynAction<LocalScanParams, LocalScanResult>
    {
        public void Initialise(Monitor<LocalScanParams, LocalScanResult> monitor)
        {
        }

        /// <summary>
        /// Passes allLicenses true, so every parsable licence is listed and sets Code, whereas
        /// LocalStoreAction keeps only full licences. The result is not saved.
        /// </summary>
        public void Execute(Monitor<LocalScanParams, LocalScanResult> monitor)
        {
            MachineRefEntity machineRef = null;

            monitor.SetMessageTemplate("Starting task");

            if (Directory.Exists(monitor.Parameter.ProgramFilesDirectory) && 
                Directory.Exists(monitor.Parameter.ProgramDataDirectory) && 
                Directory.Exists(monitor.Parameter.UserDataDirectory))
            {
                machineRef = ScanOperation.ScanProductInstalls(monitor, monitor.Parameter.ProgramFilesDirectory, monitor.Parameter.CompanyName);
                ScanOperation.ScanProductLicenses(monitor, machineRef, monitor.Parameter.ProgramDataDirectory, monitor.Parameter.CompanyName, true);
                ScanOperation.ScanLocalTokens(monitor, machineRef, monitor.Parameter.UserDataDirectory, monitor.Parameter.CompanyName);
                ScanOperation.CleanUp(machineRef);
            }

            monitor.SetMessageTemplate("Done");
            monitor.Result = new LocalScanResult()
            {
                LocalMachine = machineRef,
            };
        }

        public void Abandon()
        {
        }
    }
    #endregion
}
