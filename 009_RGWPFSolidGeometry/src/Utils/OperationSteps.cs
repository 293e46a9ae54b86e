using RG.WPF.SolidGeometry.Controls;
using System;
using System.Collections.Generic;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// 撤销/恢复的执行对象
    /// </summary>
    public interface IUndoRedo<T>
    {
        void Undo(T operation);

        void Redo(T operation);
    }

    /// <summary>
    /// Linear undo history. CurRecordIndex is the count of applied operations: Records[0..CurRecordIndex) are done
    /// and the rest can be recovered.
    /// </summary>
    public class OperationSteps<T>
    {
        public List<T> Records { private set; get; } = new List<T>();

        public int CurRecordIndex { private set; get; }

        public IUndoRedo<T> UndoRedoObject { set; get; }

        public OperationSteps(IUndoRedo<T> undoRedoObject)
        {
            UndoRedoObject = undoRedoObject;
        }

        public void Add(T operation)
        {
            // 撤销后再添加时丢弃可恢复的部分
            if (CurRecordIndex < Records.Count)
            {
                Records.RemoveRange(CurRecordIndex, Records.Count - CurRecordIndex);
            }
            Records.Add(operation);
            CurRecordIndex = Records.Count;
        }

        /// <summary>
        /// 撤销上一步：先还原对象，再回调；返回是否还能撤销
        /// </summary>
        public bool Undo(Action<T> action = null)
        {
            if (!HasLast())
                return false;
            T operation = Records[CurRecordIndex - 1];
            UndoRedoObject.Undo(operation);
            action?.Invoke(operation);
            CurRecordIndex--;
            return HasLast();
        }

        /// <summary>
        /// 恢复下一步：先重做，再回调；返回是否还能恢复
        /// </summary>
        public bool Recover(Action<T> action = null)
        {
            if (!HasNext())
                return false;
            T operation = Records[CurRecordIndex];
            UndoRedoObject.Redo(operation);
            action?.Invoke(operation);
            CurRecordIndex++;
            return HasNext();
        }

        public bool HasNext()
        {
            return CurRecordIndex < Records.Count;
        }

        public bool HasLast()
        {
            return CurRecordIndex > 0;
        }

        public void Reset()
        {
            Records.Clear();
            CurRecordIndex = 0;
        }
    }

    /// <summary>
    /// 几何体的撤销/恢复：拉伸、旋转、填充交给视图模型，展开与收起交给视图
    /// </summary>
    public class OperationSteps : OperationSteps<Operation>, IUndoRedo<Operation>
    {
        private readonly IBaseGeometry _geometry;

        public OperationSteps(IBaseGeometry geometry) : base(null)
        {
            _geometry = geometry;
            UndoRedoObject = this;
        }

        void IUndoRedo<Operation>.Undo(Operation operation)
        {
            Apply(operation, true);
        }

        void IUndoRedo<Operation>.Redo(Operation operation)
        {
            // 动画中途撤销的展开，恢复时直接到展开后的状态
            if (operation.Type == OperationType.Unfold && operation.IsUndoFast)
            {
                _geometry.RedoFast(operation);
                return;
            }
            Apply(operation, false);
        }

        private void Apply(Operation operation, bool undo)
        {
            // null表示该步前（后）是折叠状态
            var info = undo ? operation.OldInfo : operation.NewInfo;
            if (operation.Type == OperationType.Unfold)
            {
                if (info == null)
                    _geometry.StopAnimation(false);
                else
                    _geometry.SetViewPortUnfold(info);
                return;
            }
            _geometry.BaseViewModel.UpdateVisual3D(operation, undo);
            // 展开状态下的拉伸、旋转同时恢复当时的展开视图
            if (operation.Type != OperationType.Fill && info != null)
            {
                _geometry.SetViewPortUnfold(info);
            }
        }
    }
}
