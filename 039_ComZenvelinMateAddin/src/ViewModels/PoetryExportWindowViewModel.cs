using System;
using System.Collections.Generic;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.SQLite.Model;
using Newtonsoft.Json;
using RG.WPF.Poetry.Controls;
using RG.WPF.Poetry.Controls.Enum;

namespace Com.Zenvelin.MateAddin.ViewModels
{
    /// <summary>
    /// 诗词导出：选中的诗词逐首生成横向预览图插入PPT(每首新起一页)
    /// </summary>
    public class PoetryExportWindowViewModel
    {
        private readonly PoetryExportWindow window;
        private Action<string, string> insertAction;

        /// <summary>
        /// 待导出的诗词与诗人
        /// </summary>
        public List<KeyValuePair<PoetryInfo, PoetryAuthor>> PoetryInfos { get; } = new List<KeyValuePair<PoetryInfo, PoetryAuthor>>();

        public PoetryExportWindowViewModel(PoetryExportWindow window)
        {
            this.window = window;
        }

        public void SetInsertAction(Action<string, string> insertAction)
        {
            this.insertAction = insertAction;
        }

        public void AddExportItem(PoetryInfo info, PoetryAuthor author)
        {
            PoetryInfos.Add(new KeyValuePair<PoetryInfo, PoetryAuthor>(info, author));
        }

        /// <summary>
        /// 导出第一首：预览加载完成后截图插入，再导出下一首，导完隐藏窗口
        /// </summary>
        public void ExportItems()
        {
            if (PoetryInfos.Count == 0)
            {
                window.ClearContent();
                window.Hide();
                return;
            }
            var item = PoetryInfos[0];
            var poetryCardControl = new PoetryCardControl { Poetry = item.Key, Author = item.Value };
            var ppc = new PoemPreviewControl(poetryCardControl) { PptPreview = true, Scene = TARGETSCENE.POETRY, Width = 1920, Height = 1080 };
            ppc.InitCompleted += (s, e) =>
            {
                string json = ppc.CreateElementScreenshot(true, 0, 0);
                insertAction?.Invoke(json, JsonConvert.DeserializeObject<Dictionary<string, object>>(json)["Path"] as string);
                PoetryInfos.Remove(item);
                ExportItems();
            };
            window.SetContent(ppc);
        }

        /// <summary>
        /// 取消：未导出的不再导出
        /// </summary>
        public void Cancel()
        {
            PoetryInfos.Clear();
            window.ClearContent();
            window.Hide();
        }
    }
}
