/*
 * Holds one undo/redo entry: any target object plus a boolean status.
 */
namespace RG.WPF.Poetry.Controls.Model
{
    public class PoetryUndoRedo
    {
        public object Target { get; set; }
        public bool Status { get; set; }
    }
}
