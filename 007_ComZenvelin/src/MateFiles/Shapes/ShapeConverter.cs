/*
 * Read-only Json.NET converter that turns a JSON array of atom objects into an AtomCollection.
 * Each element is first read as an Atom. A "subject" element is then built as a class tool; any
 * other type gets a Shape deserialized from its "data" field. That shape takes its position, size
 * and transform from the atom, and a missing line width or colour is filled with a default.
 * Writing is not supported.
 */
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    public class ShapeConverter : JsonConverter
    {

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// 是否可以转换,
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            return typeof(IAtom).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// 实现类型图形反序列化
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // An empty path means the reader is at the document root, and no value is produced
            // there.
            if (string.IsNullOrEmpty(reader.Path))
            {
                return null;
            }
            var atomTokens = JArray.Load(reader);

            var retCollection = new AtomCollection();

            foreach (var jToken in atomTokens)
            {
                // Deserialized outside the try, so a malformed element aborts the whole read
                // instead of being skipped.
                var atom = jToken.ToObject<Atom>();

                try
                {
                    var type = jToken["type"];
                    if (type == null)
                    {
                        continue;
                    }
                    if (type.ToString() == "subject")
                    {
                        retCollection.Add(Atom.CreateClassTools(jToken), -1);
                    }
                    else
                    {
                        // The shape class comes from the "type" string. If the result is not a
                        // Shape, the null reference is caught below and the element is dropped.
                        var shape = jToken["data"].ToObject(Atom.GetType(jToken["type"]?.ToString() ?? "")) as Shape;
                        shape.Location = atom.Location;
                        shape.Width = atom.Width;
                        shape.Height = atom.Height;
                        shape.AtomAttr.ShapeTransform = atom.AtomAttr.ShapeTransform;

                        // 当线条粗细为空（为0）的时候，teacher的不会保存，在学生端需要查看的时候老师端再下发，会出现问题
                        // 所以数据在初始化的时候已经设置了默认值，这里读取这些没有的值
                        atom.Shape = shape;
                        // Saved data may omit a zero width, so polyline, stroke-plus-line and
                        // highlight-pen shapes get a width of 4.
                        if (atom.Shape.LineSize <= 0)
                        {
                            if (atom.Shape.Name == ShapeType.polyLine ||
                                atom.Shape.Name == ShapeType.strokePlusLine ||
                                atom.Shape.Name == ShapeType.highLightPen)
                            {
                                atom.LineSize = 4;
                            }
                        }
                        // A transparent colour is replaced by red.
                        if (atom.Shape.LineColor == Colors.Transparent)
                        {
                            atom.LineColor = Colors.Red;
                        }
                        // Every added item is passed -1 as the second argument.
                        retCollection.Add(atom, -1);
                    }
                }
                catch
                {
                    // Any failure while building one element skips it silently.
                    continue;
                }
            }

            return retCollection;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Not reached through Json.NET, because CanWrite is false.
            throw new NotSupportedException();
        }
    }
}
