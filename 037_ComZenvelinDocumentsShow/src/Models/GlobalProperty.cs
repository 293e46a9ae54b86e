/*
 * A process-wide singleton, created on the first read of Instance, that holds session state:
 * network status, the logged-in user, a cancel flag, a token and a list of client ids. Only
 * IsNetError and UserInfo raise change notifications through NotifyObject. The other members are
 * plain storage. IsPhoneOnline is derived from Clients rather than stored.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using System.Collections.Generic;
namespace Com.Zenvelin.DocumentsShow.Models
{
    public class GlobalProperty : NotifyObject
    {
        private static GlobalProperty instance = null;
        public static GlobalProperty Instance
        {
            get
            {
                if (instance == null)
                    instance = new GlobalProperty();
                return instance;
            }
        }

        private bool isNetError = false;
        /// <summary>
        /// 网络连接状态
        /// </summary>
        public bool IsNetError
        {
            get
            {
                return isNetError;
            }
            set
            {
                // Notifies only on a real change, so setting false twice raises PropertyChanged at
                // most once.
                if (isNetError != value)
                {
                    isNetError = value;
                    RaisePropertyChanged("IsNetError");
                }
            }
        }

        private UserModel userInfo = null;
        /// <summary>
        /// 登录用户信息
        /// </summary>
        public UserModel UserInfo
        {
            get
            {
                // Never returns null: a null or unset user reads as UserModel.Empty, which is
                // cached in the field.
                if (userInfo == null)
                {
                    userInfo = UserModel.Empty;
                }
                return userInfo;
            }
            set
            {
                // The Constants.UserID write and the notification happen only when the user
                // changes.
                if (userInfo != value)
                {
                    userInfo = value;
                    // UserInfo.Id goes through the getter, so assigning null stores null and then
                    // writes the Id of UserModel.Empty.
                    GlobalConfig.SetParams(Constants.UserID, UserInfo.Id);
                    RaisePropertyChanged("UserInfo");
                }

                // Runs on every assignment, even when the same user is set again, so the "UserId"
                // key is always rewritten.
                GlobalConfig.SetParams("UserId", UserInfo.Id);
            }
        }

        private bool isCancel;

        /// <summary>
        /// 是否被取消
        /// </summary>
        public bool IsCancel
        {
            get { return isCancel; }
            set { isCancel = value; }
        }

        /// <summary>
        /// Derived from the client list each time, e.g. 0 clients gives false and 2 give true. No
        /// change notification is raised when it flips.
        /// </summary>
        public bool IsPhoneOnline
        {
            get
            {
                return Clients.Count > 0;
            }
        }

        public bool IsFirstOpen = true;

        private string token = null;
        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                token = value;
            }
        }

        private List<string> clients = new List<string>();
        /// <summary>
        /// Only the reference is read-only. Callers add and remove ids on the list directly, which
        /// changes IsPhoneOnline.
        /// </summary>
        public List<string> Clients
        {
            get { return clients; }
        }
    }
}
