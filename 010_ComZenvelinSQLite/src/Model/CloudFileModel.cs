/*
 * Describes one cloud file or folder row, and every property is backed by a private field. Id and
 * LocalId override ModelBase, so BLLBase reads and writes these fields. FileAddress and
 * ParentModel carry SQLiteIgnore and stay out of table writes and All.
 */
namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// 云文件模型
    /// </summary>
    public class CloudFileModel : ModelBase
    {
        /// <summary>
        /// An int, matching ModelBase.LocalId, which BLLBase.Update uses as the row key.
        /// </summary>
        private int localId;
        private long id;
        private long userId;
        private string name;
        private bool isDir;
        private long fileSize;
        private long lastModifiedDate;
        private string thumbnailAdress;
        private string previewAddress;
        private string fileAdress;
        private string md5;
        private HasSync hasSync;
        private string actualPath;
        private long parentId;
        private CloudFileModel parentModel;
        private string uploadId;

        public override long Id
        {
            get { return id; }
            set { id = value; }
        }

        public long UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool IsDir
        {
            get { return isDir; }
            set { isDir = value; }
        }

        public long FileSize
        {
            get { return fileSize; }
            set { fileSize = value; }
        }

        public long LastModifiedDate
        {
            get { return lastModifiedDate; }
            set { lastModifiedDate = value; }
        }

        public string ThumbnailAdress
        {
            get { return thumbnailAdress; }
            set { thumbnailAdress = value; }
        }

        public string PreviewAddress
        {
            get { return previewAddress; }
            set { previewAddress = value; }
        }

        /// <summary>
        /// Kept out of the table. The JSON key keeps the spelling fileAdress while the property is
        /// spelled FileAddress.
        /// </summary>
        [SQLiteIgnore]
        [Newtonsoft.Json.JsonProperty("fileAdress")]
        public string FileAddress
        {
            get { return fileAdress; }
            set { fileAdress = value; }
        }

        public string Md5
        {
            get { return md5; }
            set { md5 = value; }
        }

        /// <summary>
        /// Read back by BLLBase from its stored number through Enum.ToObject.
        /// </summary>
        public HasSync HasSync
        {
            get { return hasSync; }
            set { hasSync = value; }
        }

        public string ActualPath
        {
            get { return actualPath; }
            set { actualPath = value; }
        }

        public long ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }

        public override int LocalId
        {
            get { return localId; }
            set { localId = value; }
        }

        /// <summary>
        /// Holds another CloudFileModel in memory only; it is ignored for table writes and All.
        /// </summary>
        [SQLiteIgnore]
        public CloudFileModel ParentModel
        {
            get { return parentModel; }
            set { parentModel = value; }
        }

        public string UploadId
        {
            get { return uploadId; }
            set { uploadId = value; }
        }
    }
}
