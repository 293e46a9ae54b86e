/*
 * Finds drawing tools by reflection, keeps one instance per InkType name, and tracks the active
 * tool and the canvas it draws on. Switching tools stops the old tool, gives the new one the
 * current option settings, and starts it if a canvas is set. Changing the canvas stops the active
 * tool before the change and restarts it on the new canvas. A tool is therefore started once both
 * a tool and a canvas are present, in whichever order they are assigned.
 */
using log4net;
using Com.Zenvelin.MateFiles.Attributes;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// 工具管理器
    /// </summary>
    public class ToolManager
    {
        private IDrawTool activeTool = null;
        private WhiteBoardCanvas framework = null;

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.ToString());

        /// <summary>
        /// Keyed by InkType.ToString(). A later tool with the same InkType replaces the earlier
        /// one.
        /// </summary>
        private Dictionary<string, IDrawTool> tools = new Dictionary<string, IDrawTool>();

        public ToolManager()
        {
            try
            {
                // An exception in the scan or in a tool constructor is logged and ends the scan.
                // Tools added before it stay registered.
                this.InitTools();
            }
            catch (Exception ex)
            {
                log.Error("ToolManager Init", ex);
            }
        }

        public IDrawTool ActiveTool
        {
            get
            {
                return this.activeTool;
            }
            set
            {
                if (this.activeTool != value)
                {
                    if (this.activeTool != null)
                    {
                        this.activeTool.Stop();
                        this.activeTool = null;
                    }
                    this.activeTool = value;

                    if (this.activeTool != null)
                    {
                        // Settings are handed over before Start, so the tool begins with them.
                        this.activeTool.OptionSettings = this.OptionSettings;
                    }

                    // Without a canvas the tool is stored but not started. Setting OwnerElement
                    // later starts it.
                    if (framework == null)
                        return;

                    if (this.activeTool != null)
                    {
                        this.activeTool.Start(framework);
                    }
                }
            }
        }

        /// <summary>
        /// Starts with the default drawing attribute until a caller replaces it.
        /// </summary>
        IAtomAttribute optionSettings = AtomAttribute.DefaultDrawingAttribute;
        public IAtomAttribute OptionSettings
        {
            get { return optionSettings; }
            set { optionSettings = value; }
        }
    
        public WhiteBoardCanvas OwnerElement
        {
            get
            {
                return this.framework;
            }
            set
            {
                if (this.framework != value)
                {
                    if (this.framework != null && this.activeTool != null)
                    {
                        this.activeTool.Stop();
                    }
                    this.framework = value;
                    if (this.framework != null && this.activeTool != null)
                    {
                        this.activeTool.Start(this.framework);
                    }
                }
            }
        }

        internal Dictionary<string, IDrawTool> Tools
        {
            get { return tools; }
        }

        private void AddTool(IDrawTool tool)
        {
            tools[tool.InkType.ToString()] = tool;
        }

        private void InitTools()
        {
            foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
            {
                // A type qualifies only if it is concrete, lives in IDrawTool's own namespace and
                // implements IDrawTool. Activator.CreateInstance also requires it to have a public
                // parameterless constructor.
                if (!type.IsAbstract && type.Namespace == typeof(IDrawTool).Namespace && typeof(IDrawTool).IsAssignableFrom(type))
                {
                    this.AddTool((IDrawTool)Activator.CreateInstance(type));
                }
            }
        }
    }
}
