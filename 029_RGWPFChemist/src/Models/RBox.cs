/*
 * Abstract base for each layout box in a formula line. Subclasses compute their own position and
 * size in CalcLocation, produce a display box with ToBox, and provide deep copy, text export and
 * value comparison. Here only ClassName is opted into JSON.
 */
using Newtonsoft.Json;
using RG.WPF.Chemist.Interfaces;

namespace RG.WPF.Chemist.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class RBox : RTag
    {
        [JsonProperty("ClassName")]
        public abstract string ClassName { get; }

        public abstract bool CalcLocation(double left, double baseFontSize, double subFontSize, ConvertRuler ruler);

        public abstract IBox ToBox(IBoxLine line);

        public abstract RBox Clone();

        public abstract string ToText();

        public abstract bool IsEqual(RBox box);

        public double BaseFontSize { get; set; }

        public double SubFontSize { get; set; }

        public double BoxWidth { get; protected set; }

        public double BoxHeight { get; protected set; }

        protected RBox()
        {

        }

        public abstract void Dispose();
    }
}
