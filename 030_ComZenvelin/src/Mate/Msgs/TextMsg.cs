/*
 * Base of every outgoing message. At construction it stamps the current user's id as Owner, and it
 * serializes through Newtonsoft with opt-in members. TextMsgConverter is the reading side only. It
 * parses the JSON once as TextMsg to learn CommandType, then parses the same object again as
 * PageMsg, BatchMsg or ShapeMsg. Which one it picks depends on the command and, for interaction
 * updates, on the "type" text.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.Mate.Msgs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TextMsg : MqttMsg
    {
        /// <summary>
        /// Omitted from the JSON when null.
        /// </summary>
        [JsonProperty("tag", Order = 3, NullValueHandling = NullValueHandling.Ignore)]
        private object tag;

        [JsonProperty("owner")]
        private string owner;

        private string id;

        public virtual string Id { get => id; }

        public object Tag { get => tag; set => tag = value; }
        public string Owner { get => owner; set => owner = value; }

        /// <summary>
        /// Captured once when the object is built and not serialized.
        /// </summary>
        private readonly long time = BasicUtil.ConvertDateTimeToLong(DateTime.Now);

        private Dictionary<string, string> upFiles;
        /// <summary>
        /// Never null when read; an empty dictionary is created on first access. Not part of the
        /// JSON.
        /// </summary>
        public Dictionary<string, string> UpFiles
        {
            get
            {
                if (this.upFiles == null)
                {
                    upFiles = new Dictionary<string, string>();
                }
                return upFiles;
            }
            set
            {
                this.upFiles = value;
            }
        }

        public TextMsg()
        {
            //一个操作如果没有挂载者，先标记以前的挂载者
            //当操作发送后，操作的挂载者将会重新设置
            //发送的操作不会包含tag对象
            //所以，操作的挂载者为空的时候。可以通过UserInfo.Id全局配置获取
            Owner = MateGlobal.Instance.UserInfo.Id.ToString() ?? "";
        }
        public virtual string GetJsonText()
        {
            return JsonConvert.SerializeObject(this);
        }

        public virtual TextMsg Clone()
        {
            // A JSON round trip into the runtime type, so only serialized members are carried
            // over.
            return (TextMsg)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this), GetType());
        }
    }

    /// <summary>
    /// for the server can't receive the ObservableCollection that include a interface type...
    /// </summary>
    public class TextMsgConverter : JsonConverter
    {
        // this to indicate it can convert in current scene...
        public override bool CanConvert(Type objectType) => typeof(TextMsg).IsAssignableFrom(objectType);
        public override bool CanRead => true;
        /// <summary>
        /// Writing is left to default serialization; WriteJson below just throws.
        /// </summary>
        public override bool CanWrite => false;         //'JsonWriter' is no longer supported...

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var main = JObject.Load(reader);
            // The first pass only reads CommandType. The JObject is then reused to build the
            // concrete subclass.
            var msg = main.ToObject<TextMsg>();
            switch (msg.CommandType)
            {
                case MqttType.mt_saveInteractionInfo:
                    {
                        msg = main.ToObject<PageMsg>();
                        break;
                    }
                case MqttType.mt_updateInteractionInfo:
                    {
                        Console.WriteLine(main["type"]);
                        // A missing "type" becomes "", so such messages fall through to ShapeMsg.
                        if (object.Equals(main["type"]?.ToString() ?? "", "batch"))
                        {
                            msg = main.ToObject<BatchMsg>();
                        }
                        else
                        {
                            msg = main.ToObject<ShapeMsg>();
                        }
                        break;
                    }
            }
            // Other command values return the plain TextMsg from the first pass.
            return msg;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

    }

}
