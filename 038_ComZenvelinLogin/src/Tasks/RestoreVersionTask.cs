/*
 * Version-check task for restore mode, identical to VersionCheckTask except that AutoCheckVersion
 * only logs and skips the startup check.
 */
namespace Com.Zenvelin.Login.Tasks
{
    /// <summary>
    /// 还原模式不做启动检测了
    /// </summary>
    public class RestoreVersionTask : VersionCheckTask
    {

        public RestoreVersionTask() : base()
        {
            
        }

        #region TaskItf
        /// <summary>
        /// 自动检测版本更新
        /// </summary>
        public override void AutoCheckVersion()
        {
            this.Log.Debug("还原模式不做启动检测了");
            return;
        }
        #endregion
        
    }
}
