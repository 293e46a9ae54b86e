namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 多指操作的分类: 稳定, 漫游, 缩放, 旋转 (operaDic 的键 0-3)
    /// </summary>
    public enum OperaType
    {
        stable = 0,

        downUpwithSlideDown = 1,

        downUpwithScalDown = 2,

        downUpwithRoate = 3,
    }
}
