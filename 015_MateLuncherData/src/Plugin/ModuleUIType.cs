/*
 * UI actions a module can receive; ModuleUIModel writes them by member name, such as "Hide".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Plugin
{
    public enum ModuleUIType
    {
        None,
        DisplayName,
        Enabled,
        DisEnabled,
        Show,
        Hide,
        Collapsed,
        Info
    }

}
