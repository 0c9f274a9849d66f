/*
 * Runs the engine job named by the first argument with the remaining arguments, waits on its
 * tracker through Ended, and prints the machine snapshot through PrintMachine. The exit code is 0
 * when the job finished, 1 when it ended with an error (already printed) and 2 when the verb or
 * argument count matches no line of Usage. Only token runs in the calling thread: it reads a
 * certificate file and prints the path it was stored at.
 */
using System;
using System.IO;
using WelmeLio.Core.Architecture.Interface;
using WelmeLio.Internal.Descriptor.API.Model.OnlineV1;
using LicenceTool.Engine.Actions;
using LicenceTool.Engine.Macro;
using LicenceTool.Engine.Model;

namespace LicenceTool.Example
{
    /// <summary>
    /// Runs one job of the engine a verb, as its caller starts it, and prints what came back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Each verb needs exactly one argument per placeholder plus the verb itself, so scan, with
        /// four placeholders, is matched only when args.Length is 5.
        /// </summary>
        private const string Usage =
            "usage:\n" +
            "  scan  <programFiles> <programData> <userData> <company>\n" +
            "  store <programFiles> <programData> <userData> <company> <store>\n" +
            "  load  <store>\n" +
            "  apply <store>\n" +
            "  token <store> <productCode> <certificateFile>";

        public static int Main(string[] args)
        {
            // With no arguments the verb is empty, matches no branch and falls through to Usage
            // with exit code 2.
            string verb = args.Length > 0 ? args[0] : string.Empty;
            if (verb == "scan" && args.Length == 5)
            {
                // The completion callback is null because the tracker is waited on directly
                // instead.
                ITracker<LocalScanResult> tracker = AsyncExchange.StartLocalScan(args[1], args[2], args[3], args[4], null);
                if (!Ended(tracker))
                {
                    return 1;
                }
                // Result is read only after Ended has confirmed that no error ended the job.
                MachineRefEntity machine = tracker.Result.LocalMachine;
                PrintMachine(machine);
                // For a null machine PrintMachine has already said so, and no licence check
                // requests are built.
                if (machine != null)
                {
                    foreach (LicenseCheckRequest request in ScanOperation.MakeLicenseCheckCommands(machine))
                    {
                        // LicenseIDs are joined with single spaces, so two licences print as "id1
                        // id2".
                        Console.WriteLine("licence check: product {0}, licences {1}, version {2}",
                            request.ProductCode, string.Join(" ", request.LicenseIDs), request.CurrentVersion);
                    }
                }
            }
            else if (verb == "store" && args.Length == 6)
            {
                ITracker<LocalStoreResult> tracker = AsyncExchange.StartLocalStore(args[1], args[2], args[3], args[4], args[5], null);
                if (!Ended(tracker))
                {
                    return 1;
                }
                PrintMachine(tracker.Result.LocalMachine);
            }
            else if (verb == "load" && args.Length == 2)
            {
                ITracker<StoredLoadResult> tracker = AsyncExchange.StartStoredLoad(args[1], null);
                if (!Ended(tracker))
                {
                    return 1;
                }
                // An empty list prints this line and the loop below runs zero times.
                if (tracker.Result.LocalMachines.Count == 0)
                {
                    Console.WriteLine("no stored machine");
                }
                foreach (MachineRefEntity machine in tracker.Result.LocalMachines)
                {
                    PrintMachine(machine);
                }
            }
            else if (verb == "apply" && args.Length == 2)
            {
                ITracker<StoredApplyResult> tracker = AsyncExchange.StartStoredApply(args[1], null);
                if (!Ended(tracker))
                {
                    return 1;
                }
                PrintMachine(tracker.Result.LocalMachine);
            }
            else if (verb == "token" && args.Length == 4)
            {
                // StoreToken is expected to return an empty string when no token can be read from
                // the certificate text, and the full path of the written file otherwise.
                string path = ScanOperation.StoreToken(args[1], args[2], File.ReadAllText(args[3]));
                Console.WriteLine(path.Length == 0 ? "the certificate gave no token: nothing was written" : "written: " + path);
            }
            else
            {
                Console.WriteLine(Usage);
                // Exit code 2 keeps a usage mistake apart from a job that failed, which returns 1.
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Waits for the action; false, after printing it, when an error ended it.
        /// </summary>
        private static bool Ended<TResult>(ITracker<TResult> tracker)
        {
            // Wait returns only after the background thread has called End, which comes after any
            // exception has been stored in Error, so Error is complete here.
            tracker.Wait();
            if (tracker.Error != null)
            {
                Console.WriteLine("error: " + tracker.Error.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Prints a machine and, indented beneath it, each product with its folders, licences and
        /// tokens. A null machine is reported as a missing folder, which is how the scan and store
        /// jobs are expected to report one.
        /// </summary>
        private static void PrintMachine(MachineRefEntity machine)
        {
            if (machine == null)
            {
                Console.WriteLine("no machine: a folder does not exist");
                return;
            }
            Console.WriteLine("machine {0} {1}", machine.MachineID, machine.Name);
            foreach (ProductRefEntity product in machine.Products)
            {
                Console.WriteLine("  product {0}, code {1}, version {2}", product.Name, product.Code, product.Version);
                Console.WriteLine("    install {0}\n    licences {1}\n    tokens {2}", product.InstallPath, product.LicensePath, product.TokenPath);
                foreach (LicenseRefEntity licence in product.Licenses)
                {
                    Console.WriteLine("    licence {0} at {1}", licence.Name, licence.Path);
                }
                foreach (TokenRefEntity token in product.Tokens)
                {
                    Console.WriteLine("    token {0} at {1}", token.Name, token.Path);
                }
            }
        }
    }
}
