// Stand-in for NEST.JsonNetSerializer, which NuGet doesn't serve here: documents are (de)serialized with
// Newtonsoft.Json as NEST 6 did, with camel-case names and nulls left out, so dynamic sources are JObjects.
using Elasticsearch.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Nest.JsonNetSerializer
{
    public class JsonNetSerializer : IElasticsearchSerializer
    {
        /// <summary>
        /// The source serializer factory that every ConnectionSettings of the project is built with.
        /// </summary>
        public static readonly ConnectionSettings.SourceSerializerFactory Default = (builtin, settings) => new JsonNetSerializer();

        private static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>
        /// Naming and null handling are fixed here, and the built-in serializer and connection
        /// settings passed to Default are ignored, whereas NEST's JsonNetSerializer is built from
        /// both.
        /// </summary>
        private readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        });

        public object Deserialize(Type type, Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream, Utf8)))
                return serializer.Deserialize(reader, type);
        }

        public T Deserialize<T>(Stream stream) => (T)Deserialize(typeof(T), stream);

        public Task<object> DeserializeAsync(Type type, Stream stream, CancellationToken cancellationToken = default) =>
            Task.FromResult(Deserialize(type, stream));

        public Task<T> DeserializeAsync<T>(Stream stream, CancellationToken cancellationToken = default) =>
            Task.FromResult(Deserialize<T>(stream));

        public void Serialize<T>(T data, Stream stream, SerializationFormatting formatting = SerializationFormatting.None)
        {
            using (var writer = new JsonTextWriter(new StreamWriter(stream, Utf8, 1024, true)))
            {
                writer.Formatting = formatting == SerializationFormatting.Indented ? Formatting.Indented : Formatting.None;
                serializer.Serialize(writer, data);
            }
        }

        public Task SerializeAsync<T>(T data, Stream stream, SerializationFormatting formatting = SerializationFormatting.None, CancellationToken cancellationToken = default)
        {
            Serialize(data, stream, formatting);
            return Task.CompletedTask;
        }
    }
}
