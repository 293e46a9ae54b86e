/*
 * Requests a change to the main window's state; the state is written as its member name and
 * defaults to None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.Common
{
    public class ShowMainModel
    {

        [JsonConverter(typeof(StringEnumConverter))]
        public MainWindowState WindowState { get; set; } = MainWindowState.None;
    }
}
