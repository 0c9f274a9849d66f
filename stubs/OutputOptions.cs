// Stand-in for the WelmeLio framework: how JSON.EncodeToFormated writes. Only SerializeNullValues
// changes the output; the other flags ask for what Json.NET writes anyway.
namespace WelmeLio.Core.Text.Serialisation.JSON.Output
{
    public class OutputOptions
    {
        public bool UseExtensions { get; set; }

        public bool UseFastGuid { get; set; }

        public bool SerializeNullValues { get; set; }

        public bool ShowReadOnlyProperties { get; set; }
    }
}
