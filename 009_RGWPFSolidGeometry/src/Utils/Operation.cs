using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// 一步可撤销的操作；只有与Type对应的记录有值
    /// </summary>
    public class Operation
    {
        public OperationType Type { get; set; }

        /// <summary>
        /// 操作所在的模式（与Type同名）
        /// </summary>
        public GeometryMode Mode
        {
            get
            {
                switch (Type)
                {
                    case OperationType.Stretch:
                        return GeometryMode.Stretch;
                    case OperationType.Rotate:
                        return GeometryMode.Rotate;
                    case OperationType.Fill:
                        return GeometryMode.Fill;
                    default:
                        return GeometryMode.Unfold;
                }
            }
        }

        /// <summary>
        /// 拉伸：前后的XHeight、YHeight、ZHeight
        /// </summary>
        public Recode<Vector3D> Stretch { get; set; }

        /// <summary>
        /// 旋转：前后相机的UpDirection、LookDirection
        /// </summary>
        public Recode<Vector3D[]> Rotate { get; set; }

        /// <summary>
        /// 填充：按名称记录某个面或线前后的画刷；为空时颜色记在OldInfo、NewInfo里
        /// </summary>
        public Recode<Brush> Fill { get; set; }

        /// <summary>
        /// 操作前的展开状态（或颜色快照），null表示折叠
        /// </summary>
        public ISaveInfo OldInfo { get; set; }

        /// <summary>
        /// 操作后的展开状态（或颜色快照），null表示折叠
        /// </summary>
        public ISaveInfo NewInfo { get; set; }

        /// <summary>
        /// 动画播放中被撤销（恢复时走RedoFast）
        /// </summary>
        public bool IsUndoFast { get; set; }
    }

    /// <summary>
    /// 一次修改前后的值；Undo用Old，Recover用New
    /// </summary>
    public class Recode<T>
    {
        public string Name { get; set; }

        public T Old { get; set; }

        public T New { get; set; }
    }
}
