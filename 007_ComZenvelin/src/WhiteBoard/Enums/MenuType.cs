namespace Com.Zenvelin.WhiteBoard.Enums {
    /// <summary>
    /// 菜单类型
    /// </summary>
    public enum MenuType {
        /// <summary>
        /// 可以换色
        /// </summary>
        CanColorful = 0x400000,
        /// <summary>
        /// 板擦半径编辑
        /// </summary>
        RoundEdit = 0x200000,
        /// <summary>
        /// 可以打开
        /// </summary>
        CanOpen = 0x100000,
        /// <summary>
        /// 扇形
        /// </summary>
        CanPie = 0x80000,
        /// <summary>
        /// 可以伸展
        /// </summary>
        Can2DLine = 0x40000,
        /// <summary>
        /// 可以伸展
        /// </summary>
        Can3DStretch = 0x20000,
        /// <summary>
        /// 可以倾斜
        /// </summary>
        Can3DRotate = 0x10000,
        /// <summary>
        /// 可以平面化
        /// </summary>
        Can3DFill = 0x8000,
        /// <summary>
        /// 可以扩展
        /// </summary>
        Can3DExpand = 0x4000,
        /// <summary>
        /// 可以折叠
        /// </summary>
        Can3DFold = 0x2000,
        /// <summary>
        /// 分隔符
        /// </summary>
        Separator = 0x1000,
        /// <summary>
        /// 课堂工具编辑操作
        /// </summary>
        CanClassToolEdit = 0x0800,
        /// <summary>
        /// 可以变刷
        /// </summary>
        CanPaintBrush = 0x400,
        /// <summary>
        /// 可以键盘输入
        /// </summary>
        CanKeyInput = 0x200,
        /// <summary>
        /// 可以旋转
        /// </summary>
        CanRoate = 0x100,
        /// <summary>
        /// 可以置于顶底
        /// </summary>
        CanBring = 0x80,
        /// <summary>
        /// 可以编辑
        /// </summary>
        CanEdit = 0x40,
        /// <summary>
        /// 可以换色
        /// </summary>
        CanColor = 0x20,
        /// <summary>
        /// 可以全选
        /// </summary>
        CanSelAll = 0x10,
        /// <summary>
        /// 可以复制
        /// </summary>
        CanCopy = 0x8,
        /// <summary>
        /// 可以克隆
        /// </summary>
        CanClone = 0x4,
        /// <summary>
        /// 可以粘贴
        /// </summary>
        CanPaste = 0x2,
        /// <summary>
        /// 可以删除
        /// </summary>
        CanDelete = 0x1,
        /// <summary>
        /// Zero means no menu abilities. A bitwise AND test against CanNone is always zero, so
        /// compare the value for equality instead.
        /// </summary>
        CanNone = 0x0,
        /// <summary>
        /// Every other member is a distinct single bit from 0x1 to 0x400000, so abilities combine
        /// with OR and are tested with AND. 0xffffff sets all 24 low bits and so includes every
        /// defined ability. The enum has no Flags attribute, so ToString on a combined value gives
        /// a number rather than names.
        /// </summary>
        CanAll = 0xffffff,

        // 其它版本的菜单名: 都是上面按钮的别名 (组合), 没有按钮的操作 (移动、缩放、板擦、撤销) 为 CanNone
        None = CanNone,
        Atom = CanNone,
        Move = CanNone,
        Resize = CanNone,
        Zoom = CanNone,
        Eraser = CanNone,
        CanEditSize = CanNone,
        CanCut = CanNone,
        suoFang = CanNone,
        yinCang = CanNone,
        menuType_whiteBoardRevert = CanNone,
        menuType_whiteBoardForward = CanNone,
        Delete = CanDelete,
        close = CanDelete,
        Rotating = CanRoate,
        CanEditColor = CanColorful,
        Common = CanCopy | CanClone | CanDelete,
        Text = CanEdit | CanColor,
        Rectangle = CanColor,
        menuType_whiteBoardCopyPaste = CanCopy | CanPaste,
        menuType_whiteBoardViewCopy = CanClone,
        menuType_whiteBoardUp = CanBring,
        menuType_whiteBoardLayerTop = CanBring,
        menuType_whiteBoardDown = CanBring,
        menuType_whiteBoardGroup = CanDelete,
        PlainGeometry = Can2DLine,
        ShapomEdit = CanEdit,
        ShapomProperty = CanColor,
        ChemistEdit = CanClassToolEdit,
        shouQi = Can3DFold,
        SolidGeometryUnExpandMenu = Can3DStretch | Can3DRotate | Can3DFill | Can3DExpand | CanClone | CanDelete,
        SolidGeometryMenu = SolidGeometryUnExpandMenu | Can3DFold,
        SolidGeometryMenu2 = Can3DExpand | Can3DFold | CanDelete,
        MoreBtnOneModel = Separator,
    }
}
