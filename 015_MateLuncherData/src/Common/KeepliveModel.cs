/*
 * Keepalive payload carrying one long time value; the SIM keepalive model extends it with a window
 * status.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Common
{
    /// <summary>
    /// 保活对象
    /// </summary>
    public class KeepliveModel
    {
        public long time { get; set; }
    }
}
