/*
 * Declares how an operation is recorded, and how a given one is undone or redone.
 */
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
	public interface IUndoRedo
	{
		void RecordOperation(Operation operation);
		void Undo(Operation operation);
		void Redo(Operation operation);
	}
}
