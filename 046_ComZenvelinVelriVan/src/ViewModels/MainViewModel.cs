/*
 * Exposes a lazily fetched ToolModules object to data binding, passing through its content and
 * window module lists, plus the GlobalProperty singleton; Init only raises a change notice for
 * Global so bindings re-read it.
 */
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.DataCenter;
using System.Runtime.CompilerServices;

namespace Com.Zenvelin.VelriVan.ViewModels
{
	public class MainViewModel : NotifyObject
	{
		private ToolModules toolModules;

		public ToolModules ToolModules
		{
			get
			{
				if (toolModules == null)
				{
					toolModules = ToolModules.Instances();
				}
				return toolModules;
			}
			set
			{
				if (toolModules != value)
				{
					toolModules = value;
				}
				// Notifies both derived lists even when the value is unchanged; a null assignment
				// makes the next read fetch Instances() again.
				base.RaisePropertyChanged("Modules", "WindowModules");
			}
		}

		public System.Collections.Generic.List<IContentModule> Modules
		{
			get
			{
				if (ToolModules == null)
				{
					return null;
				}
				return ToolModules.ContentModules;
			}
		}

		public System.Collections.Generic.List<IWindowModule> WindowModules
		{
			get
			{
				if (ToolModules == null)
				{
					return null;
				}
				return ToolModules.WindowModules;
			}
		}

		public GlobalProperty Global => GlobalProperty.Instance;

		public MainViewModel()
		{
		}

		public void Init()
		{
			RaisePropertyChanged("Global");
		}

		internal void UnInit()
		{
		}
	}
}
