/*
 * Serializes a class tool for sync: the shape carries the snapshot url, file name and MD5, and
 * reads size, location, info and attached line ids live from its ClassToolBase. ClassToolPeer
 * exposes the same JSON to UI Automation through the Value pattern and maps the tool's bound to
 * screen coordinates.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using log4net;
using Newtonsoft.Json;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public class ClassToolSyncShape : Shape
    {
        private string href;
        private string bakFile;

        private ShapeType name;

        private ClassToolBase classTool;

        /// <summary>
        /// The name is the ShapeType passed in by the tool, not a fixed value.
        /// </summary>
        public override ShapeType Name => name;

        public override bool KeepScale => true;

        public override bool Resizable => false;

        /// <summary>
        /// Height, Width and Location dereference classTool without a check, so a shape built with
        /// the parameterless constructor needs SetClassToolBase before they are read; Info and
        /// UnionAtom return null instead.
        /// </summary>
        [JsonProperty("height")]
        public override double Height => classTool.RealHeight;

        [JsonProperty("width")]
        public override double Width => classTool.RealWidth;

        [JsonProperty("location")]
        public override Point Location => classTool.Location;

        [JsonProperty("url")]
        public string Href
        {
            get
            {
                return href;
            }
            set
            {
                if (href != value)
                {
                    href = value;
                }
            }
        }

        [JsonProperty("bakFile")]
        public string BakFile
        {
            get
            {
                if (string.IsNullOrEmpty(bakFile))
                {
                    // With no snapshot name set, a name built from this object's hash code is
                    // used; SaveFile normally sets it to the href plus ".png".
                    bakFile = GetHashCode().ToString() + ".png";
                }
                return bakFile;
            }

            set
            {
                if (bakFile != value)
                {
                    bakFile = value;
                }
            }
        }

        [JsonProperty("md5")]
        public string FileMd5
        {
            get
            {
                // Computed from the snapshot in the images folder and then kept; while the file is
                // missing the value stays empty, so the next read tries again.
                if (string.IsNullOrEmpty(fileMd5))
                {
                    string file = System.IO.Path.Combine(FileConstants.TempFolder, "images", BakFile);
                    if (File.Exists(file))
                    {
                        fileMd5 = FileUtil.GetFileMD5(file);
                    }
                }

                return fileMd5;
            }
            set { fileMd5 = value; }
        }

        [JsonProperty("info")]
        public object Info
        {
            get { return classTool?.Info; }
        }

        public override List<string> UnionAtom
        {
            get { return classTool?.UnionAtoms.Select(p => p.Id).ToList(); }
        }

        private string fileMd5 = "";

        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public ClassToolSyncShape()
        {
        }

        public ClassToolSyncShape(ShapeType name, ClassToolBase classTool)
        {
            this.name = name;
            this.classTool = classTool;
        }

        public override Shape Clone()
        {
            // Returns the same instance, so a clone shares its href, file names and tool with the
            // source.
            return this;
        }

        public void SetClassToolBase(ShapeType name, ClassToolBase classTool)
        {
            this.name = name;
            this.classTool = classTool;
        }

        public override AutomationPeer OnCreateAutomationPeer(Atom atom)
        {
            return new ClassToolPeer(classTool);
        }
    }

    internal class ClassToolPeer : UIElementAutomationPeer, System.Windows.Automation.Provider.IValueProvider
    {
        private readonly ClassToolBase _content;

        /// <summary>
        /// UI Automation reads the whole serialized Shape as the element's value, while SetValue
        /// ignores its input.
        /// </summary>
        public string Value => Newtonsoft.Json.JsonConvert.SerializeObject(_content.Shape);
        public bool IsReadOnly => false;

        public ClassToolPeer(ClassToolBase content) : base(content)
        {
            _content = content;
        }

        protected override string GetClassNameCore()
        {
            return _content.GetType().Name;
        }

        public override object GetPattern(PatternInterface patternInterface)
        {
            // Only Value is claimed, as this peer implements only IValueProvider.
            if (patternInterface == PatternInterface.Value)
            {
                return this;
            }
            else
            {
                return base.GetPattern(patternInterface);
            }
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }
        protected override System.Windows.Rect GetBoundingRectangleCore()
        {
            // Bound is mapped through the page transform, and then both corners are converted to
            // screen coordinates.
            System.Windows.Rect rect = _content.PagePara.Transform.TransformBounds(_content.Bound);
            return new System.Windows.Rect(_content.PointToScreen(rect.TopLeft), _content.PointToScreen(rect.BottomRight));
        }

        public void SetValue(string value)
        {
        }
    }
}
