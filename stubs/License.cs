using System;
using System.IO;
using Newtonsoft.Json;

// Stand-in for the WelmeLio framework: a product licence read from a .license file, which here is
// JSON holding ID, ProductCode and Kind ("Full", "Trial" and the like). It checks no signature.
namespace WelmeLio.ApplicationCore.Boot.Product.Licensing
{
    public class License
    {
        public Guid ID { get; set; }

        public string ProductCode { get; set; }

        [JsonProperty]
        private string Kind { get; set; }

        /// <summary>
        /// The licence in the file, or null when the file can't be read as one.
        /// </summary>
        public static License FromFile(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<License>(File.ReadAllText(path));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True for a full licence only.
        /// </summary>
        public bool IsFull()
        {
            return Kind == "Full";
        }

        public override string ToString()
        {
            return ProductCode + " " + Kind + " " + ID;
        }
    }
}
