/*
 * Renders a math card from code, fileID and name, captures it as screenshot JSON, passes that JSON
 * and its Path to InsertAction and closes itself, all inside the constructor, so the window is
 * already closed when the constructor returns.
 */
using Com.Zenvelin.MateAddin.Utils;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls;
using System;
using System.Windows;
using System.Windows.Media.Animation;
using RG.WPF.Math.Controls;
using Newtonsoft.Json;
using RG.WPF.Math.Controls.Model;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// MathInsertWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MathInsertWindow : Window, IClassToolWindow
    {
        Storyboard closeStory;
        Storyboard insertStory;
        public Action CancelAction;
        public Action<string, string> InsertAction;
        private float baseHeight = 640f;
        private float ratio;

        private MathCardControl mathCardControl;

        public MathInsertWindow(string code, int fileID, string name, string data = "", bool isJson = true, float ratio = 0.42f, float baseHeight = 0f, Action cancelAction = null, Action<string, string> insertAction = null)
        {
            InitializeComponent();
            CancelAction = cancelAction;
            InsertAction = insertAction;
            mathCardControl = new MathCardControl(code, fileID, name);
            AddChild(mathCardControl);

            var pic = mathCardControl.CreateElementScreenshot();

            // The screenshot JSON is parsed only to read the image path handed to InsertAction
            // next to it.
            SaveMathInfo info = JsonConvert.DeserializeObject<SaveMathInfo>(pic);
            InsertAction?.Invoke(pic, info.Path);
            this.Close();
        }

        public void Cancel()
        {
        }
    }
}
