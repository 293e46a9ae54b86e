namespace MateLuncher.Data.UClass
{
    /// <summary>
    /// 需要设置的IP模型，一般由UClass设置
    /// </summary>
    public class UClassIPModel
    {
        /// <summary>
        /// 本机串名
        /// </summary>
        public string OwnIP { get; set; }

        /// <summary>
        /// 绑定的串名
        /// </summary>
        public string SubIP { get; set; }

        /// <summary>
        /// 是否是必须设置
        /// </summary>
        public bool IsSetting { get; set; }

       
    }
}
