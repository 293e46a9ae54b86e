/*
 * A record of one undoable action: its action and object types, page and shape indexes, the
 * affected object and its IUndoData. UndoRedoList, which is itself a record, groups several
 * records into a single entry.
 */
using System.Collections.Generic;

namespace Com.Zenvelin.WhiteBoard.UndoRedo
{
    public class UndoRedoObject
    {
        private ActionType eActionType;
        public ActionType EActionType
        {
            get { return eActionType; }
            set { eActionType = value; }
        }

        private ObjectType eObjectType;
        public ObjectType EObjectType
        {
            get { return eObjectType; }
            set { eObjectType = value; }
        }
        public bool IsInnerOperation { get; set; }
        /// <summary>
        /// Both indexes start at -1 until assigned.
        /// </summary>
        private int iPageIndex = -1;
        public int IPageIndex
        {
            get { return iPageIndex; }
            set { iPageIndex = value; }
        }

        private int iShapeIndex = -1;
        public int IShapeIndex
        {
            get { return iShapeIndex; }
            set { iShapeIndex = value; }
        }

        private object oActionObject;
        public object OActionObject
        {
            get { return oActionObject; }
            set { oActionObject = value; }
        }


        private IUndoData oUndoRedoData;
        public IUndoData OUndoRedoData
        {
            get { return oUndoRedoData; }
            set { oUndoRedoData = value; }
        }
    }

    /// <summary>
    /// Since it derives from UndoRedoObject, a group can stand wherever a single record is
    /// expected. The inner list is exposed directly, so callers can also change it without going
    /// through Add or Insert.
    /// </summary>
    public class UndoRedoList : UndoRedoObject
    {
        private readonly List<UndoRedoObject> undoRedoObjects = new List<UndoRedoObject>();
        public List<UndoRedoObject> UndoRedoObjects
        {
            get { return undoRedoObjects; }
        }

        public int Count
        {
            get { return undoRedoObjects.Count; }
        }

        public void Add(UndoRedoObject uro) 
        {
            undoRedoObjects.Add(uro);
        }

        /// <summary>
        /// List.Insert throws ArgumentOutOfRangeException when index is negative or greater than
        /// Count.
        /// </summary>
        public void Insert(int index, UndoRedoObject uro)
        {
            undoRedoObjects.Insert(index, uro);
        }
    }
}
