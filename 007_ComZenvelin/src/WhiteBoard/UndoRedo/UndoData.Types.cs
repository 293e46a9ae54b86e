using System;
using Com.Zenvelin.MateFiles.Pages;

namespace Com.Zenvelin.WhiteBoard.UndoRedo {
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum ActionType {
        /// <summary>
        /// 无操作
        /// </summary>
        none = -1,

        /// <summary>
        /// 添加
        /// </summary>
        add = 0,

        /// <summary>
        /// 删除
        /// </summary>
        delete = 1,

        /// <summary>
        /// 更新
        /// </summary>
        update = 2,

        /// <summary>
        /// 插入
        /// </summary>
        insert = 3,

        /// <summary>
        /// 移动
        /// </summary>
        move = 4,

        /// <summary>
        /// 橡皮擦
        /// </summary>
        Eraser = 5,

        /// <summary>
        /// 删除列表
        /// </summary>
        DeleteList = 6,

        /// <summary>
        /// 添加列表
        /// </summary>
        AddList = 7,

        /// <summary>
        /// 批量
        /// </summary>
        batch = 8,

        /// <summary>
        /// 清除
        /// </summary>
        clean = 9,

        /// <summary>
        /// 多选删除
        /// </summary>
        multiDelete=10,

        /// <summary>
        /// 清除全部
        /// </summary>
        clear=11,
        /// <summary>
        /// 更改页面橡皮擦模式
        /// </summary>
        ChangePageDeepMode = 12,

        // 同步消息的操作名 (Com.Zenvelin.Mate 的图元、页面消息以字符串发出)
        Save = 13,
        Move = 14,
        Delete = 15,
        Order = 16,
        Update = 17,
        clearShape = 18
    }


    /// <summary>
    /// 操作对象类型
    /// </summary>
    public enum ObjectType {
        /// <summary>
        /// 页面
        /// </summary>
        Page,

        /// <summary>
        /// 基元
        /// </summary>
        Atom
    }

    /// <summary>
    /// 页面动作
    /// </summary>
    public enum PageAction {
        /// <summary>
        /// 无
        /// </summary>
        none,

        /// <summary>
        /// 设置页
        /// </summary>
        set,

        /// <summary>
        /// 设置多页
        /// </summary>
        multiset,

        /// <summary>
        /// 取消设置页
        /// </summary>
        unset,

        /// <summary>
        /// 替换页
        /// </summary>
        replace,

        // 同步消息的页面操作名 (Com.Zenvelin.Mate 的页面消息以字符串发出)
        change,
        UpdatePageAttribute
    }

    /// <summary>
    /// 撤销数据接口
    /// </summary>
    public interface IUndoData {
        /// <summary>
        /// 操作前数据
        /// </summary>
        Object OBeforeObject { set; get; }

        /// <summary>
        /// 操作后数据
        /// </summary>
        Object OAfterObject { set; get; }
    }
}
