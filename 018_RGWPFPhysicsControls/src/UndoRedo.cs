/*
 * Holds one record: an OPERATETYPE value, five untyped object slots and four int indices that
 * default to -1.
 */
namespace RG.WPF.Physics.Controls
{
    public class UndoRedo
    {
        public OPERATETYPE operatetype;
        public object target1 = null;
        public object target2 = null;
        public object target3 = null;
        public object target4 = null;
        public object target5 = null;

        public int selectedIndex1 = -1;
        public int selectedIndex2 = -1;
        public int selectedIndex3 = -1;
        public int selectedIndex4 = -1;
    }
}
