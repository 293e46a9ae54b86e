/*
 * Reads a shape record into an Atom. The plain Atom fields are deserialized first. A record whose
 * "type" is "subject" is built by Atom.CreateClassTools. Any other type name picks the Shape type
 * that "data" is deserialized into. Location, size and transform are then copied from the atom to
 * the shape, and default line values are filled in. Any exception returns the atom as it stood
 * when the failure happened.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 形状Json自定义数据转换器
    /// </summary>
    public class ShapeMsgConverter : ShapeConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            Atom atom = jo.ToObject<Atom>();
            try
            {
                JToken typeToken = jo["type"];
                if (typeToken == null)
                {
                    // Records without a type stay bare atoms with no shape.
                    return atom;
                }
                if (typeToken.ToString() == "subject")
                {
                    return Atom.CreateClassTools(jo);
                }

                // If "data" is missing or does not produce a Shape, the next line throws and the
                // catch returns the atom without a shape.
                Shape shape = jo["data"].ToObject(Atom.GetType(jo["type"]?.ToString() ?? "")) as Shape;
                shape.Location = atom.Location;
                shape.Width = atom.Width;
                shape.Height = atom.Height;
                shape.AtomAttr.ShapeTransform = atom.AtomAttr.ShapeTransform;
                atom.Shape = shape;

                // A non-positive line size becomes 4, but only for the polyline, stroke-plus-line
                // and highlight-pen types.
                if (atom.Shape.LineSize <= 0)
                {
                    if (atom.Shape.Name == ShapeType.polyLine || atom.Shape.Name == ShapeType.strokePlusLine || atom.Shape.Name == ShapeType.highLightPen)
                    {
                        atom.LineSize = 4;
                    }
                }
                // A transparent line colour is replaced by red.
                if (atom.Shape.LineColor == System.Windows.Media.Colors.Transparent)
                {
                    atom.LineColor = System.Windows.Media.Colors.Red;
                }
            }
            catch (Exception)
            {
                return atom;
            }
            return atom;
        }
    }
}
