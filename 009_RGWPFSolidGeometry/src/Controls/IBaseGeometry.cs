using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// Passes the old and new brush when a line or face colour changes.
    /// </summary>
    public delegate void ColorChangedHandler(Brush oldBrush, Brush newBrush);

    /// <summary>
    /// Shared contract for a solid-geometry view, covering display mode, colouring, animation, undo
    /// and redo, and saving or restoring viewport state.
    /// </summary>
    public interface IBaseGeometry
    {
        event ColorChangedHandler LineColorChangedEvent;
        event ColorChangedHandler PageColorChangedEvent;

        bool IsNotPPTPlugin { get;set; }
        OperationSteps Steps { get; }

        int UnfoldList { get; }
        string Title { get; }

        BaseGeometryViewModel BaseViewModel { get; }
        Viewport3D MainViewport { get; }

        System.Action<bool> OnSphereRotate { get; set; }
        System.Action<System.Windows.Media.Media3D.Point3D> OnRotateChanged { get; set; }
        System.Action<System.Windows.Media.Media3D.Point3D> On3DSizeChanged { get; set; }
        System.Action OnStoryboardCompleted { get; set; }
        System.Action<double,double> On2DSizeChanged { get; set; }
        string Id { get; set; }
        /// <summary>
        /// 动画是否进行中
        /// </summary>
        bool Playing { get; }
        /// <summary>
        /// 是否处于插入文本
        /// </summary>
        bool InInserting { get; }

        /// <summary>
        /// 全屏 主要动画样式 扩大缩小
        /// </summary>
        bool? IsExpandAnimation { get; set; }

        /// <summary>
        /// 是否快进而来
        /// </summary>
        bool IsFastforward { get; set; }
        /// <summary>
        /// 撤销还原 每个位置都遍历
        /// </summary>
        /// <param name="action"></param>
        void UndoFast(Action<Operation> action);
        /// <summary>
        /// 恢复
        /// </summary>
        /// <param name="operation"></param>
        void RedoFast(Operation operation);
        /// <summary>
        /// 颜色填充
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="type"></param>
        void SetBrushe(Brush brush,FillType type = FillType.All);
        
        /// <summary>
        /// 随机颜色
        /// </summary>
        void RandomFill();
        /// <summary>
        /// The refreshView flag controls whether the view is redrawn right away after the mode
        /// changes.
        /// </summary>
        void SetMode(GeometryMode mode, bool refreshView = true);
        /// <summary>
        /// 展开动画
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        bool OpenAnimation(int index);
        /// <summary>
        /// 恢复动画
        /// </summary>
        /// <returns></returns>
        bool PutAnimation();
        /// <summary>
        /// 快速进入
        /// </summary>
        void Fastforward();
        /// <summary>
        /// The refreshView flag controls whether the view is redrawn once the animation stops.
        /// </summary>
        void StopAnimation(bool refreshView = true);
        /// <summary>
        /// 初始化viewport3d的信息
        /// </summary>
        /// <param name="info"></param>
        void InitViewPort3DInfo(string info);
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="info"></param>
        /// <param name="isAll"></param>
        void InitGeometryColor(ISaveInfo info,bool? isAll=null);
        /// <summary>
        /// Returns the viewport state as a string, in a form InitViewPort3DInfo reads back.
        /// </summary>
        Task<string> GetViewPort3DInfoAsync();
        ISaveInfo GetViewPortUnfold();
        ISaveInfo GetSaveInfo();
        /// <summary>
        /// Restores an unfold state of the kind returned by GetViewPortUnfold.
        /// </summary>
        void SetViewPortUnfold(ISaveInfo info);
        void BindingLength(FrameworkElement element);
        void ResetViewPort();
        void ResetViewportState(bool animation=false);
        /// <summary>
        /// 默认颜色
        /// </summary>
        void SetDefaultBrush(Brush brush, bool isPage, Brush limitBrush=null);
        /// <summary>
        /// 隐藏基础基础面板
        /// </summary>
        void HideBaseViewPort();
        /// <summary>
        /// 显示基础面板
        /// </summary>
        /// <param name="isRotate">是否进行同步旋转</param>
        void ShowBaseViewPort(bool isRotate);
    }
}
