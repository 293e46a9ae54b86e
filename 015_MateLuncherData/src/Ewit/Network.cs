/*
 * Holds one network port's ip, mask and gateway as plain strings.
 */
namespace MateLuncher.Data.Ewit
{
    /// <summary>
    /// 网口数据
    /// </summary>
    public class Network
    {
        public string ip { get; set; }

        public string mask { get; set; }

        public string gateway { get; set; }
    }
}
