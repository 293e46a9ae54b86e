/*
 * Defines the JSON messages that carry file, page and shape edits over MQTT. FileBaseMsg stamps
 * each message with the current file's id and version from MateGlobal at construction. Each
 * subclass constructor sets the CommandType that TextMsgConverter later uses to pick the concrete
 * type when reading. Id and KeyId are built by joining page or shape ids with the action name or
 * message id. Only members marked JsonProperty reach the wire, including private fields.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.Mate.Msgs
{
    /// <summary>
    /// This is the json object that send to mqtt-server.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ShapeMsg : FileBaseMsg
    {
        /// <summary>
        /// Appends the inherited MessageId so that two messages about the same shape get different
        /// Ids.
        /// </summary>
        public override string Id => ShapeId + MessageId;
        /// <summary>
        /// Written as the enum name, not its number, so ActionType.batch becomes "batch". The
        /// converter compares against that exact text.
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ActionType actionType;
        /// <summary>
        /// Not marked for JSON, so it stays local and is lost by Clone.
        /// </summary>
        public bool IsTemp { get; set; }
        [JsonProperty("shapeId")]
        public string ShapeId { get; set; }
        public ActionType ActionType { get => actionType; set => actionType = value; }

        [JsonProperty("shapeIdx")]
        private int shapeIdx = -1;
        public int ShapeIdx { get => shapeIdx; set => shapeIdx = value; }

        /// <summary>
        /// No MessageId here, so every message with the same shape and action shares a KeyId.
        /// Example: shape "a1" with ActionType.batch gives "a1batch".
        /// </summary>
        public override string KeyId => ShapeId + ActionType.ToString();

        /// <summary>
        /// The base constructor runs first and fills Owner, FileVer and FileId; then the command is
        /// set to mt_updateInteractionInfo.
        /// </summary>
        public ShapeMsg() : base() => CommandType = MqttType.mt_updateInteractionInfo;
        public ShapeMsg(string pageId) : this()
        {
            PageId = pageId;
        }
        public ShapeMsg(IAtom atom, string pageId) : this(pageId)
        {
            // With a null atom, ShapeId stays null but Tag is still assigned (null), and a null
            // tag is left out of the JSON.
            if (atom != null)
            {
                ShapeId = atom.Id;
            }
            Tag = atom;
        }

        public override string GetJsonText()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override TextMsg Clone()
        {
            // Round-trips through JSON into the runtime type, so only serialized fields survive.
            // Tag comes back as a parsed JSON token rather than the original atom, and IsTemp
            // resets to false.
            return (TextMsg)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this), GetType());
        }
    }


    [JsonObject(MemberSerialization.OptIn)]
    public class PageMsg : FileBaseMsg
    {
        /// <summary>
        /// One Id per page, whatever the action.
        /// </summary>
        public override string Id => PageId;
        public override string KeyId => PageId + actionType.ToString();
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        private ActionType actionType;
        public ActionType ActionType { get => actionType; set => actionType = value; }
        [JsonProperty("pageIdx")]
        private int pageIdx = -1;
        public int PageIdx { get => pageIdx; set { pageIdx = value; } }
        [JsonProperty("deleteIds")]
        private List<string> deleteIds = new List<string>();
        public List<string> DeleteIds { get => deleteIds; set => deleteIds = value; }

        public PageMsg() : base()
        {
            // This command value makes TextMsgConverter materialize incoming messages as PageMsg.
            CommandType = MqttType.mt_saveInteractionInfo;
        }

        public PageMsg(string pageId) : this()
        {
            PageId = pageId;
        }

        /// <summary>
        /// Reads slidePage.Id before the body runs, so a null slidePage throws a
        /// NullReferenceException.
        /// </summary>
        public PageMsg(SlidePage slidePage) : this(slidePage.Id)
        {
            Tag = slidePage;
        }

        public override TextMsg Clone()
        {
            // Always deserializes as PageMsg, whatever the runtime type is.
            return JsonConvert.DeserializeObject<PageMsg>(JsonConvert.SerializeObject(this));
        }
    }

    public class FileBaseMsg : TextMsg
    {
        [JsonProperty("fileVer")]
        private string fileVer;

        [JsonProperty("pageVer")]
        private string pageVer;

        [JsonProperty("fileId")]
        private string fileId;

        [JsonProperty("pageId")]
        private string pageId;
        public string FileVer { get => fileVer; set => fileVer = value; }
        public string PageVer { get => pageVer; set => pageVer = value; }
        public string FileId { get => fileId; set => fileId = value; }
        public string PageId { get => pageId; set => pageId = value; }
        /// <summary>
        /// Written even when it holds -1, the value meaning it was never set.
        /// </summary>
        [JsonProperty("newIdx", DefaultValueHandling = DefaultValueHandling.Include)]
        private int newIdx = -1;
        public int NewIdx { get => newIdx; set => newIdx = value; }

        public FileBaseMsg()
        {
            // Any exception is logged and swallowed, so the message is still created, possibly
            // without file fields.
            try
            {
                // With no file loaded and none cached, FileVer and FileId stay null; PageVer is
                // never set here.
                if (MateGlobal.Instance.CurrentFile == null)
                {
                    return;
                }
                FileVer = MateGlobal.Instance.CurrentFile.Ver;
                FileId = MateGlobal.Instance.CurrentFile.FileId;
            }
            catch (Exception e)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error(e);
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class PageAttrMsg : FileBaseMsg
    {

        /// <summary>
        /// Without a property name, Id is just PageId. Example: PageId "p1" with PropertyName "bg"
        /// gives "p1bg" followed by MessageId.
        /// </summary>
        public override string Id => (PropertyName == null) ? PageId : PageId + PropertyName + MessageId;
        /// <summary>
        /// Same split as Id. Without a property name, page "p1" with the default action gives
        /// "p1change".
        /// </summary>
        public override string KeyId => (PropertyName == null) ? (PageId + actionType.ToString()) : (PageId + actionType.ToString() + PropertyName + MessageId);
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        private PageAction actionType = PageAction.change;
        public PageAction PageAction { get => actionType; set => actionType = value; }
        /// <summary>
        /// propertyName, propertyValue and removeKeys are omitted from the JSON when null.
        /// </summary>
        [JsonProperty("propertyName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private string propertyName;
        [JsonProperty("propertyValue", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private string propertyValue;
        [JsonProperty("removeKeys", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        private List<object> removeKeys;
        public string PropertyName { get => propertyName; set => propertyName = value; }
        public string PropertyValue { get => propertyValue; set => propertyValue = value; }
        public List<object> RemoveKeys { get => removeKeys; set => removeKeys = value; }
        public PageAttrMsg() : base()
        {
            // Neither branch of TextMsgConverter handles this command, so incoming JSON of this
            // kind stays a plain TextMsg.
            CommandType = MqttType.mt_updatePageInfo;
        }
        public PageAttrMsg(string pageId) : this()
        {
            PageId = pageId;
        }
        public PageAttrMsg(object slidePage, string pageId) : this(pageId)
        {
            Tag = slidePage;
        }
    }

    public class BatchMsg : ShapeMsg
    {
        [JsonProperty("operations")]
        public List<ShapeMsg> Operations { get; set; }
        /// <summary>
        /// ShapeMsg() runs first and stamps FileId from the current file; the argument then
        /// overrides it.
        /// </summary>
        public BatchMsg(string fileId, string pageId)
        {
            FileId = fileId;
            PageId = pageId;
            // A fresh GUID in "N" form (32 hex digits, no hyphens) serves as the shape id, so each
            // batch gets its own Id and KeyId.
            ShapeId = Guid.NewGuid().ToString("N");
            // Serialized as "type": "batch", which the converter uses to read the JSON back as
            // BatchMsg.
            ActionType = ActionType.batch;
            Operations = new List<ShapeMsg>();
        }
    }

    /// <summary>
    /// Derives from TextMsg directly, so it carries no version or index fields.
    /// </summary>
    public class CleanMsg : TextMsg
    {
        ActionType actionType = ActionType.clearShape;
        [JsonProperty("fileId")]
        public string FileId { get; set; }
        [JsonProperty("pageId")]
        public string PageId { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ActionType ActionType { get => actionType; set => actionType = value; }

        public CleanMsg(string fileId, string pageId)
        {
            FileId = fileId;
            PageId = pageId;
            // Shares mt_updateInteractionInfo with shapes. Its "type" is clearShape rather than
            // "batch", so the converter reads it back as ShapeMsg.
            CommandType = MqttType.mt_updateInteractionInfo;
        }
    }
}
