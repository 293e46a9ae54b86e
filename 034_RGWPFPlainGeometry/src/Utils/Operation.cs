/*
 * Records edit steps for undo and redo. An Operation is built with an OperationType, and Init
 * gives it only the Record<T> pair (Old and New value) that this type uses. OperationSteps keeps
 * the list and a cursor, CurRecordIndex, that counts how many records are currently applied. Undo
 * moves the cursor back and passes the record to UndoRedoObject.Undo. Redo passes the record at
 * the cursor to UndoRedoObject.Redo and moves forward. Add drops any redoable records before
 * appending. The step classes carry the snapshot values those records hold.
 */
using RG.WPF.PlainGeometry.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Utils
{
    // 操作每步骤记录
    public class ControlPointsStep
    {
        /// <summary>
        /// 位置信息
        /// </summary>
        public Point Location { set; get; }

        /// <summary>
        /// Starts as an empty list, so points can be added without a null check.
        /// </summary>
        public List<Point> ControlPoints { set; get; } = new List<Point>();

        /// <summary>
        /// 绘制信息
        /// </summary>
        public Point RotateCenter { set; get; }

        /// <summary>
        /// 附加操作对象信息（圆弧比例、线旋转角等）
        /// </summary>
        public object AddinObject { set; get; }
    }

    public class DragGeometryStep
    {
        /// <summary>
        /// 位置信息
        /// </summary>
        public Point Location { set; get; }
        /// <summary>
        /// 绘制信息
        /// </summary>
        public Point RotateCenter { set; get; }
    }

    public class DragPointInPieStep
    {
        public double Angle { set; get; }

        public bool IsLarge { set; get; }

        public bool IsHollowPoint
        { set; get; }

        public SweepDirection SweepDirection
        { set; get; }

        public Point Point { set; get; }
    }

    public class Operation
    {
        /// <summary>
        /// Get-only, fixed in the constructor, so the record chosen by Init matches it for the
        /// object's whole life.
        /// </summary>
        public OperationType Type { get; }
        public int PointIndex { set; get; }

        public Vector DragOffset { set; get; }

        public Record<Point> DragPoint { set; get; }

        public Record<DragGeometryStep> DragGeometry { set; get; }

        public Record<bool> ChangeLineStyle { set; get; }

        public Record<Brush> ChangeLineColor { set; get; }

        public Record<Visibility> ChangedAnlgeVisible { get; set; }

        public Record<ControlPointsStep> RotateGeometry { set; get; }

        public Record<ControlPointsStep> ChangeControlPoints { set; get; }

        public Record<Point> RotateAtPoint { set; get; }

        public Record<DragPointInPieStep> DragPointInPie { set; get; }

        public Operation(OperationType type)
        {
            Type = type;
            Init();
        }
        private void Init()
        {
            // Only the property for the current Type is allocated, and all the others stay null.
            // RotateGeometry and ScaleGeometry both use ChangeControlPoints, and no case allocates
            // the RotateGeometry property. Records of step classes get Old and New objects up
            // front, so their fields can be set directly. The simple records start with default
            // Old and New values.
            switch (Type)
            {
                case OperationType.ChangeAngleVisible:
                    {
                        ChangedAnlgeVisible = new Record<Visibility>();
                    }
                    break;
                case OperationType.ChangeColor:
                    {
                        ChangeLineColor = new Record<Brush>();
                    }
                    break;
                case OperationType.ChangeLineStyle:
                    {
                        ChangeLineStyle = new Record<bool>();
                    }
                    break;
                case OperationType.DragPoint:
                    {
                        DragPoint = new Record<Point>();
                    }
                    break;
                case OperationType.DragGeometry:
                    {
                        DragGeometry = new Record<DragGeometryStep>()
                        {
                            Old = new DragGeometryStep(),
                            New = new DragGeometryStep()
                        };
                    }
                    break;
                case OperationType.RotateGeometry:
                case OperationType.ScaleGeometry:
                    {
                        ChangeControlPoints = new Record<ControlPointsStep>()
                        {
                            Old = new ControlPointsStep(),
                            New = new ControlPointsStep()
                        };
                    }
                    break;
                case OperationType.RotatePoint:
                    {
                        RotateAtPoint = new Record<Point>();
                    }
                    break;
                case OperationType.DragPointInPie:
                    {
                        DragPointInPie = new Record<DragPointInPieStep>()
                        {
                            Old = new DragPointInPieStep(),
                            New = new DragPointInPieStep()
                        };
                    }
                    break;
            }

        }
    }

    public class OperationSteps
    {
        public List<Operation> Records { private set; get; } = new List<Operation>();

        /// <summary>
        /// Records[0..CurRecordIndex) can be undone and Records[CurRecordIndex..Count) can be
        /// redone.
        /// </summary>
        public int CurRecordIndex { private set; get; }

        public IUndoRedo UndoRedoObject { set; get; }

        public OperationSteps()
        {

        }

        public OperationSteps(IUndoRedo undoRedoObject)
        {
            UndoRedoObject = undoRedoObject;
        }

        public void Add(Operation operation)
        {
            // A new step after some undos discards the redo tail. Example: 3 records with cursor 1
            // leave 1 record, then the new one is appended, giving Count 2 and cursor 2.
            if (Records.Count > 0 && CurRecordIndex < Records.Count)
            {
                Records.RemoveRange(CurRecordIndex, Records.Count - CurRecordIndex);
            }
            Records.Add(operation);
            CurRecordIndex = Records.Count;//重新定位当前位置
        }
        public bool Undo(Action<Operation> action = null)
        {
            // UndoRedoObject must be set, since it is called without a check. The undone record is
            // Records[CurRecordIndex - 1]. The callback runs after UndoRedoObject.Undo and before
            // the cursor moves. The result says whether another undo remains, so it is false both
            // when nothing happened and after undoing the first record.
            if (CurRecordIndex < 1)
                return false;
            Operation operation = Records[CurRecordIndex - 1];
            UndoRedoObject.Undo(operation);
            if (action != null)
            {
                action(operation);
            }
            CurRecordIndex--;
            return HasLast();
        }
        public bool Redo(Action<Operation> action = null)
        {
            // Mirror of Undo. It applies the record at the cursor, then advances, and returns
            // whether further redo remains.
            if (CurRecordIndex >= Records.Count)
            {
                return false;
            }
            Operation operation = Records[CurRecordIndex];
            UndoRedoObject.Redo(operation);
            if (action != null)
            {
                action(operation);
            }
            CurRecordIndex++;
            return HasNext();
        }
        public bool HasNext()
        {
            return CurRecordIndex < Records.Count;
        }
        public bool HasLast()
        {
            // Moves the cursor back to 0 when the list is empty, before answering.
            if (Records.Count == 0)
            {
                CurRecordIndex = 0;
            }
            return CurRecordIndex > 0;
        }

        public void Reset()
        {
            // Clears both undo and redo history. UndoRedoObject is kept.
            Records.Clear();
            CurRecordIndex = 0;
        }
    }

    /// <summary>
    /// Value pair for one step: the state before (Old) and after (New) the change.
    /// </summary>
    public class Record<T>
    {
        public T Old { set; get; }

        public T New { set; get; }
    }
}
