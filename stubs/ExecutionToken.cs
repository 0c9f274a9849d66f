using System;
using System.IO;
using Newtonsoft.Json;
using WelmeLio.ApplicationCore.Boot.Local;

// Stand-in for the WelmeLio framework: an execution token. Its certificate is JSON holding ID,
// ComputerID, DateIssued and DateExpires; a .token file holds that text as it came. This stand-in
// checks no signature and holds no key.
namespace WelmeLio.ApplicationCore.Boot.Product.Licensing
{
    public class ExecutionToken
    {
        private string _certificate;

        public Guid ID { get; set; }

        public string ComputerID { get; set; }

        public DateTime DateIssued { get; set; }

        [JsonProperty]
        private DateTime DateExpires { get; set; }

        /// <summary>
        /// The token in the certificate; one that can't be read gives null when returnNull is set,
        /// else it throws.
        /// </summary>
        public static ExecutionToken FromCertificate(string certificate, bool returnNull)
        {
            try
            {
                ExecutionToken token = JsonConvert.DeserializeObject<ExecutionToken>(certificate);
                if (token != null)
                {
                    token._certificate = certificate;
                }
                return token;
            }
            catch (Exception) when (returnNull)
            {
                return null;
            }
        }

        /// <summary>
        /// The token in the file, or null when the file can't be read as one.
        /// </summary>
        public static ExecutionToken FromFile(string path)
        {
            try
            {
                return FromCertificate(File.ReadAllText(path), true);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True only for a token issued to this machine that has not expired.
        /// </summary>
        public bool IsValid()
        {
            return ComputerID == MachineID.Local.ID && DateTime.UtcNow < DateExpires.ToUniversalTime();
        }

        /// <summary>
        /// Writes the certificate as it came.
        /// </summary>
        public void SaveAs(string path)
        {
            File.WriteAllText(path, _certificate);
        }

        public override string ToString()
        {
            return "Token " + ID + " issued " + DateIssued.ToString("yyyy-MM-dd");
        }
    }
}
