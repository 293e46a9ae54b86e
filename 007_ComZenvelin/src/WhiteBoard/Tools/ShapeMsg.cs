/*
 * Describes one shape operation as a JSON message. Because serialization is opt-in, only the shape
 * id, the action type (written as its enum name) and the shape index are emitted, and IsTemp stays
 * out of the JSON. The pageId argument is accepted, but no field keeps it.
 */
using System.Windows;
using Newtonsoft.Json;
using Com.Zenvelin.WhiteBoard;
using Newtonsoft.Json.Converters;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.UndoRedo;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ShapeMsg
    {
        public ShapeMsg()
        {
        }

        public ShapeMsg(string pageId)
            : this()
        {
        }

        public ShapeMsg(IAtom atom, string pageId)
            : this(pageId)
        {
            // atom must be non-null, because its Id is read directly.
            ShapeId = atom.Id;
        }

        public bool IsTemp { get; set; }

        [JsonProperty("shapeId")]
        public string ShapeId { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        ActionType actionType;
        /// <summary>
        /// 操作类型
        /// </summary>
        public ActionType ActionType
        {
            get { return actionType; }
            set { actionType = value; }
        }

        [JsonProperty("shapeIdx")]
        int shapeIdx = -1;
        public int ShapeIdx
        {
            get { return shapeIdx; }
            set { shapeIdx = value; }
        }

        public string GetJsonText()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
