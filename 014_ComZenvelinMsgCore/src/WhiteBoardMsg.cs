using System;

namespace Com.Zenvelin.MsgCore
{
    /**
     * 电子白板数据定义
     */
    public class WhiteBoardMsg
    {
        /// <summary>
        /// 添加页面
        /// </summary>
        public const Int64 AddPage = 101;

        /// <summary>
        /// 删除页面
        /// </summary>
        public const Int64 DeletePage = 102;

        /// <summary>
        /// 页码切换通知
        /// </summary>
        public const Int64 PageIndexChanged = 103;

        /// <summary>
        /// 清空当前页面
        /// </summary>
        public const Int64 ClearPage = 104;

        /// <summary>
        /// 更新页面顺序信息
        /// </summary>
        public const Int64 UpdatePages = 105;

        /// <summary>
        /// 更新页面数据
        /// </summary>
        public const Int64 UpdatePage = 106;

        /// <summary>
        /// 页面截图更新
        /// </summary>
        public const Int64 PageThumUpdate = 107;

        /// <summary>
        /// 添加图形
        /// </summary>
        public const Int64 AddShape = 110;

        /// <summary>
        /// 插入图形
        /// </summary>
        public const Int64 InsertShape = 111;

        /// <summary>
        /// 删除图形
        /// </summary>
        public const Int64 DeleteShape = 112;

        /// <summary>
        /// 更新图形
        /// </summary>
        public const Int64 UpdateShape = 113;

        /// <summary>
        /// 清除笔头轨迹
        /// </summary>
        public const Int64 CleanPen = 114;

        /// <summary>
        /// 更新图形
        /// </summary>
        public const Int64 UpdateShapes = 115;

        /// <summary>
        /// 移动图形
        /// </summary>
        public const Int64 MoveShape = 116;

        /// <summary>
        /// 页面坐标系
        /// </summary>
        public const Int64 PageMatrix = 119;

        /// <summary>
        /// pagebg变更
        /// </summary>
        public const Int64 PageBgChange = 131;

        //笔迹擦除事件
        public const Int64 OneStrokeSet = 130;
    }
}
