using System.Collections.Generic;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Xunit;

namespace WhiteBoard.Tests
{
    /// <summary>
    /// The canvas keeps its undo and redo records with UndoRedoStack.
    /// </summary>
    public class UndoRedoTests
    {
        private static UndoRedoObject Record(ActionType type) => new UndoRedoObject { EActionType = type };

        [Fact]
        public void NewRecord_IsUndoneThenRedone_AndABatchMovesAsOne()
        {
            var undo = new List<UndoRedoObject>();
            var redo = new List<UndoRedoObject>();
            var add = Record(ActionType.add);
            var batch = new UndoRedoList { EActionType = ActionType.batch };
            batch.Add(Record(ActionType.delete));
            batch.Insert(0, Record(ActionType.add));

            UndoRedoStack.Push(undo, redo, add, 20);
            UndoRedoStack.Push(undo, redo, batch, 20);

            Assert.Same(batch, UndoRedoStack.Move(undo, redo));
            Assert.Equal(new[] { ActionType.add, ActionType.delete }, batch.UndoRedoObjects.ConvertAll(x => x.EActionType).ToArray());
            Assert.Equal(new[] { add }, undo);
            Assert.Equal(new UndoRedoObject[] { batch }, redo);

            Assert.Same(batch, UndoRedoStack.Move(redo, undo));
            Assert.Equal(new UndoRedoObject[] { add, batch }, undo);
            Assert.Empty(redo);
        }

        [Fact]
        public void NewRecord_ClearsRedo()
        {
            var undo = new List<UndoRedoObject> { Record(ActionType.add) };
            var redo = new List<UndoRedoObject> { Record(ActionType.delete) };

            UndoRedoStack.Push(undo, redo, Record(ActionType.update), 20);

            Assert.Equal(2, undo.Count);
            Assert.Empty(redo);
        }

        [Fact]
        public void ListCap_DropsTheOldest()
        {
            var undo = new List<UndoRedoObject>();
            var redo = new List<UndoRedoObject>();
            var records = new[] { Record(ActionType.add), Record(ActionType.update), Record(ActionType.delete) };

            foreach (var record in records)
            {
                UndoRedoStack.Push(undo, redo, record, 2);
            }

            Assert.Equal(new[] { records[1], records[2] }, undo);
        }

        [Fact]
        public void NothingToUndo_ReturnsNull()
        {
            var redo = new List<UndoRedoObject>();

            Assert.Null(UndoRedoStack.Move(new List<UndoRedoObject>(), redo));
            Assert.Empty(redo);
        }
    }
}
