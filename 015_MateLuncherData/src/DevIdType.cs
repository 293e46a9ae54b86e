/*
 * Names device types by the device-id bytes in DevServiceId, so casting a DEV_ID byte gives the
 * matching member. Broadcast is 1000, which is beyond byte range, so no device byte maps to it.
 */
namespace MateLuncher.Data
{
    public enum DevIdType
    {
        Ewit = DevServiceId.EwitID,
        SCC1000 = DevServiceId.SCC1000ID,
        SCC800 = DevServiceId.SCC800ID,
        /// <summary>
        /// 加速书写加给应用取得host=DevID
        /// </summary>
        AcceleratedWriting = DevServiceId.AcceleratedWritingID,

        /// <summary>
        /// Box服务
        /// </summary>
        SIM1000 = DevServiceId.SIM1000ID,
        BOX100 = DevServiceId.BOX100ID,
        /// <summary>
        /// 控制器服务
        /// </summary>
        SCH = DevServiceId.SCHID,
        Uclass = DevServiceId.UclassID,
        Screen = DevServiceId.ScreenID,
        Query = DevServiceId.QueryID,
        Broadcast = (int)DevServiceId.BroadcastID
    }
}
