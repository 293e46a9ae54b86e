/*
 * Stores a local user account through BLLBase and supplies display and ordering rules. Name falls
 * back to UserName, and UserName falls back to Phone, so an account with no names still shows
 * something. StrPhone masks the phone and is not stored, while Pwd and Token stay out of JSON but
 * are still table columns. CompareTo orders accounts by LoginTime, most recent first, and IsValid
 * checks the login input.
 */
using Com.Zenvelin.Utils;
using System;

namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo : ModelBase, IComparable
    {
        private string userName;
        /// <summary>
        /// Backing field of Empty, created on first access and then shared. It is a sentinel
        /// account with Id -1.
        /// </summary>
        private static UserInfo empty;

        [Newtonsoft.Json.JsonIgnore]
        public static UserInfo Empty
        {
            get
            {
                if (empty == null)
                {
                    // Every caller gets this same instance, so a change made through one reference
                    // is seen by all.
                    empty = new UserInfo() { Id = -1 };
                }
                return empty;
            }
        }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            get
            {
                // BLLBase.Add and Update read this getter, so an account with no user name is
                // stored with its Phone in the UserName column.
                if (string.IsNullOrEmpty(userName))
                    return Phone;
                return userName;
            }
            set { userName = value; }
        }

        private string name;
        /// <summary>
        /// 昵称
        /// </summary>
        public string Name
        {
            get
            {
                // With name and userName both unset and Phone set, Name returns the Phone.
                if (string.IsNullOrEmpty(name))
                    return UserName;
                return name;
            }
            set { name = value; }
        }
        
        /// <summary>
        /// 手机号
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 别名
        /// </summary>
        [SQLiteIgnore]
        public string StrPhone
        {
            // Masks characters 4 to 7, e.g. "13812345678" becomes "138****5678". A phone shorter
            // than 7 characters gives null, as an empty one does.
            get
            {
                if (string.IsNullOrEmpty(Phone) || Phone.Length < 7)
                {
                    return null;
                }
                // At exactly 7 characters Substring(7) is empty, so "1234567" gives "123****".
                return Phone.Substring(0, 3) + "****" + Phone.Substring(7);
            }
        }

        /// <summary>
        /// 登录时间
        /// </summary>
        public string LoginTime { get; set; }

        private bool isRemember;
        /// <summary>
        /// 记住密码
        /// </summary>
        public bool IsRemember
        {
            get
            {
                return isRemember;
            }
            set
            {
                isRemember = value;
            }
        }

        private bool isAutoLogin;
        /// <summary>
        /// 自动登录
        /// </summary>
        public bool IsAutoLogin
        {
            get
            {
                return isAutoLogin;
            }
            set
            {
                isAutoLogin = value;
            }
        }

        /// <summary>
        /// JsonIgnore alone, with no SQLiteIgnore, so BLLBase still writes the password to its
        /// table column.
        /// </summary>
        private string pwd;
        /// <summary>
        /// 密码
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Pwd
        {
            get
            {
                return pwd;
            }
            set
            {
                pwd = value;
            }
        }


        /// <summary>
        /// Like Pwd, the token is left out of JSON but still written to the table by BLLBase.
        /// </summary>
        private string token;
        /// <summary>
        /// 当前用户 token
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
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

        /// <summary>
        /// The text form is the phone number alone, and is null when Phone is unset.
        /// </summary>
        public override string ToString()
        {
            return Phone;
        }

        /// <summary>
        /// Returns an error message from SR, or "" when the input passes. A blank phone or password
        /// is checked first, then the phone's format through RegularUtil.
        /// </summary>
        public string IsValid()
        {
            if (string.IsNullOrWhiteSpace(Phone) || string.IsNullOrWhiteSpace(Pwd))
            {
                return SR.GetErrValue("Login.LoginInputNull");
            }

            if (!RegularUtil.GetPhoneRegular(Phone))
            {
                return SR.GetErrValue("a_405");
            }

            return "";
        }

        /// <summary>
        /// Sorts the newest LoginTime first, and entries with no LoginTime go last. Two equal times
        /// return 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            var content = obj as UserInfo;
            if (content == null)
            {
                // A null or non-UserInfo argument compares as equal.
                return 0;
            }

            if (String.IsNullOrWhiteSpace(content.LoginTime))
            {
                // When the other account has no time, the two are equal if this one has none
                // either; otherwise this one sorts first.
                return String.IsNullOrWhiteSpace(LoginTime) ? 0 : -1;
            }

            if (String.IsNullOrWhiteSpace(LoginTime))
            {
                return 1;
            }

            // Parsed with Convert.ToDateTime under the current culture. Text that doesn't parse
            // throws FormatException out of CompareTo, and so out of any sort using it.
            var start1 = Convert.ToDateTime(LoginTime);
            var start2 = Convert.ToDateTime(content.LoginTime);
            if (start1 > start2)
            {
                return -1;
            }
            else
            {
                return start1 == start2 ? 0 : 1;
            }
        }
    }
}
