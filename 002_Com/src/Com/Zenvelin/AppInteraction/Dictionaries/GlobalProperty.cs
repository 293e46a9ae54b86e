/*
 * Keeps one shared, lazily created object holding session state: the current user, token, view
 * models, network and device flags, and key/value settings from iibMate.ini. The constructor loads
 * the ini file once into the configs dictionary. GetConfig reads that dictionary, and SetConfig
 * updates it and writes the whole file back. Setters for the user, photo view model and network
 * state raise change notifications, and the network setter also publishes an event on the
 * EventBus.
 */
using Altimeter.Models;
using Com.Zenvelin.AppInteraction.UIControls;
using Com.Zenvelin.AppInteraction.ViewModels;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Event;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Com.Zenvelin.AppInteraction.Dictionaries
{
	public class GlobalProperty : NotifyObject
	{
		private readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private MainViewModel mainViewModel;

		private PhotoesViewModel photoesViewModel;

		private bool isNetError = false;

		private static GlobalProperty instance;

		private Dictionary<string, string> configs = new Dictionary<string, string>();
		private UserModel curUser;
		private LastCloseParams lastParams;

		/// <summary>
		/// Never returns null: an unset or null user reads as UserModel.Empty, and each assignment
		/// also stores the user's Id in GlobalConfig under UserId.
		/// </summary>
		public UserModel CurUser
		{
			get
			{
				if (curUser == null)
				{
					return UserModel.Empty;
				}
				return curUser;
			}
			set
			{
				if (value == null)
				{
					value = UserModel.Empty;
				}
				curUser = value;
				GlobalConfig.SetParams("UserId", curUser.Id);
				RaisePropertyChanged(nameof(CurUser));
			}
		}

		public static GlobalProperty Instance
		{
			get
			{
				// Created on first access, and the constructor reads the ini file at that point.
				if (instance == null)
					instance = new GlobalProperty();

				return instance;
			}
		}

		private GlobalProperty()
		{
			InitConfigFiles();
		}

		public string Token { get; set; }

		/// <summary>
		/// True for any non-empty Token; null or empty means logged out.
		/// </summary>
		public bool IsLogin { get => !String.IsNullOrEmpty(Token); }

		public CameraPlayer CameraWin { get; set; }

		/// <summary>
		/// Created on first read if unset; unlike PhotoesViewModel, assigning it raises no change
		/// notification.
		/// </summary>
		public MainViewModel MainViewModel
		{
			get
			{
				if (mainViewModel == null)
				{
					mainViewModel = new MainViewModel();
				}
				return mainViewModel;
			}
			set
			{
				mainViewModel = value;
			}
		}

		public PhotoesViewModel PhotoesViewModel
		{
			get
			{
				if (photoesViewModel == null)
				{
					photoesViewModel = new PhotoesViewModel();
				}
				return photoesViewModel;
			}
			set
			{
				photoesViewModel = value;
				RaisePropertyChanged(nameof(PhotoesViewModel));
			}
		}

		public bool IsNetError
		{
			get => isNetError;
			// Each assignment raises the notification and publishes NetChangedEventData
			// synchronously, even when the value is unchanged.
			set
			{
				isNetError = value;
				RaisePropertyChanged(nameof(IsNetError));
				EventBus.GetInstance().TriggerAction(new NetChangedEventData(isNetError, null));
			}
		}

		public bool IsDeviceIn { get; set; }

		public bool IsCasting { get; set; }
        public LastCloseParams LastParams
        {
            get
            {
                if (lastParams == null)
                {
                    lastParams = new LastCloseParams();
                }
                return lastParams;
            }
            set => lastParams = value;
        }
        public int SettingValue { get; set; } = 20;

		#region 配置文件处理

		/// <summary>
		/// A missing key returns an empty string.
		/// </summary>
		public string GetConfig(string key)
		{
			string curerntValue = null;
			if (configs.TryGetValue(key, out curerntValue))
			{
				return curerntValue;
			}
			return "";
		}

		/// <summary>
		/// The memory copy changes first, then the whole dictionary is written. Returns false when
		/// the write fails. The failure is logged and the memory value stays changed.
		/// </summary>
		public bool SetConfig(string key, string value)
		{
			try
			{
				string path = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
				configs[key] = value;
				// Writes every entry in configs, not only the changed key, to the file under
				// Constants.SectionName.
				FileUtil.WriteSysIni(configs, path, Constants.SectionName);
			}
			catch (Exception e)
			{
				log.Error("SetConfig", e);
				return false;
			}
			return true;
		}

		/// <summary>
		/// A missing file or any read failure leaves an empty dictionary; ArgumentException is
		/// dropped silently and other exceptions are logged.
		/// </summary>
		public void InitConfigFiles()
		{
			string path = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
			try
			{
				if (File.Exists(path))
				{
					configs = FileUtil.GetSysIni(path, Constants.SectionName);
				}
				else
				{
					configs = new Dictionary<string, string>();
				}
			}
			catch (ArgumentException)
			{
				configs = new Dictionary<string, string>();
			}
			catch (Exception e)
			{
				configs = new Dictionary<string, string>();
				log.Error("InitConfigFiles Init", e);
			}
		}

		#endregion
	}
}
