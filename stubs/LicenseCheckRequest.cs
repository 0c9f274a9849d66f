// Stand-in for the WelmeLio framework: the request of the online licence check. Nothing in this
// project sends it.
namespace WelmeLio.Internal.Descriptor.API.Model.OnlineV1
{
    public class LicenseCheckRequest
    {
        public string MachineID { get; set; }

        public string ProductCode { get; set; }

        public string[] LicenseIDs { get; set; }

        public string CurrentVersion { get; set; }
    }
}
