/*
 * Holds two untyped objects, one for the state before a change and one for the state after it.
 * Both are set and read through plain properties with no checks or copying.
 */
namespace Com.Zenvelin.WhiteBoard.UndoRedo {
    public class UndoData : IUndoData {
        private object beforeObject;

        private object afterObject;

        public object OBeforeObject {
            get {
                return this.beforeObject;
            }
            set {
                this.beforeObject = value;
            }
        }

        public object OAfterObject {
            get {
                return this.afterObject;
            }
            set {
                this.afterObject = value;
            }
        }
    }
}
