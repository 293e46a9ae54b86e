namespace Com.Zenvelin.Mate.UIControls {
    using Com.Zenvelin.Mate.Dictionaries;
    using Com.Zenvelin.Mate.Msgs;
    using Com.Zenvelin.Mate.WebInteraction;
    using Com.Zenvelin.MateFiles.Pages;
    using Com.Zenvelin.MQTT.Msgs;
    using EventCore;
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// 白板编辑控件：画布 renderCanvas 与其工具栏 boardControl，由 FileListControl 放进白板窗口。
    /// 画布换页或收到白板消息(MqttInterfaces 转发的推送、清页重放的未同步消息)时，从服务器取当前页的图元并合并到画布上。
    /// </summary>
    public partial class EditControl : UserControl, IDisposable {
        public EditControl() {
            this.InitializeComponent();
            this.boardControl.Init(this.renderCanvas);
            this.boardControl.SetUserBinding(new Binding("UserInfo") {
                Source = MateGlobal.Instance,
                Mode = BindingMode.OneWay
            });
            this.InitEventBus();
        }

        public void InitEventBus() {
            EventBus.GetInstance().Register((long)EventDefines.SlideChanged, this.SlideChangedHandler);
            EventBus.GetInstance().Register<MqttMsgEventData<TextMsg>>(this.SlideChangedHandler);
        }

        public void UnInitEvent() {
            EventBus.GetInstance().UnRegister((long)EventDefines.SlideChanged, this.SlideChangedHandler);
            EventBus.GetInstance().UnRegister<MqttMsgEventData<TextMsg>>(this.SlideChangedHandler);
        }

        /// <summary>
        /// 取当前页在服务器上的内容(含图元)，回来后在界面线程合并到画布；
        /// 未登录、没有文件 Id 或请求失败时什么也不做
        /// </summary>
        public void GetWebCurPage() {
            SlidePage page = this.renderCanvas.CurPage;
            FileContent file = this.renderCanvas.CurFile;
            if (page == null || file == null || string.IsNullOrEmpty(file.FileId) || MateGlobal.Instance.UserInfo.IsEmpty()) {
                return;
            }

            WebInterfaces.Main.GetUserFileById(file.FileId, page.Id).ContinueWith(t => {
                var result = t.Result;
                SlidePage webPage = result.Success && result.Content != null
                    ? result.Content.SlidePages.FirstOrDefault(x => x.Id == page.Id) : null;
                if (webPage != null) {
                    this.Dispatcher.BeginInvoke(new Action(() => this.renderCanvas.UpdatePageAtom(true, webPage)));
                }
            });
        }

        private void SlideChangedHandler(object sender, IEventData eventData) {
            this.Dispatcher.BeginInvoke(new Action(this.GetWebCurPage));
        }

        public void Dispose() {
            this.UnInitEvent();
            this.boardControl.UnInit();
            this.renderCanvas.Dispose();
        }
    }
}
