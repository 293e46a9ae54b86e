/*
 * Builds telemetry records and hands them to UploadDotDataInterface.GenerateDotModelData. The
 * overload without a Guid checks GlobalConfig.IsJoinExperience before anything is built, so a
 * record from it is sent only while the user has joined the experience plan. The Guid overload
 * fills a DotModel with the user, device, software type and version, and turns the extra
 * parameters into a LoginType or a comma-joined State string. SendSystemInfo waits ten seconds on
 * a background task, then sends one record per screen, DPI and platform value, each through the
 * consent-checked overload.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Constant.Tasks;
using Com.Zenvelin.Model;
using Com.Zenvelin.Utils;
using System;
using System.Threading.Tasks;

namespace Com.Zenvelin {
    public static class GernerMethod
    {
        /// <summary>
        /// Nullable so the first call always differs from the config value (null != true or false)
        /// and takes the branch; after that the opt-out message is logged only when the flag
        /// changes to false.
        /// </summary>
        static bool? userIsJoinExp;
        public static void SendDotModel(DotOperaType operaType, params object[] paras)
        {
            if (userIsJoinExp != GlobalConfig.IsJoinExperience )
            {
                userIsJoinExp = GlobalConfig.IsJoinExperience;
                if(!GlobalConfig.IsJoinExperience)
                {
                    LogUtil.Log.Info("用户关闭了参加体验计划，根据隐私政策不进行埋点上传了");
                }
            }
            //仅用户同意体验计划后才进行埋点
            if (GlobalConfig.IsJoinExperience) {
                // Passing Guid.Empty selects the Guid overload and makes it leave OperaId null.
                SendDotModel(operaType, Guid.Empty, paras);
            }
        }

        public static void SendDotModel(DotOperaType operaType, Guid operaId, params object[] paras)
        {
            try
            {
                string iDesk = (operaId == Guid.Empty) ? null : operaId.ToString();
                // Falls back to -1 when no UserId is stored; the cast expects a boxed long, and
                // any exception lands in the catch below.
                long UserId = (long)GlobalConfig.GetParams("UserId", -1L);

                // Eqtype is 1 only when IsScreen is true; false or null both give 2.
                DotModel baseDot = new DotModel
                {
                    UserId = UserId,
                    Eqtype = GlobalConfig.IsScreen == true ? 1 : 2,
                    EqtypeId = Constants.PlatformInfo?.DeviceId,
                    Version = "1",
                    SoftType = 1,//0-未知 1-极简白板 2-极简PPT 3-海拔仪
                    OperaType = operaType,
                    AppVersion = Constants.ProductVersion,
                    EnvirType = Constants.EnvirType,
                    OperaId = iDesk
                };

                // These checks run in order and the last match wins, so a Document window gives
                // SoftType 4 even when IsPPT or IsAltimeter is set.
                if (Constants.IsPPT)
                {
                    baseDot.SoftType = 2;
                }
                if (Constants.IsAltimeter)
                {
                    baseDot.SoftType = 3;
                }
                if (GlobalConfig.CurrentActivateWindowTypeForDot== "Document")
                {
                    baseDot.SoftType = 4;
                }
                #region 设置State信息
                // For BgnLogin only the first parameter is used, cast to LoginType; any further
                // parameters are ignored.
                if (operaType == DotOperaType.BgnLogin) {
                    if (paras.Length != 0) {
                        baseDot.LoginType = (LoginType)paras[0];
                    }
                } else {
                    // Null items are skipped and the trailing comma trimmed, e.g. (3, null, "a")
                    // gives "3,a"; a single null gives State "", while no parameters leave State
                    // unset.
                    if (paras.Length != 0) {
                        string state = "";
                        foreach (object item in paras) {
                            if (item != null) {
                                state += item.ToString();
                                state += ",";
                            }
                        }
                        baseDot.State = state.TrimEnd(',');
                    }
                }
                #endregion
                SendDotModel(baseDot);
            }
            catch (System.Exception ex)
            {
                // Only the stack trace is logged and the exception is not rethrown, so callers
                // never see a failed record.
                LogUtil.Log.Error("SendDotModel Error: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// No consent check happens here; that check lives only in the first overload.
        /// </summary>
        public static void SendDotModel(DotModel baseDot) {
            UploadDotDataInterface.GenerateDotModelData(baseDot);
        }

        /// <summary>
        /// 发送系统数据
        /// </summary>
        public static void SendSystemInfo() { 
            // The ten-second sleep blocks a pool thread before the first record is sent.
            Task.Run(() => { 
                System.Threading.Thread.Sleep(10000);
                SendDotModel(DotOperaType.IsZenvelin, QueryDeviceTask.Query.IsZenvelin());
                SendDotModel(DotOperaType.IsZenvelinCloudOPS, QueryDeviceTask.Query.IsCloudOPS());
                SendDotModel(DotOperaType.Resolution, string.Format("{0}*{1}", DpiUtil.ScreenSize.Width, DpiUtil.ScreenSize.Height));
                var scale = DpiUtil.GetDpiScale();
                // The "P" format multiplies by 100 and adds a percent sign, e.g. 1.25 becomes
                // 125.00 % under the invariant culture.
                SendDotModel(DotOperaType.DPI, scale.X.ToString("P"));
                SendDotModel(DotOperaType.FPS, DpiUtil.FPS);
                // Without platform info only the Zenvelin, cloud, resolution, DPI and FPS records
                // are sent.
                if (Constants.PlatformInfo == null) {
                    return;
                }
                SendDotModel(DotOperaType.SystemVersion, Constants.PlatformInfo?.Caption);
                SendDotModel(DotOperaType.MacAddress, Constants.PlatformInfo?.MacAddress);
                SendDotModel(DotOperaType.SerialNumber, Constants.PlatformInfo?.SerialNumber);
                SendDotModel(DotOperaType.UUID, Constants.PlatformInfo?.UUID);
                SendDotModel(DotOperaType.BIOSSerialNumber, Constants.PlatformInfo?.BIOSSerialNumber);
                SendDotModel(DotOperaType.BaseBoardSerailNumber, Constants.PlatformInfo?.BaseBoardSerialNumber);
                SendDotModel(DotOperaType.OSArchitecture, Constants.PlatformInfo?.OSArchitecture);
                SendDotModel(DotOperaType.OSVersion, Constants.PlatformInfo?.Version);
                SendDotModel(DotOperaType.SystemMode, Constants.PlatformInfo?.Name);
                SendDotModel(DotOperaType.Organization, Constants.PlatformInfo?.Organization);
                SendDotModel(DotOperaType.UserName, Constants.PlatformInfo?.UserName);
                SendDotModel(DotOperaType.InstallDate, Constants.PlatformInfo?.InstallDate);
                SendDotModel(DotOperaType.Name, Constants.PlatformInfo?.Name);
                SendDotModel(DotOperaType.ProcessorName, Constants.PlatformInfo?.ProcessorName);
                SendDotModel(DotOperaType.NumberOfCores, Constants.PlatformInfo?.NumberOfCores);
                SendDotModel(DotOperaType.VideoControllerName, Constants.PlatformInfo?.VideoControllerName);
                SendDotModel(DotOperaType.TotalPhysicalMemory, Constants.PlatformInfo?.TotalPhysicalMemory);
                SendDotModel(DotOperaType.PhysicalMemoryCapacity, Constants.PlatformInfo?.PhysicalMemoryCapacity);
                SendDotModel(DotOperaType.DiskDriveSize, Constants.PlatformInfo?.DiskDriveSize);
                SendDotModel(DotOperaType.DiskDriveModel, Constants.PlatformInfo?.DiskDriveModel);
                // OpsSn is sent only when non-empty; the fields above are sent even when null,
                // giving a record with State "".
                if (!string.IsNullOrEmpty(Constants.PlatformInfo.OpsSn)) {
                    SendDotModel(DotOperaType.OpsSn, Constants.PlatformInfo?.OpsSn);
                }
            });
        }
    }
}
