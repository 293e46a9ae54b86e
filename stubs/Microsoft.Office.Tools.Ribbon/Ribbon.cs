// Plain stand-in for the VSTO ribbon designer types (Microsoft.Office.Tools.Ribbon): components that keep what the
// designer sets on them. Office, the host, is not here; RibbonBase.RaiseLoad, RaiseClose and PerformClick stand for
// the host loading, closing and clicking the ribbon.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Core;

#pragma warning disable 1591

namespace Microsoft.Office.Tools
{
    /// <summary>
    /// The add-in's factory for VSTO objects (Globals.Factory).
    /// </summary>
    public class Factory
    {
        private readonly Ribbon.RibbonFactory ribbonFactory = new Ribbon.RibbonFactory();

        public Ribbon.RibbonFactory GetRibbonFactory()
        {
            return ribbonFactory;
        }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
        public RibbonControlEventArgs(RibbonControl control)
        {
            Control = control;
        }

        public RibbonControl Control { get; }
    }

    public class RibbonUIEventArgs : EventArgs
    {
        public RibbonUIEventArgs(IRibbonUI ribbonUI)
        {
            RibbonUI = ribbonUI;
        }

        public IRibbonUI RibbonUI { get; }
    }

    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new RibbonTab();

        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();

        public RibbonButton CreateRibbonButton() => new RibbonButton();

        public RibbonMenu CreateRibbonMenu() => new RibbonMenu();
    }

    /// <summary>
    /// Layout calls only batch the host's redraw; without a host they do nothing.
    /// </summary>
    public abstract class RibbonComponent : Component
    {
        public string Name { get; set; }

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout = true)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public abstract class RibbonControl : RibbonComponent
    {
        public string Label { get; set; }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;
    }

    public class RibbonTab : RibbonComponent
    {
        public string Label { get; set; }

        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonControl
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonButton : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }

        public Image Image { get; set; }

        public bool ShowImage { get; set; }

        public string ScreenTip { get; set; }

        public string SuperTip { get; set; }

        public event RibbonControlEventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, new RibbonControlEventArgs(this));
        }
    }

    public class RibbonMenu : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }

        public Image Image { get; set; }

        public bool ShowImage { get; set; }

        public string ScreenTip { get; set; }

        public string SuperTip { get; set; }

        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    /// <summary>
    /// Base of a designer ribbon. RibbonUI is the host's handle; this stand-in's handle records the last tab
    /// activated.
    /// </summary>
    public class RibbonBase : Component
    {
        private readonly RibbonUIStandIn ribbonUI = new RibbonUIStandIn();

        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public RibbonFactory Factory { get; }

        public string Name { get; set; }

        public string RibbonType { get; set; }

        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        /// <summary>
        /// Null until the host has loaded the ribbon.
        /// </summary>
        public IRibbonUI RibbonUI { get; private set; }

        /// <summary>
        /// The control id of the tab the host shows last, null before any.
        /// </summary>
        public string ActiveTab => ribbonUI.ActiveTab;

        public event RibbonUIEventHandler Load;

        public event EventHandler Close;

        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout = true)
        {
        }

        public void PerformLayout()
        {
        }

        public void PerformDynamicLayout()
        {
        }

        /// <summary>
        /// Host side: the ribbon is shown.
        /// </summary>
        public void RaiseLoad()
        {
            RibbonUI = ribbonUI;
            Load?.Invoke(this, new RibbonUIEventArgs(RibbonUI));
        }

        /// <summary>
        /// Host side: the ribbon is taken down.
        /// </summary>
        public void RaiseClose()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Host side: the user clicks the button of this name, in a group or in a menu; false when there is none.
        /// </summary>
        public bool PerformClick(string controlName)
        {
            RibbonButton button = Tabs.SelectMany(t => t.Groups).SelectMany(g => Flatten(g.Items))
                .OfType<RibbonButton>().FirstOrDefault(b => b.Name == controlName);
            button?.OnClick();
            return button != null;
        }

        private static IEnumerable<RibbonControl> Flatten(IEnumerable<RibbonControl> items)
        {
            foreach (RibbonControl item in items)
            {
                yield return item;
                if (item is RibbonMenu menu)
                {
                    foreach (RibbonControl sub in Flatten(menu.Items))
                    {
                        yield return sub;
                    }
                }
            }
        }

        private class RibbonUIStandIn : IRibbonUI
        {
            public string ActiveTab { get; private set; }

            public void ActivateTab(string ControlID)
            {
                ActiveTab = ControlID;
            }
        }
    }
}
