/*
 * Event payload for selection. It passes an optional sender and target to the base EventData and
 * adds an AtomType that tells a plain selection apart from the stage before it.
 */
namespace Com.Zenvelin.MateFiles.Pages.Events
{
    public enum AtomType
    {
        /// <summary>
        /// 选中
        /// </summary>
        Select,
        /// <summary>
        /// 选中前
        /// </summary>
        BeforeSelect,
    }

    public class SelectEventData : EventCore.EventData
    {
        private readonly AtomType atomType;

        /// <summary>
        /// With no target, both sender and target are null; each overload defaults AtomType to
        /// Select.
        /// </summary>
        public SelectEventData(AtomType atomType = AtomType.Select)
            : this(null, atomType)
        {
        }
        public SelectEventData(object target, AtomType atomType = AtomType.Select)
            : this(null, target, atomType)
        {
        }
        public SelectEventData(object sender, object target, AtomType atomType = AtomType.Select)
            : base(sender, target)
        {
            this.atomType = atomType;
        }

        public AtomType AtomType
        {
            get
            {
                return this.atomType;
            }
        }

    }
}
