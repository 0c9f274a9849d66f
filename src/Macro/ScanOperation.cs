/*
 * Builds and post-processes the in-memory record of licensed products on this machine.
 * ScanProductInstalls creates the MachineRefEntity from executables under the company's program
 * folder. ScanProductLicenses and ScanLocalTokens then fill each product's licences, Code and
 * token path from per-product folders named after the product, and CleanUp drops products left
 * with no Code, so callers must keep that order. MakeLicenseCheckCommands turns the finished
 * record into one request per licensed product, and StoreToken saves a token certificate into the
 * local store layout that the stored-token scans read back.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using WelmeLio.Core.Architecture.Interface;
using WelmeLio.Core.IO.Bulk;
using WelmeLio.ApplicationCore.Boot;
using WelmeLio.ApplicationCore.Boot.Local;
using WelmeLio.ApplicationCore.Boot.Product.Licensing;
using WelmeLio.Internal.Descriptor.API.Model.OnlineV1;
using LicenceTool.Engine.Model;

namespace LicenceTool.Engine.Macro
{
    public static class ScanOperation
    {
        /// <summary>
        /// Products are keyed by their cleaned ProductName, so several executables from one product
        /// collapse into one entry, and the first one met sets InstallPath and Version. The record
        /// always gets this machine's ID and name, even when the company folder is missing and
        /// Products stays empty.
        /// </summary>
        public static MachineRefEntity ScanProductInstalls(IMonitor monitor, string programFilesDirectory, string companyName)
        {
            string programFilesDir = programFilesDirectory + "\\" + companyName;

            MachineRefEntity machineRef = new MachineRefEntity()
            {
                MachineID = MachineID.Local.ID,
                Name = System.Environment.MachineName,
            };

            // prerequisite, if that path generation failed, the directory will not exist .. this will skip that machine
            if (Directory.Exists(programFilesDir))
            {
                var dirIterator = new DirectoryIterator();
                foreach (var itr in dirIterator.Execute(programFilesDir, DirectoryIterator.FileType.File, @"*.exe", true))
                {
                    if (!monitor.Running)
                    {
                        break;
                    }

                    // An executable with no ProductName, or one made only of stripped characters,
                    // gives an empty name and is ignored.
                    string sProductName = GetProductName(itr.Name);
                    if (!string.IsNullOrEmpty(sProductName))
                    {
                        // already found this product?
                        var existingProduct = machineRef.Products.FirstOrDefault(prod => prod.Name == sProductName);
                        if (existingProduct == null)
                        {
                            ProductRefEntity productRef = new ProductRefEntity()
                            {
                                Name = sProductName,
                                InstallPath = Path.GetDirectoryName(itr.Name),
                                Version = GetProductVersion(itr.Name)
                            };
                            machineRef.Products.Add(productRef);
                        }
                    }
                }
            }

            return machineRef;
        }

        /// <summary>
        /// Each product's licences come from
        /// &lt;programDataDirectory&gt;\&lt;companyName&gt;\&lt;product name&gt;. Every accepted
        /// licence overwrites Code and LicensePath, so with several licences the last one found
        /// wins. Returns the same record it was given.
        /// </summary>
        public static MachineRefEntity ScanProductLicenses(IMonitor monitor, MachineRefEntity machineRef, 
            string programDataDirectory, string companyName, bool allLicenses)
        {
            DirectoryIterator dirIterator = new DirectoryIterator();

            // find all license files
            foreach (var product in machineRef.Products)
            {
                if (!monitor.Running)
                {
                    break;
                }

                string progDataDir = MakeProductDataPath(programDataDirectory, companyName, product);
                // An error from the iterator or from License.FromFile skips only the rest of that
                // product's files; the loop goes on with the next product.
                try
                {
                    foreach (var itr in dirIterator.Execute(progDataDir, DirectoryIterator.FileType.File, @"*.license", true))
                    {
                        License license = License.FromFile(itr.Name);
                        if (license != null)
                        {
                            // allow a full, final license, if that is all that is required
                            if (allLicenses || license.IsFull())
                            {
                                product.Code = license.ProductCode;
                                product.LicensePath = Path.GetDirectoryName(itr.Name);
                                LicenseRefEntity licenseRef = new LicenseRefEntity()
                                {
                                    LicenseID = license.ID,
                                    Name = license.ToString(),
                                    Path = itr.Name
                                };
                                product.Licenses.Add(licenseRef);
                            }
                        }
                    }
                }
                catch // unauthorised etc
                {
                }
            }

            return machineRef;
        }

        /// <summary>
        /// TokenPath is first set to the default
        /// &lt;userData&gt;\&lt;company&gt;\&lt;product&gt;\Token, so it has a value even when no
        /// token is found. It is then replaced by the folder of each parsed token, with the last
        /// one winning. StoredApplyAction later copies tokens into this path.
        /// </summary>
        public static void ScanLocalTokens(IMonitor monitor, MachineRefEntity machineRef, string userDataDirectory, string companyName)
        {
            DirectoryIterator dirIterator = new DirectoryIterator();

            foreach (var product in machineRef.Products)
            {
                if (!monitor.Running)
                {
                    return;
                }

                try
                {
                    string userDataDir = MakeUserDataPath(userDataDirectory, companyName, product);
                    product.TokenPath = userDataDir + "\\Token";
                    foreach (var itr in dirIterator.Execute(userDataDir, DirectoryIterator.FileType.File, @"*.token", true))
                    {
                        ExecutionToken token = ExecutionToken.FromFile(itr.Name);
                        if (token != null)
                        {
                            product.TokenPath = Path.GetDirectoryName(itr.Name);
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
                catch // unauthorised etc
                {
                }
            }
        }

        /// <summary>
        /// Removes products with a null or empty Code in place. index advances only when nothing is
        /// removed, because RemoveAt shifts later items down. For example, Codes [null, "A", ""]
        /// remove index 0, keep "A" at index 0, then remove "" at index 1, leaving ["A"].
        /// </summary>
        public static void CleanUp(MachineRefEntity machineRef)
        {
            // clean empties
            int index = 0;
            while (index < machineRef.Products.Count)
            {
                if (string.IsNullOrEmpty(machineRef.Products[index].Code))
                {
                    machineRef.Products.RemoveAt(index);
                }
                else
                {
                    index += 1;
                }
            }
        }

        /// <summary>
        /// Pairs every product with each of its licence IDs and groups the pairs by product object.
        /// A product with licences L1 and L2 gives one request with LicenseIDs [L1, L2] as GUID
        /// strings, and a product with no licences gives no request. Requests follow the order in
        /// which products first appear.
        /// </summary>
        public static IList<LicenseCheckRequest> MakeLicenseCheckCommands(MachineRefEntity machineRef)
        {
            // main loop, for all products found on the system
            return (from pair in (from product in machineRef.Products
                                  from license in product.Licenses
                                  select new
                                  {
                                      product,
                                      license.LicenseID
                                  })
                    group pair by pair.product into grp
                    select new LicenseCheckRequest()
                    {
                        MachineID = machineRef.MachineID,
                        ProductCode = grp.Key.Code,
                        LicenseIDs = (from pair in grp
                                      select pair.LicenseID.ToString()).ToArray(),
                        CurrentVersion = grp.Key.Version
                    }).ToList();
        }

        /// <summary>
        /// Saves to &lt;localDirectory&gt;\&lt;token
        /// ComputerID&gt;\&lt;productCode&gt;\&lt;DateIssued as yyyy-MM-dd&gt;.token and returns
        /// that path. Returns an empty string when FromCertificate gives null. Two tokens issued on
        /// the same day for one product map to the same file name.
        /// </summary>
        public static string StoreToken(string localDirectory, string productCode, string tokenCertificate)
        {
            ExecutionToken token = ExecutionToken.FromCertificate(tokenCertificate, true);
            string strFilename = string.Empty;
            if (token != null)
            {
                string strDirectory = localDirectory + "\\" + token.ComputerID + "\\" + productCode;
                Directory.CreateDirectory(strDirectory);
                strFilename = string.Format("{0}\\{1:yyyy-MM-dd}.token", strDirectory, token.DateIssued);
                token.SaveAs(strFilename);
            }

            return strFilename;
        }

        private static string MakeProductDataPath(string programDataDirectory, string companyName, ProductRefEntity productRef)
        {
            return programDataDirectory + "\\" + companyName + "\\" + productRef.Name;
        }

        private static string MakeUserDataPath(string userDataDirectory, string companyName, ProductRefEntity productRef)
        {
            return userDataDirectory + "\\" + companyName + "\\" + productRef.Name;
        }

        /// <summary>
        /// Returns an empty string when the file no longer exists, and ScanProductInstalls then
        /// skips it.
        /// </summary>
        private static string GetProductName(string exeFilePath)
        {
            if (File.Exists(exeFilePath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(exeFilePath);
                return CleanNameForPath(versionInfo.ProductName);
            }
            return string.Empty;
        }

        private static string GetProductVersion(string exeFilePath)
        {
            if (File.Exists(exeFilePath))
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(exeFilePath);
                return versionInfo.ProductVersion;
            }
            return string.Empty;
        }

        /// <summary>
        /// Keeps only ASCII letters, digits and spaces; the result also names the product folders
        /// in MakeProductDataPath and MakeUserDataPath. For example, "Sample Tool™ v2.0" becomes
        /// "Sample Tool v20".
        /// </summary>
        private static string CleanNameForPath(string strName)
        {
            if (string.IsNullOrEmpty(strName))
            {
                return string.Empty;
            }

            return Regex.Replace(strName, @"[^A-Za-z0-9 ]", string.Empty);
        }
    }
}
