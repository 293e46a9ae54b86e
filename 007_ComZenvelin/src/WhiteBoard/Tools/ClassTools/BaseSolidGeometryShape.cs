using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// Sync shape for solid-geometry cards; its saved geometry mode is read from and written to the
    /// wrapped card.
    /// </summary>
    public class BaseSolidGeometryShape:ClassToolSyncShape
    {
        private BaseSolidGeometryCard _solidGeometryCard;
        [JsonProperty("geometrymode")]
        public GeometryMode Mode
        {
            // Forwards to the card, so reading or writing Mode needs a card from the one-argument
            // constructor.
            get { return _solidGeometryCard.Mode; }
            set { _solidGeometryCard.Mode = value; }
        }

        /// <summary>
        /// Leaves the card unset, so Mode throws until a card exists.
        /// </summary>
        public BaseSolidGeometryShape() { }

        public BaseSolidGeometryShape(BaseSolidGeometryCard solidGeometryCard)
            : base(Com.Zenvelin.MateFiles.Shapes.ShapeType.solidgeometry, solidGeometryCard)
        {
            _solidGeometryCard = solidGeometryCard;
        }
    }
}
