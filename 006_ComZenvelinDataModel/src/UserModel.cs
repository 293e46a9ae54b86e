/*
 * Models for a signed-in user and the schools, stages, subjects and cloud storage attached to that
 * user. UserModel holds the raw values and derives display text from them: masked names and phone
 * numbers, two-letter avatar text, avatar colour, and storage sizes formatted by StorageInfo.
 * Setters and school changes raise PropertyChanged for the derived properties that depend on them,
 * so bound views refresh. An Id of -1 marks the logged-out state, as in UserModel.Empty, and
 * several getters branch on it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Com.Zenvelin.DataModel
{
    public class SchoolModel
    {
        public long Id { get; set; }
        /// <summary>
        /// 学校名称
        /// </summary>
        public string SchoolName { get; set; }
        /// <summary>
        /// 学校编码
        /// </summary>
        public string SchoolCode { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 是否支持排课排教功能
        /// </summary>
        public bool EnableLeave { get; set; }

        /// <summary>
        /// True only when SchoolCode is exactly "empty"; UserModel.JoinSchool rejects such a
        /// placeholder school.
        /// </summary>
        public bool IsEmpty { get { return SchoolCode == "empty"; } }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Compares Id, SchoolName, SchoolCode, Remark and Address, with case-sensitive string
        /// equality; EnableLeave and IsSelected are ignored, so two schools that differ only there
        /// count as equal. A null argument gives false.
        /// </summary>
        public bool IsEqual(SchoolModel other)
        {
            if (other == null)
            {
                return false;
            }
            if (Id != other.Id)
            {
                return false;
            }
            if (SchoolName != other.SchoolName)
            {
                return false;
            }
            if (SchoolCode != other.SchoolCode)
            {
                return false;
            }
            if (Remark != other.Remark)
            {
                return false;
            }
            if (Address != other.Address)
            {
                return false;
            }
            return true;
        }
    }

    public class Stage
    {
        List<Subject> subjects;
        long stageId;
        string stageName;
        public string StageName { get => stageName; set => stageName = value; }
        public long StageId { get => stageId; set => stageId = value; }
        public List<Subject> Subjects { get => subjects; set => subjects = value; }
        /// <summary>
        /// String.Join in UserModel.StrStage calls this, so the joined text is built from stage
        /// names.
        /// </summary>
        public override string ToString()
        {
            return StageName;
        }
    }

    public class StorageInfo
    {
        long freeStorageSize;
        /// <summary>
        /// Default quota is 1024*1024*1024 = 1,073,741,824 bytes, which ToMaxSizeString shows as
        /// "1GB" until a different value is assigned.
        /// </summary>
        long maxUserStorage = 1024 * 1024 * 1024 * 1L;

        long usedChunkStorageSize;
        long usedFileStorageSize;
        long usedStorageSize;
        long userId;
        public long FreeStorageSize { get => freeStorageSize; set => freeStorageSize = value; }
        public long MaxUserStorage { get => maxUserStorage; set => maxUserStorage = value; }
        public long UsedChunkStorageSize { get => usedChunkStorageSize; set => usedChunkStorageSize = value; }
        public long UsedFileStorageSize { get => usedFileStorageSize; set => usedFileStorageSize = value; }
        public long UsedStorageSize { get => usedStorageSize; set => usedStorageSize = value; }
        public long UserId { get => userId; set => userId = value; }

        /// <summary>
        /// Reports only UsedFileStorageSize, not UsedStorageSize or UsedChunkStorageSize;
        /// UserModel.CloudShowSize shows this text.
        /// </summary>
        public override string ToString()
        {
            return LongToString(UsedFileStorageSize);
        }

        /// <summary>
        /// Picks the unit by threshold: below 1,048,576 bytes gives KB, below 1,073,741,824 gives
        /// MB, otherwise GB. For example 1,572,864 with "F1" is 1.5MB, and 500 is 0.488 KB, shown
        /// as "0.5KB". Negative sizes fall into the KB branch. The decimal separator follows the
        /// current culture.
        /// </summary>
        private static string LongToString(long factSize, string format = "F1")
        {
            string size = "";
            if (factSize < 1024 * 1024)
            {
                size = ((double)factSize / 1024).ToString(format) + "KB";
            }
            else if (factSize >= 1024 * 1024 && factSize < 1024 * 1024 * 1024)
            {
                size = ((double)factSize / 1024 / 1024).ToString(format) + "MB";
            }
            else if (factSize >= 1024 * 1024 * 1024)
            {
                size = ((double)factSize / 1024 / 1024 / 1024).ToString(format) + "GB";
            }

            return size;
        }

        /// <summary>
        /// "F0" drops decimals, so the default quota reads "1GB" and 1.5 GB would read "2GB".
        /// </summary>
        public string ToMaxSizeString()
        {
            return LongToString(MaxUserStorage, "F0");
        }
    }

    public class Subject
    {
        long subjectId;
        string subjectName;
        public string SubjectName { get => subjectName; set => subjectName = value; }
        public long SubjectId { get => subjectId; set => subjectId = value; }

        public override string ToString()
        {
            return SubjectName;
        }
    }

    public class UserModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Shared logged-out instance; HasName is false and the name is shorter than 11 characters,
        /// so Name returns it unchanged.
        /// </summary>
        public static UserModel Empty { get; } = new UserModel { Id = -1, Name = "未登录" };//id 为-1，表示未登录

        long id;
        string userName;
        string headUrl;
        string name;
        bool? isCloudDataEmpty = null;

        /// <summary>
        /// Only IsLogin and HeadUrl are notified here; HeadBgColor, IsNone and IsCloudDataEmpty
        /// also depend on Id but raise nothing.
        /// </summary>
        public long Id { get => id; set { id = value; NotifyPropertyChanged("IsLogin"); NotifyPropertyChanged("HeadUrl"); } }

        [JsonProperty(PropertyName = "UserName", Order = 9)]
        public string UserName
        {
            get
            {
                // Falls back to Phone when no user name is set; Phone defaults to "", so the
                // result is not null unless Phone is set to null.
                if (!String.IsNullOrEmpty(userName))
                {
                    return userName;
                }
                else
                {
                    return Phone;
                }
            }
            set => userName = value;
        }

        /// <summary>
        /// 头像url
        /// </summary>
        [JsonProperty("headerUrl", NullValueHandling = NullValueHandling.Ignore)]
        public string HeadUrl { get => headUrl; set { headUrl = value; NotifyPropertyChanged("HeadUrl"); } }

        public string Name
        {
            get
            {
                // With HasName set, the stored name is returned, or UserName (and so possibly
                // Phone) when it is empty.
                if (HasName)
                {
                    if (!String.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                    else
                    {
                        return UserName;
                    }
                }
                else
                {
                    // Without a real name the value is treated like a phone number: under 11
                    // characters it is returned as-is; otherwise characters 3 to 6 are replaced,
                    // e.g. "13812345678" becomes "138****5678", and anything past index 7 is kept.
                    if (String.IsNullOrEmpty(name) || name.Length < 11)
                    {
                        return name;
                    }
                    else
                    {
                        return name.Substring(0, 3) + "****" + name.Substring(7);
                    }
                }


            }
            set
            {
                name = value; NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Read from the "hasName" JSON key and selects which branch Name and ImgName take.
        /// </summary>
        [JsonProperty("hasName", NullValueHandling = NullValueHandling.Ignore)]
        public bool HasName { get; set; }

        public long Schoolid { get; set; }
        public int Sex { get; set; }
        /// <summary>
        /// Stages joined by spaces; a null list gives null rather than "". Changes to Stages raise
        /// no notification.
        /// </summary>
        public string StrStage
        {
            get
            {
                if (Stages != null)
                {
                    return String.Join(" ", Stages);
                }
                else
                {
                    return null;
                }
            }
        }
        public List<Stage> Stages { get; set; }
        public string StrSubject
        {
            get
            {
                if (Subjects != null)
                {
                    return String.Join(" ", Subjects);
                }
                else
                {
                    return null;
                }
            }
        }
        public List<Subject> Subjects { get; set; }

        [JsonProperty(PropertyName = "Phone", Order = 10)]
        public string Phone { get; set; } = "";//用户手机号

        /// <summary>
        /// Also true for the logged-out user, so NameHead is "" for that user even without a URL.
        /// </summary>
        public bool HasHeadUrl { get => !String.IsNullOrEmpty(HeadUrl) || IsEmpty(); }

        /// <summary>
        /// 名字简写
        /// </summary>
        public string ImgName
        {
            get
            {
                if (HasName)
                {
                    if (!String.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                    else
                    {
                        return UserName;
                    }
                }
                else
                {
                    if (String.IsNullOrEmpty(name) || name.Length < 11)
                    {
                        return name;
                    }
                    else
                    {
                        // Unlike Name, only the tail from index 7 is kept, e.g. "13812345678"
                        // gives "5678".
                        return name.Substring(7);
                    }
                }


            }
        }

        /// <summary>
        /// Last two characters of Name, or the whole name if shorter, e.g. "张三丰" gives "三丰"; a null
        /// Name uses "Test", giving "st". It is "" when the user has a head URL and HasName is
        /// false.
        /// </summary>
        public string NameHead { get => (!HasHeadUrl || HasName) ? (Name == null ? "Test" : Name).Substring(Math.Max((Name == null ? "Test" : Name).Length - 2, 0)) : ""; }


        /// <summary>
        /// Shared by all instances; HeadBgColor indexes it modulo 3, so it needs at least three
        /// entries.
        /// </summary>
        public static List<string> Colors = new List<string>()
        {
            "#00AB47","#5B9BD5","#818CC1"
        };

        public string HeadBgColor
        {
            get
            {
                // C# % keeps the sign of the dividend, so the +3 moves Id -1 to index 2; Id 4
                // gives 7 % 3 = 1.
                int idx = (int)((Id + 3) % 3);
                return Colors[idx];
            }
        }

        public bool IsNone { get => IsEmpty(); }

        StorageInfo storageInfo = new StorageInfo();
        public StorageInfo StorageInfo
        {
            get
            {
                return storageInfo;
            }
            // CloudMaxSize and CloudShowSize derive from this object, so replacing it notifies
            // them too; changing fields of the existing StorageInfo raises nothing.
            set
            {
                storageInfo = value;
                NotifyPropertyChanged("StorageInfo");
                NotifyPropertyChanged("CloudMaxSize");
                NotifyPropertyChanged("CloudShowSize");
            }
        }

        public string CloudMaxSize
        {
            get
            {
                if (StorageInfo != null)
                {
                    return StorageInfo.ToMaxSizeString();
                }
                else
                {
                    // Fallback text for a null StorageInfo, matching the default quota.
                    return "1GB";
                }
            }
        }
        public string CloudShowSize
        {
            get
            {
                if (StorageInfo != null)
                {
                    return StorageInfo.ToString();
                }
                else
                {
                    return "0KB";
                }
            }
        }

        public string StrPhone
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(Phone) && Phone.Length >= 7)
                {
                    // Keeps the first 3 characters and everything from index 7 on, so the middle
                    // four of an 11-digit number become "****". A blank phone, or one shorter than
                    // 7 characters, gives "".
                    return Phone.Substring(0, 3) + "****" + Phone.Substring(7);
                }
                return "";
            }
        }

        public bool? IsCloudDataEmpty
        {
            get
            {
                // Logged-out users always read null, whatever is stored; the setter still stores
                // the value, and it reappears once Id changes from -1.
                return (Id != -1) ? isCloudDataEmpty : null;
            }

            set => isCloudDataEmpty = value;
        }

        public bool IsLogin { get => !IsEmpty(); }

        /// <summary>
        /// 是否已选择把PPT上传到云端(PPT横幅的提示据此选择)
        /// </summary>
        public bool IsUpCloud { get; set; }

        public string JoinSchoolStr
        {
            get
            {
                // HasJoinedSchool guarantees at least one school, so the Count <= 1 branch only
                // meets exactly one school.
                if (HasJoinedSchool)
                {
                    if (Schools.Count <= 1)
                    {
                        return Schools[0].SchoolName;
                    }
                    else
                    {
                        return $"已加入{Schools.Count}所学校";
                    }
                }
                else
                {
                    return "该用户还未加入到任一学校";
                }
            }
        }

        public bool HasJoinedSchool => Schools != null && Schools.Count > 0;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<SchoolModel> Schools { get; set; }

        /// <summary>
        /// 加入学校
        /// </summary>
        /// <param name="school"></param>
        public void JoinSchool(SchoolModel school)
        {
            // Null and placeholder schools are ignored. The collection is created on first join,
            // and Schools itself raises no notification for that.
            if (school == null || school.IsEmpty)
            {
                return;
            }
            if (Schools == null)
            {
                Schools = new ObservableCollection<SchoolModel>();
            }
            // Duplicates are detected by SchoolCode, not Id, so a school with a new Id but an
            // existing code is not added.
            var find = Schools.FirstOrDefault(s => s.SchoolCode == school.SchoolCode);
            if (find != null)
            {
                return;
            }

            Schools.Add(school);
            NotifyPropertyChanged("JoinSchoolStr");
            NotifyPropertyChanged("HasJoinedSchool");
        }


        /// <summary>
        /// 移除学校
        /// </summary>
        /// <param name="school"></param>
        private void RemoveSchool(SchoolModel school)
        {
            // Removes by reference; reached only from RemoveSchool(long), which has already
            // checked Schools for null.
            if (school == null)
            {
                return;
            }
            Schools.Remove(school);
            NotifyPropertyChanged("JoinSchoolStr");
            NotifyPropertyChanged("HasJoinedSchool");
        }

        public void RemoveSchool(long id)
        {
            // Negative ids and a missing collection return without change. An unknown id removes
            // nothing and raises no notification.
            if (id < 0 || Schools == null)
            {
                return;
            }
            // Only the first school with a matching Id is removed.
            SchoolModel target = Schools.FirstOrDefault(s => s.Id == id);
            if (target == null)
            {
                return;
            }
            RemoveSchool(target);
        }

        public string StrMsg()
        {
            // Json.NET writes every public readable instance property, including derived ones such
            // as IsLogin, StrPhone and NameHead; the static Colors list is not included.
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            // Hand-built text: it uses the masked StrPhone and the raw userName field without the
            // Phone fallback, writes hasName as the quoted "True" or "False", and inserts values
            // as they are.
            return $"{{\"id\":{Id},\"name\":\"{Name}\",\"hasName\":\"{HasName}\",\"headUrl\":\"{HeadUrl}\",\"username\": \"{userName}\",\"phone\":\"{StrPhone}\"}}";
        }

        public bool IsEmpty()
        {
            // The single logged-out test behind IsLogin, IsNone and HasHeadUrl.
            return Id == -1;
        }
    }
}
