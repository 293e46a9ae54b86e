using System.Collections.Generic;
using System.Windows;
using RG.WPF.Chinese.Model;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// 格子输入消息
    /// </summary>
    public class MultiInputMessages : RoutedEventArgs
    {
        public MultiInputMessages(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        public CharacterEventMode EventMode { get; set; }

        /// <summary>
        /// 要插入的文字
        /// </summary>
        public string InputString { get; set; } = "";

        /// <summary>
        /// 与 InputString 逐字对应的拼音
        /// </summary>
        public List<PinyinExact> exacts = new List<PinyinExact>();

        /// <summary>
        /// 1 选左边，2 选右边，其它选自己
        /// </summary>
        public int SelectIndex { get; set; }

        /// <summary>
        /// 相对发送格子的偏移
        /// </summary>
        public int Offset { get; set; }
    }
}
