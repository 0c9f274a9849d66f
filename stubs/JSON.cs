using System.IO;
using Newtonsoft.Json;
using WelmeLio.Core.Text.Serialisation.JSON.Output;

// Stand-in for the WelmeLio framework: JSON reading and writing, handed on to Json.NET.
namespace WelmeLio.Core.Text.Serialisation.JSON
{
    public static class JSON
    {
        /// <summary>
        /// Reads one value; lists without a setter are filled in place.
        /// </summary>
        public static T DecodeFrom<T>(TextReader reader)
        {
            return (T)JsonSerializer.CreateDefault().Deserialize(reader, typeof(T));
        }

        /// <summary>
        /// Writes the value indented, leaving nulls out unless SerializeNullValues is set.
        /// </summary>
        public static void EncodeToFormated<T>(T value, TextWriter writer, OutputOptions options)
        {
            JsonSerializer serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                NullValueHandling = options.SerializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore
            });
            serializer.Serialize(writer, value, typeof(T));
        }
    }
}
