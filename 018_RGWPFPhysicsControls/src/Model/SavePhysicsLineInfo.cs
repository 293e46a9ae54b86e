using System.Collections.Generic;

namespace RG.WPF.Physics.Controls.Model
{
    /// <summary>
    /// v-t 图卡片的保存信息：各条线的参数，频闪点与面积的开关，播放位置，截图路径。
    /// </summary>
    public class SavePhysicsLineInfo
    {
        public string Id { get; set; }

        public string Path { get; set; }

        public List<SavePhysicsLineItem> Lines { get; set; } = new List<SavePhysicsLineItem>();

        public bool IsShowPoint { get; set; } = true;

        public bool IsShowShardow { get; set; }

        public double Timestep { get; set; }
    }

    /// <summary>
    /// 一条线：加速度、初速度、末速度、时间，以及三个下拉框的索引。
    /// </summary>
    public class SavePhysicsLineItem
    {
        public double AcceleratedSpeed { get; set; }

        public double InitialSpeed { get; set; }

        public double CurrentSpeed { get; set; }

        public double Time { get; set; }

        public int SelectionAcceleratedSpeed { get; set; }

        public int SelectionInitialSpeed { get; set; }

        public int SelectionCurrentSpeed { get; set; }

        public int SelectionTime { get; set; }
    }
}
