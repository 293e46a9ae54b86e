/*
 * Undo record that adds an integer Index, which starts at -1 until a caller sets it, to the
 * before/after pair.
 */
namespace Com.Zenvelin.WhiteBoard.UndoRedo {
    public class ShapePropertyData : UndoData {
        private int index = -1;
        public int Index {
            get {
                return index;
            }
            set {
                index = value;
            }
        }
    }
}
