/*
 * Account details with display fallbacks: Name falls back to UserName, which in turn falls back to
 * Phone.
 */
namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    public class UserInfoModel
    {
        private string userName;
        private string name;
        private string _headUrl;

        public long Id { get; set; }

        /// <summary>
        /// A null or empty userName yields Phone, which may itself be null.
        /// </summary>
        public string UserName
        {
            get
            {
                if (string.IsNullOrEmpty(userName))
                {
                    return Phone;
                }
                else
                {
                    return userName;
                }
            }
            set
            {
                userName = value;
            }
        }

        public string State { get; set; }

        public string CreateTime { get; set; }

        /// <summary>
        /// Example: name empty, userName null and Phone "123" give "123". A value read back can
        /// differ from the one set, because an empty set value falls through to UserName.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(name))
                {
                    return UserName;
                }
                else
                {
                    return name;
                }
            }
            set
            {
                name = value;
            }
        }

        public string Phone { get; set; }

        public string Email { get; set; }

        public string LoginTime { get; set; }

        public string HeadUrl
        {
            get
            {
                return _headUrl;
            }
            set
            {
                _headUrl = value;
            }
        }
    }
}
