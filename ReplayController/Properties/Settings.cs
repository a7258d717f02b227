using System.Configuration;

namespace Replay.Properties
{
	/// <summary>
	/// The user settings of the controller, kept per user by the .NET settings provider. The
	/// defaults open a centred window with no unit addresses.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)Synchronized(new Settings());

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		// True until the settings of a previous version have been taken over by Upgrade().
		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool UpgradeRequired
		{
			get { return (bool)this["UpgradeRequired"]; }
			set { this["UpgradeRequired"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public double MainWindowLeft
		{
			get { return (double)this["MainWindowLeft"]; }
			set { this["MainWindowLeft"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public double MainWindowTop
		{
			get { return (double)this["MainWindowTop"]; }
			set { this["MainWindowTop"] = value; }
		}

		// A width or height of 0 means no geometry has been saved yet: the window opens centred.
		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public double MainWindowWidth
		{
			get { return (double)this["MainWindowWidth"]; }
			set { this["MainWindowWidth"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public double MainWindowHeight
		{
			get { return (double)this["MainWindowHeight"]; }
			set { this["MainWindowHeight"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool MainWindowMaximized
		{
			get { return (bool)this["MainWindowMaximized"]; }
			set { this["MainWindowMaximized"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string Unit1IPAddress
		{
			get { return (string)this["Unit1IPAddress"]; }
			set { this["Unit1IPAddress"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string Unit2IPAddress
		{
			get { return (string)this["Unit2IPAddress"]; }
			set { this["Unit2IPAddress"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool Unit2Enabled
		{
			get { return (bool)this["Unit2Enabled"]; }
			set { this["Unit2Enabled"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("False")]
		public bool DisableVideo
		{
			get { return (bool)this["DisableVideo"]; }
			set { this["DisableVideo"] = value; }
		}

		// 0 is the all-channels view, 1..6 a single camera.
		[UserScopedSetting]
		[DefaultSettingValue("0")]
		public int CurrentChannel
		{
			get { return (int)this["CurrentChannel"]; }
			set { this["CurrentChannel"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("5")]
		public int QuickMarkInTimeSec
		{
			get { return (int)this["QuickMarkInTimeSec"]; }
			set { this["QuickMarkInTimeSec"] = value; }
		}

		[UserScopedSetting]
		[DefaultSettingValue("2")]
		public int QuickMarkOutTimeSec
		{
			get { return (int)this["QuickMarkOutTimeSec"]; }
			set { this["QuickMarkOutTimeSec"] = value; }
		}

		// One ShuttleButtonAction index per shuttle button, left to right: MARK IN, MARK OUT,
		// QUICK REPLAY, CUE / PLAY / PAUSE, LIVE / STOP.
		[UserScopedSetting]
		[DefaultSettingValue("1,2,3,8,6")]
		public string ShuttleButtonActions
		{
			get { return (string)this["ShuttleButtonActions"]; }
			set { this["ShuttleButtonActions"] = value; }
		}
	}
}
