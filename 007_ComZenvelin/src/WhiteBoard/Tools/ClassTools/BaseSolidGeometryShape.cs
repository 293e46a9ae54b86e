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
        private GeometryMode _mode;
        [JsonProperty("geometrymode")]
        public GeometryMode Mode
        {
            // Forwards to the card when one exists from the one-argument constructor;
            // otherwise the value is kept in a local field.
            get { return _solidGeometryCard != null ? _solidGeometryCard.Mode : _mode; }
            set
            {
                _mode = value;
                if (_solidGeometryCard != null) _solidGeometryCard.Mode = value;
            }
        }

        /// <summary>
        /// Leaves the card unset, so Mode is kept locally until a card exists.
        /// </summary>
        public BaseSolidGeometryShape() { }

        public BaseSolidGeometryShape(BaseSolidGeometryCard solidGeometryCard)
            : base(Com.Zenvelin.MateFiles.Shapes.ShapeType.solidgeometry, solidGeometryCard)
        {
            _solidGeometryCard = solidGeometryCard;
        }
    }
}
