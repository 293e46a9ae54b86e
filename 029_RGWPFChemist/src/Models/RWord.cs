/*
 * A formula word: an id, one line of boxes and a list of bridges. Clone copies the line and each
 * bridge through their own Clone. ToString serializes a clone without the id, so two words with
 * the same content give the same JSON. JsonRWordConverter reads RBox values polymorphically: it
 * picks a subclass from a class-name field, creates it, then fills it from the same JSON object.
 * Writing through the converter is not supported, so it serves reading only.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Utils;

namespace RG.WPF.Chemist.Models
{
    public class RWord
    {
        public string Id { get; set; }

        public List<RBridge> Bridges { get; set; }

        public RLine Line { get; set; }

        public RWord()
        {
            Bridges = new List<RBridge>();
        }

        public RWord CloneWithoutId()
        {
            var word = new RWord();
            // Line must be non-null here.
            word.Line = Line.Clone();
            Bridges.ForEach(b=> word.Bridges.Add(b.Clone()));
            return word;
        }

        public RWord Clone()
        {
            var word = CloneWithoutId();
            word.Id = Id;
            return word;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(CloneWithoutId());
        }

        public void Dispose()
        {
            // Bridges are only removed from the list, while the line is disposed. The call then
            // blocks until pending finalizers have run.
            Bridges?.Clear();
            Line?.Dispose();
            Line = null;
            GC.WaitForPendingFinalizers();
        }
    }

    public class JsonRWordConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Applies to RBox and every type derived from it.
            return typeof(RBox).IsAssignableFrom(objectType);
        }

        public override object
            ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jobj = JObject.Load(reader);
            object target = null;
            // The class name is looked up as "ClassName" first, then as lower-case "classname".
            if (jobj.TryGetValue(nameof(RBox.ClassName),out var str)|| jobj.TryGetValue("classname", out str))
                switch (str.ToString())
                {
                    case nameof(RTop):
                        target = new RTop();
                        break;
                    case nameof(RText):
                        target = new RText();
                        break;
                    case nameof(RSup):
                        target = new RSup();
                        break;
                    case nameof(RSub):
                        target = new RSub();
                        break;
                    case "RHasLine":
                        // RHasLine needs ArrowType and Level for its constructor. If either is
                        // missing, the result is null. An unknown arrow name makes Enum.Parse
                        // throw.
                        if (jobj.TryGetValue(nameof(RHasLine.ArrowType), out var tmp)
                        && jobj.TryGetValue(nameof(RHasLine.Level), out var tmp2))
                        {
                            var arrowType = (ArrowType)Enum.Parse(typeof(ArrowType), tmp.ToString());
                            var level = Convert.ToInt32(tmp2.ToString());
                            target = new RHasLine(arrowType, level);
                        }
                        break;
                }

            // An unknown or missing class name returns null. Otherwise the remaining JSON
            // properties are populated onto the new instance.
            if (target != null) serializer.Populate(jobj.CreateReader(), target);
            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
