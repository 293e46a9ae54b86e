using Newtonsoft.Json;
using RG.WPF.BackgroundImages.Interfaces;
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.BackgroundImages.Models
{
    /// <summary>
    /// 背景图页面的基类
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class BgViewBase : UserControl, IBgImgPage
    {
        /// <summary>
        /// 是否为深色模式，与各属性注册的默认值（深色）一致
        /// </summary>
        [JsonProperty("IsDeepColorMode")]
        protected bool isDeepColorMode = true;

        /// <summary>
        /// 控件背景色
        /// </summary>
        [JsonProperty("ControlBackground")]
        public string ControlBackground
        {
            get { return (string)GetValue(ControlBackgroundProperty); }
            set { SetValue(ControlBackgroundProperty, value); }
        }

        /// <summary>
        /// 控件背景色的依赖属性
        /// </summary>
        public static readonly DependencyProperty ControlBackgroundProperty =
            DependencyProperty.Register("ControlBackground", typeof(string), typeof(BgViewBase), new PropertyMetadata("#1C1C1C"));//浅色模式为：#FFFFFF  深色模式为：#1C1C1C

        /// <summary>
        /// 依据深浅色模式修改添加平铺图像的相关属性
        /// </summary>
        /// <param name="isDeepColorMode">是否为深色模式</param>
        /// <returns>是否修改成功</returns>
        public virtual bool ChangeColor(bool isDeepColorMode) => false;

        /// <summary>
        /// 依据保存的json还原颜色等属性
        /// </summary>
        /// <param name="json">页面序列化后的json</param>
        public virtual void UpdateUI(string json)
        {
            if (string.IsNullOrEmpty(json)) return;
            JsonConvert.PopulateObject(json, this);
        }
    }
}
