/*
 * Targets a UI module by id with an action type, written as its name, plus free-form content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Plugin
{
    public class ModuleUIModel
    {
        public string ModuleId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ModuleUIType ModuleUIType { get; set; }

        public string Content { get; set; }
    }

}
