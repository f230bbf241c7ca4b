/*
 * Maps a JSON document listing CADs and services. Each service carries a type, a CAD id and
 * parameter definitions, and each parameter may list selectable values. Names, labels,
 * descriptions and display names are string-to-string maps. Property names follow the snake_case
 * JSON keys given in the attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Asfalis.Model
{
    public class NgxOption
    {
        [JsonProperty("cad_list")]
        public List<Cad> CadList { get; set; }

        [JsonProperty("service_list")]
        public List<Service> ServiceList { get; set; }

        /// <summary>
        /// One CAD entry: an id, a list of file extensions, two name maps and an output part
        /// extension.
        /// </summary>
        public class Cad
        {
            [JsonProperty("id")]
            public string Id { get; set; }
            [JsonProperty("extension")]
            public List<string> Extension { get; set; }
            [JsonProperty("name")]
            public Dictionary<string, string> Name { get; set; }
            [JsonProperty("internal_name")]
            public Dictionary<string, string> InternalName { get; set; }
            /// <summary>
            /// A single extension string, unlike the Extension list above.
            /// </summary>
            [JsonProperty("output_part_extension")]
            public string OutputPartExtension { get; set; }
        }

        public class Service
        {
            [JsonProperty("id")]
            public string Id { get; set; }
            [JsonProperty("type")]
            public string Type { get; set; }
            [JsonProperty("cad_id")]
            public string CadId { get; set; }
            [JsonProperty("label")]
            public Dictionary<string, string> Label { get; set; }
            [JsonProperty("parameters")]
            public List<Parameter> Parameters { get; set; }

            /// <summary>
            /// Default and ShowByDefault are held as strings, so callers parse them themselves.
            /// </summary>
            public class Parameter
            {
                [JsonProperty("key")]
                public string Key { get; set; }
                [JsonProperty("default")]
                public string Default { get; set; }
                [JsonProperty("description")]
                public Dictionary<string, string> Description { get; set; }
                [JsonProperty("display_name")]
                public Dictionary<string, string> DisplayName { get; set; }
                [JsonProperty("input_type")]
                public string InputType { get; set; }
                [JsonProperty("show_by_default")]
                public string ShowByDefault { get; set; }
                [JsonProperty("type")]
                public string Type { get; set; }
                [JsonProperty("parameter_values")]
                public List<ParameterValue> ParameterValues { get; set; }
            }
            /// <summary>
            /// One selectable value of a parameter, with its display names.
            /// </summary>
            public class ParameterValue
            {
                [JsonProperty("value")]
                public string Value { get; set; }
                [JsonProperty("display_name")]
                public Dictionary<string, string> DisplayName { get; set; }
            }
        }
    }
}
