/*
 * Runs the operator window of a replay controller for one or two networked recording units. It
 * checks the unit addresses, opens one control interface per unit, and once every unit has
 * answered, merges their channels into one numbered set of up to six. Device events arrive on
 * other threads and are queued to the UI thread. There, PlayerStateReceived derives the live,
 * edit, ready or replay state and the frame offsets between units from each status report.
 * Operator input from buttons, the T-bar, a 100 ms timer and a shuttle device flows through the
 * Do* methods into the DeviceControl_* helpers, which send each command to the unit owning the
 * current channel, or to every unit in all-channels mode, shifting frame numbers by each unit's
 * offset. Saved replays are kept per channel and written to XML files tied to the units' session
 * IDs.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Text;
using System.Windows;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;

namespace Replay
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Selects which of the three top-level panels uiSwitchMainWindow shows. Each Unit also
		/// keeps its own copy, so Connected can wait until every unit has answered.
		/// </summary>
		private enum ConnectionState
		{
			ReadyToConnect,
			Connecting,
			Connected
		}

		/// <summary>
		/// Derived in PlayerStateReceived from the reported player status; Unknown only lasts until
		/// the first status report.
		/// </summary>
		private enum ReplayState
		{
			Unknown,
			Live,
			Edit,
			Ready,
			Replay
		}

		/// <summary>
		/// The device panel stays Closed until a settings reply from unit 0 moves it to Unlocked.
		/// ConfirmReset is the second step of a reset, and SettingsOpen shows the local preferences
		/// page.
		/// </summary>
		private enum SettingsState
		{
			Closed,
			Unlocked,
			ConfirmReset,
			SettingsOpen
		}

		/// <summary>
		/// Stored as plain integers in shuttleButtonActions and compared in Shuttle_ButtonEvent, so
		/// the order must stay in step with listShuttleButtonActionNames.
		/// </summary>
		private enum ShuttleButtonAction
		{
			None,
			MarkIn,
			MarkOut,
			QuickReplay,
			Save,
			Stop,
			LiveStop,
			PlayPause,
			CuePlayPause,
			Play,
			Pause
		}

		/// <summary>
		/// Connection record for one unit. Index is its position in Units and is also handed to its
		/// ReplayControlInterface, so an event's sender can be mapped back to this entry.
		/// </summary>
		private class Unit
		{
			public readonly int Index;
			public ConnectionState connectionState = ConnectionState.Connecting;
			public readonly IPAddress DeviceIPAddress;
			public readonly IPAddress LocalIPAddress;
			/// <summary>
			/// Filled in from the connected event. Unit 0's channel count decides where unit 1's
			/// channel numbering starts.
			/// </summary>
			public int NumChannels;
			public int SessionID;
			public bool PlayerStateValid;
			public int CurrentLiveFrame;
			/// <summary>
			/// This unit's live frame minus unit 0's, measured once per connection. It is added to
			/// outgoing absolute frames and subtracted from incoming ones.
			/// </summary>
			public int FrameSyncOffset;
			public int Temperature;
			public ReplayControlInterface DeviceInterface;
			/// <summary>
			/// One receiver per channel of this unit; stays null when video is disabled.
			/// </summary>
			public nsVideoStreamReceiver.VideoStreamReceiver[] StreamReceivers;

			public Unit(int index,IPAddress deviceIPAddress,IPAddress localIPAddress)
			{
				Index = index;
				DeviceIPAddress = deviceIPAddress;
				LocalIPAddress = localIPAddress;
			}
		}

		/// <summary>
		/// Static, so every instance shares them. The status brushes colour the mode labels and the
		/// percent brushes mark the active T-bar speed.
		/// </summary>
		private static SolidColorBrush brushChannelInactive = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF808080"));
		private static SolidColorBrush brushChannelActive = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF54CD1B"));
		private static SolidColorBrush brushStatusInactive = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF323232"));
		private static SolidColorBrush brushStatusGreen = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF54CD1B"));
		private static SolidColorBrush brushStatusYellow = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFFFF00"));
		private static SolidColorBrush brushStatusRed = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFEA2E1B"));
		private static SolidColorBrush brushButtonInactive = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF909090"));
		private static SolidColorBrush brushButtonActive = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF54CD1B"));
		private static SolidColorBrush brushTBarPercentActive = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFFFF00"));
		private static SolidColorBrush brushTBarPercentInactive = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF909090"));

		/// <summary>
		/// The pack URIs load the lock icons from the application's own resources.
		/// </summary>
		private static BitmapImage imageLockOpen = new BitmapImage(new Uri("pack://application:,,,/Images/lock_open.png"));
		private static BitmapImage imageLockLocked = new BitmapImage(new Uri("pack://application:,,,/Images/lock_locked.png"));

		/// <summary>
		/// Combo-box labels. The selected index is saved as the action number, so each entry's
		/// position must match its ShuttleButtonAction value.
		/// </summary>
		private string[] listShuttleButtonActionNames =	{"NONE",
														 "MARK IN",
														 "MARK OUT",
														 "QUICK REPLAY",
														 "SAVE",
														 "STOP",
														 "LIVE / STOP",
														 "PLAY / PAUSE",
														 "CUE / PLAY / PAUSE",
														 "PLAY",
														 "PAUSE"
														};
		/// <summary>
		/// The index chosen from this list is written straight into InputVideoMode or
		/// OutputVideoMode, so the order is what the device receives.
		/// </summary>
		private string[] listVideoModeNames = {"1080i 50","1080p 50","2160p 50"};
		/// <summary>
		/// Filled in the constructor; uiUpdateSpeed highlights whichever block's text equals the
		/// formatted speed.
		/// </summary>
		private List<TextBlock> textTBarPercentBlocks = new List<TextBlock>();
		/// <summary>
		/// Indexed by overall channel index 0 to 5, the same numbering that PlayerStateReceived
		/// computes.
		/// </summary>
		private List<TextBlock> textErrorChannels = new List<TextBlock>();

		private double UI_scaleFactor = 1.0;
		/// <summary>
		/// Sum of the channels of all units, recomputed in Connected and used to choose the video
		/// layout.
		/// </summary>
		private int NumActiveChannels = 1;
		/// <summary>
		/// A channel's bitmap is created when its first frame is decoded. Disconnected clears these
		/// entries, so a new connection allocates fresh bitmaps.
		/// </summary>
		private WriteableBitmap[] DecodedVideoFrame = new WriteableBitmap[MaxChannels];
		/// <summary>
		/// The last error text shown for each channel, so a label is only touched when its text
		/// changes.
		/// </summary>
		private string[] ChannelErrorText = new string[MaxChannels];
		private ConnectionState connectionState = ConnectionState.ReadyToConnect;
		private const int MaxUnits = 2;
		private const int MaxChannelsPerUnit = 3;
		/// <summary>
		/// Six channels in total; ReplaysLists gets one extra slot for the all-channels list.
		/// </summary>
		private const int MaxChannels = MaxUnits * MaxChannelsPerUnit;
		/// <summary>
		/// Unit 0's current recording frame, the reference point for live seeks and quick marks.
		/// </summary>
		private int CurrentLiveFrame = 0;
		/// <summary>
		/// Seconds before and after the live frame that DoMarkQuick uses.
		/// </summary>
		private int QuickMarkInTimeSec = 0;
		private int QuickMarkOutTimeSec = 0;
		/// <summary>
		/// At 50 frames per second this means a pair of marks needs at least 50 frames between in
		/// and out.
		/// </summary>
		private const int MinReplayDurationSeconds = 1;

		private Unit[] Units;
		/// <summary>
		/// Index 0 holds the all-channels list and 1 to 6 hold one list per channel; the lists are
		/// created only once connected.
		/// </summary>
		private ObservableCollection<ReplayItem>[] ReplaysLists;
		private ObservableCollection<ReplayItem> CurrentReplaysList;

		private DispatcherTimer SysTickTimer;

		private ReplayState CurrentReplayState = ReplayState.Unknown;
		private const int MaxReplaysInList = 32;
		private const int FramesPerSecond = 50;
		private const int SettingsReadBackDelayMs = 50;
		private int CurrentReplayChannel = 0;
		/// <summary>
		/// Status of the player bound to the current channel, with its frame number already moved
		/// into unit 0's timeline.
		/// </summary>
		private ReplayControlInterface.PlayerState CurrentPlayerState;
		/// <summary>
		/// Frames per tick, indexed by the jog thumb distance. For example, distance 3 seeks 10
		/// frames on every 100 ms tick.
		/// </summary>
		private readonly int[] SeekFramesControl = { 0,1,5,10,25,50,250,500 };
		/// <summary>
		/// T-bar position, with 4 as the midpoint; TBarSlow and TBarSpeed are derived from it.
		/// </summary>
		private int TBarValue = 0;
		private bool TBarSlow = false;
		private int TBarSpeed = 0;
		/// <summary>
		/// Counts 100 ms timer ticks during which held frame buttons don't auto-repeat.
		/// </summary>
		private int FramePlusMinusCoolDownTimer = 0;
		private bool IsRecording = false;
		/// <summary>
		/// Set once per connection after every unit's first status report; reset by Disconnected.
		/// </summary>
		private bool UnitsSynchrozied = false;
		private bool IsReplayReady = false;
		private bool IsManualReplayStarted = false;
		private bool IsManualReplayPlaying = false;
		/// <summary>
		/// The single replay cued most recently; null after a whole list has been cued.
		/// </summary>
		private ReplayItem LastCuedReplay = null;
		private ReplayControlInterface.DeviceSettings CurrentDeviceSettings;
		private int CurrentDeviceTemperature = 0;
		/// <summary>
		/// True while the shuttle ring steers the T-bar during a replay. It keeps the ring from
		/// jogging until the ring returns to centre.
		/// </summary>
		private bool ShuttleControlsTBar = false;
		/// <summary>
		/// Action numbers for the shuttle buttons, read from a comma-separated setting.
		/// </summary>
		private int[] shuttleButtonActions;
		private bool _IsConnectionError = false;
		private SettingsState settingsState = SettingsState.Closed;
		/// <summary>
		/// -1 means no mark; otherwise the value is a frame number in unit 0's timeline.
		/// </summary>
		private int MarkInFrame = -1;
		private int MarkOutFrame = -1;
		/// <summary>
		/// The per-user local data folder, with a trailing backslash so file names can be appended
		/// directly.
		/// </summary>
		public static string LocalApplicationDataFolder
		{
			get
			{
				return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Replay\\";
			}
		}
		/// <summary>
		/// For example, channel 3 gives playlist_03.xml inside the local data folder.
		/// </summary>
		private string GetPlaylistFileName(int Channel)
		{
			return LocalApplicationDataFolder + string.Format("playlist_{0:D2}.xml", Channel);
		}

		/// <summary>
		/// Builds the key that ties a saved playlist to the current device sessions. Channel 0
		/// joins every unit's session ID with underscores, so 17 and 42 give "17_42". Other
		/// channels use the owning unit, found the same way as in CurrentReplayUnit: with 3
		/// channels on unit 0, channel 4 tests (4-1)&lt;3, which is false, so unit 1 is used. A
		/// channel owned by a unit that isn't present, or a null Units, leaves the key empty.
		/// </summary>
		private string MakeSessionID(int Channel)
		{
			string SessionID = "";

			if (Units != null)
			{
				if (Channel == 0)
				{
					foreach(Unit u in Units)
					{
						if (!String.IsNullOrEmpty(SessionID))
						{
							SessionID += "_";
						}

						SessionID += u.SessionID;
					}
				}
				else
				{
					int unitIndex = ((Channel - 1) < Units[0].NumChannels) ? 0 : 1;
					if (unitIndex < Units.Count())
					{
						SessionID = Units[unitIndex].SessionID.ToString();
					}
				}
			}

			return SessionID;
		}

		/// <summary>
		/// Writes an Items document holding the session key, the ReplayItem.LastReplayAdded counter
		/// and one element per item via ToXML. Any exception is swallowed, so a failed save reports
		/// nothing.
		/// </summary>
		private void SavePlaylist(int Channel,ObservableCollection<ReplayItem> List)
		{
			try
			{
				string SessionID = MakeSessionID(Channel);
				XmlTextWriter xmlOut = new XmlTextWriter(GetPlaylistFileName(Channel),Encoding.UTF8);
				xmlOut.Formatting = Formatting.Indented;
				xmlOut.Indentation = 2;
				xmlOut.WriteStartDocument();
				xmlOut.WriteStartElement("Items");
				xmlOut.WriteElementString("SessionID",SessionID);
				xmlOut.WriteElementString("LastAdded",ReplayItem.LastReplayAdded.ToString());
				foreach(ReplayItem ri in List)
				{
					ri.ToXML(xmlOut);
				}

				xmlOut.WriteEndElement();
				xmlOut.WriteEndDocument();
				xmlOut.Close();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Reads the channel's file and appends its items to the given list only when the stored
		/// session key equals the current one, so lists from other device sessions are ignored. Any
		/// exception, such as a missing file or an unparsable LastAdded value, is swallowed, and
		/// items added before it stay in the list.
		/// </summary>
		private void LoadPlaylist(int Channel,ObservableCollection<ReplayItem> List)
		{
			try
			{
				string SessionID = MakeSessionID(Channel);
				XmlDocument xmlIn = new XmlDocument();
				// Without a resolver, DTDs or external references in the file are not fetched.
				xmlIn.XmlResolver = null;
				xmlIn.Load(GetPlaylistFileName(Channel));
				XmlNode xmlItems = xmlIn.SelectSingleNode("Items");
				string SessionIDIn = ReplayItem.GetXML(xmlItems,"SessionID","");
				if (SessionIDIn == SessionID)
				{
					foreach(XmlNode xmlItem in xmlItems.SelectNodes("Item"))
					{
						List.Add(new ReplayItem(xmlItem));
					}

					ReplayItem.LastReplayAdded = int.Parse(ReplayItem.GetXML(xmlItems,"LastAdded",""));
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Called from Disconnected while the units are still set, so the session keys come from
		/// the live units.
		/// </summary>
		private void SaveReplayListsState()
		{
			if (ReplaysLists != null)
			{
				for(int i=0; i<ReplaysLists.Length; i++)
				{
					SavePlaylist(i,ReplaysLists[i]);
				}
			}
		}

		/// <summary>
		/// Needs Units to be set, since the session keys come from them. When every list comes back
		/// empty, the shared counter for added replays is reset.
		/// </summary>
		private void RestoreReplayListsState()
		{
			if (ReplaysLists != null)
			{
				for(int i=0; i<ReplaysLists.Length; i++)
				{
					LoadPlaylist(i,ReplaysLists[i]);
				}

				int TotalReplays = 0;
				for(int i=0; i<ReplaysLists.Length; i++)
				{
					TotalReplays += ReplaysLists[i].Count;
				}

				if (TotalReplays == 0)
				{
					ReplayItem.ResetLastReplayAdded();
				}
			}
		}

		public MainWindow()
		{
			// Scaling runs before the saved geometry is applied, because it reads the window's
			// designed width.
			InitializeComponent();
			UI_SetupScaling();

			// create the application data directory
			if (!Directory.Exists(LocalApplicationDataFolder))
			{
				Directory.CreateDirectory(LocalApplicationDataFolder);
			}

			// upgrade settings if necessary 
			if (Replay.Properties.Settings.Default.UpgradeRequired) {
				// Pulls the earlier stored user settings into the current settings store once,
				// then clears the flag so this doesn't repeat.
				Replay.Properties.Settings.Default.Upgrade();
				Replay.Properties.Settings.Default.UpgradeRequired = false;
				Replay.Properties.Settings.Default.Save();
			}

			// set the window size to fit the screen
			MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;

			// restore main window geometry
			if ((Replay.Properties.Settings.Default.MainWindowWidth > 0) && (Replay.Properties.Settings.Default.MainWindowHeight > 0))
			{
				// A zero stored width or height means no geometry was saved, so the window is
				// centred instead.
				Left = Replay.Properties.Settings.Default.MainWindowLeft;
				Top = Replay.Properties.Settings.Default.MainWindowTop;
				Width = Replay.Properties.Settings.Default.MainWindowWidth;
				Height = Replay.Properties.Settings.Default.MainWindowHeight;

				if (Replay.Properties.Settings.Default.MainWindowMaximized)
				{
					WindowState = WindowState.Maximized;
					// No move cursor on the title area while maximized;
					// WindowTitle_Restore_MouseLeftButtonDown sets it back.
					SizeMovePanel.Cursor = null;
				}
			}
			else
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			// restore connection settings
			if (!String.IsNullOrEmpty(Replay.Properties.Settings.Default.Unit1IPAddress))
			{
				Unit1IPAddress.SetIPAddress(IPAddress.Parse(Replay.Properties.Settings.Default.Unit1IPAddress));
			}

			checkBoxUnit2.IsChecked = Replay.Properties.Settings.Default.Unit2Enabled;
			Unit2IPAddress.Visibility = Replay.Properties.Settings.Default.Unit2Enabled ? Visibility.Visible : Visibility.Hidden;
			if (!String.IsNullOrEmpty(Replay.Properties.Settings.Default.Unit2IPAddress))
			{
				Unit2IPAddress.SetIPAddress(IPAddress.Parse(Replay.Properties.Settings.Default.Unit2IPAddress));
			}

			checkBoxConnectNoVideo.IsChecked = Replay.Properties.Settings.Default.DisableVideo;

			CurrentReplayChannel = Replay.Properties.Settings.Default.CurrentChannel;
			QuickMarkInTimeSec = Replay.Properties.Settings.Default.QuickMarkInTimeSec;
			QuickMarkOutTimeSec = Replay.Properties.Settings.Default.QuickMarkOutTimeSec;

			// For example, "1,2,3,4,5" becomes the action numbers for buttons 0 to 4.
			// Shuttle_ButtonEvent and the settings page both index into this array.
			shuttleButtonActions = Replay.Properties.Settings.Default.ShuttleButtonActions.Split(',').Select(s => int.Parse(s)).ToArray();

			// initialize the shuttle
			nsShuttleXpress.ShuttleXpress ShuttleIn = new nsShuttleXpress.ShuttleXpress();
			// The three events feed Shuttle_ButtonEvent, Shuttle_ShuttleEvent and
			// Shuttle_DialEvent, each of which queues its work to the UI thread.
			ShuttleIn.ButtonEvent += new EventHandler<nsShuttleXpress.ShuttleXpress.ButtonEventArgs>(Shuttle_ButtonEvent);
			ShuttleIn.ShuttleEvent += new EventHandler<nsShuttleXpress.ShuttleXpress.ShuttleEventArgs>(Shuttle_ShuttleEvent);
			ShuttleIn.DialEvent += new EventHandler<nsShuttleXpress.ShuttleXpress.DialEventArgs>(Shuttle_DialEvent);

			// The T-bar midpoint, which TBarChangeValue maps to normal 100% speed.
			TBar.Value = 4;

			comboSettingsVideoModeInput.ItemsSource = listVideoModeNames;
			comboSettingsVideoModeOutput.ItemsSource = listVideoModeNames;

			// Nine blocks; uiUpdateSpeed matches them by their text, not by their position.
			textTBarPercentBlocks.Add(textTBarPercent1);
			textTBarPercentBlocks.Add(textTBarPercent2);
			textTBarPercentBlocks.Add(textTBarPercent3);
			textTBarPercentBlocks.Add(textTBarPercent4);
			textTBarPercentBlocks.Add(textTBarPercent5);
			textTBarPercentBlocks.Add(textTBarPercent6);
			textTBarPercentBlocks.Add(textTBarPercent7);
			textTBarPercentBlocks.Add(textTBarPercent8);
			textTBarPercentBlocks.Add(textTBarPercent9);

			textReplayTimestampReplayLeft.Text = "";

			// Paints every indicator once from the initial field values, before any device is
			// connected.
			uiUpdateChannel();
			uiUpdateReplayState();
			uiUpdatePlaybackState();
			uiUpdateRecordingState();
			uiUpdateSpeed();
			uiUpdateSettings();
			uiUpdateReplaysList();

			textErrorChannels.Add(textErrorChannel1);
			textErrorChannels.Add(textErrorChannel2);
			textErrorChannels.Add(textErrorChannel3);
			textErrorChannels.Add(textErrorChannel4);
			textErrorChannels.Add(textErrorChannel5);
			textErrorChannels.Add(textErrorChannel6);

			// connectionState is still ReadyToConnect here, so this shows the connect panel.
			uiSwitchMainWindow();

			// timer to do things every 100ms
			SysTickTimer = new DispatcherTimer(DispatcherPriority.Render);
			SysTickTimer.Interval = new TimeSpan(0,0,0,0,100);
			SysTickTimer.Tick += SysTickTimer_Elapsed;
			SysTickTimer.Start();
		}

		private IPAddress GetLocalIPAddressFromDeviceIPAddress(IPAddress deviceIPAddress)
		{
			IPAddress localIPAddress = null;
			byte[] b = deviceIPAddress.GetAddressBytes();			// unit IP address, probably in big-endian order :(
			foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach(UnicastIPAddressInformation a in n.GetIPProperties().UnicastAddresses)
				{
					if ((a.Address.AddressFamily == AddressFamily.InterNetwork) && (!IPAddress.IsLoopback(a.Address)))
					{
						byte[] aa = a.Address.GetAddressBytes();
						byte[] m = a.IPv4Mask.GetAddressBytes();		// local adapter mask, probably in big-endian order :(
						bool match = true;
						// do the masked address bytes match?
						for(int i=0; i<4; i++)
						{
							if ((aa[i] & m[i]) != (b[i] & m[i]))
							{
								match = false;
							}
						}

						if (match)
						{
							localIPAddress = a.Address;			// the local IP address we're looking for, still in big-endian
							break;
						}
					}
				}

				if (localIPAddress != null)
				{
					break;
				}
			}

			return localIPAddress;
		}

		/// <summary>
		/// Checks the address fields, saves them, builds the Units array and starts one control
		/// interface per unit. It only reaches Connecting; the switch to Connected happens in
		/// Connected once every unit has answered. An invalid field gets the focus back and the
		/// method returns without changing state.
		/// </summary>
		private void Connect()
		{
			try
			{
				// first connection
				string IPAddress_1_String = Unit1IPAddress.GetIPAddress();
				if (String.IsNullOrEmpty(IPAddress_1_String))
				{
					Unit1IPAddress.FocusOnEmpty();
					return;
				}

				IPAddress IPAddress_1 = IPAddress.Parse(IPAddress_1_String);
				IPAddress LocalIPAddress_1 = GetLocalIPAddressFromDeviceIPAddress(IPAddress_1);

				if (LocalIPAddress_1 == null)
				{
					Unit1IPAddress.FocusOnEmpty();
					return;
				}

				// second connection
				IPAddress IPAddress_2 = null;
				IPAddress LocalIPAddress_2 = null;
				bool Unit2Enabled = checkBoxUnit2.IsChecked.GetValueOrDefault();
				if (Unit2Enabled)
				{
					string IPAddress_2_String = Unit2IPAddress.GetIPAddress();
					if (String.IsNullOrEmpty(IPAddress_2_String))
					{
						Unit2IPAddress.FocusOnEmpty();
						return;
					}

					IPAddress_2 = IPAddress.Parse(IPAddress_2_String);
					LocalIPAddress_2 = GetLocalIPAddressFromDeviceIPAddress(IPAddress_2);
					if (LocalIPAddress_2 == null)
					{
						Unit2IPAddress.FocusOnEmpty();
						return;
					}
				}

				// same ip address is not valid
				if (IPAddress_1.Equals(IPAddress_2))
				{
					Unit2IPAddress.FocusOnEmpty();
					return;
				}

				// save settings
				Replay.Properties.Settings.Default.Unit1IPAddress = Unit1IPAddress.GetIPAddress();
				Replay.Properties.Settings.Default.Unit2Enabled = Unit2Enabled;
				Replay.Properties.Settings.Default.Unit2IPAddress = Unit2IPAddress.GetIPAddress();
				Replay.Properties.Settings.Default.DisableVideo = checkBoxConnectNoVideo.IsChecked.GetValueOrDefault();
				Replay.Properties.Settings.Default.Save();

				// we have the required information, so continue
				Units = new Unit[Unit2Enabled ? MaxUnits : 1];
				Units[0] = new Unit(0,IPAddress_1,LocalIPAddress_1);
				if (Unit2Enabled)
				{
					Units[1] = new Unit(1,IPAddress_2,LocalIPAddress_2);
				}

				// Set before the interfaces are created, so Connected accepts the connect events
				// that follow.
				connectionState = ConnectionState.Connecting;
				_IsConnectionError = false;

				uiSwitchMainWindow();

				foreach(Unit u in Units)
				{
					// Each handler only queues work on the dispatcher, so Connected runs after
					// this method has returned.
					u.DeviceInterface = new ReplayControlInterface(u.Index,u.LocalIPAddress,u.DeviceIPAddress);

					// device event handlers
					u.DeviceInterface.Connected += DeviceConnected;
					u.DeviceInterface.Disconnected += DeviceDisconnected;
					u.DeviceInterface.PlayerStateReceived += DevicePlayerStateReceived;
					u.DeviceInterface.SettingsReceived += DeviceSettingsReceived;
				}
			}
			catch
			{
				// a unit that can't be started ends the attempt, back on the connect page with the error shown
				Disconnected(true);
			}
		}

		/// <summary>
		/// Records the answering unit, then finishes the connection only when the window is still
		/// Connecting and every unit is Connected. The order of the later steps matters: the lists
		/// are created before RestoreReplayListsState fills them, and the stream receivers exist
		/// before DeviceControl_IPOutput reads their local ports.
		/// </summary>
		private void Connected(int unitIndex,ReplayControlInterface.ConnectedEventArgs e)
		{
			if (Units[unitIndex].connectionState == ConnectionState.Connecting)
			{
				Units[unitIndex].connectionState = ConnectionState.Connected;
				Units[unitIndex].NumChannels = e.NumChannels;
				Units[unitIndex].SessionID = e.SessionID;
			}

			// A repeated or late connect event, after the window is already connected or has
			// disconnected, stops here.
			if (connectionState != ConnectionState.Connecting)
			{
				return;
			}

			// check if any units are still connecting
			foreach(Unit u in Units)
			{
				if (u.connectionState != ConnectionState.Connected)
				{
					return;
				}
			}

			connectionState = ConnectionState.Connected;

			NumActiveChannels = 0;
			// For example, two units with 3 channels each give 6.
			foreach(Unit u in Units)
			{
				NumActiveChannels += u.NumChannels;
			}

			if (NumActiveChannels == 1)
			{
				// only one channel so switch to replay-always mode
				CurrentReplayChannel = 1;
			}

			uiInitChannel();

			ReplaysLists = new ObservableCollection<ReplayItem>[MaxChannels + 1];	// add one for the all channels
			for(int i=0; i<ReplaysLists.Length; i++)
			{
				ReplaysLists[i] = new ObservableCollection<ReplayItem>();
			}
			RestoreReplayListsState();
			// Lists are indexed by channel number, so this is the list shown for the restored
			// channel.
			CurrentReplaysList = ReplaysLists[CurrentReplayChannel];
			listReplays.ItemsSource = CurrentReplaysList;

			// reset cached status variables
			IsManualReplayStarted = false;
			IsManualReplayPlaying = false;
			MarkInFrame = -1;
			MarkOutFrame = -1;

			// update the current replay state
			uiUpdateCurrentReplay();

			// start video stream receivers
			if (!Replay.Properties.Settings.Default.DisableVideo)
			{
				// Channel numbers run across units with unit 0 first. With 3+3 channels, unit 1's
				// receivers get 3 to 5, the same index that VideoFrameDecoded uses.
				int ChannelNumber = 0;
				foreach(Unit u in Units)
				{
					u.StreamReceivers = new nsVideoStreamReceiver.VideoStreamReceiver[u.NumChannels];
					for(int i=0; i<u.NumChannels; i++)
					{
						u.StreamReceivers[i] = new nsVideoStreamReceiver.VideoStreamReceiver(ChannelNumber,u.LocalIPAddress,u.DeviceIPAddress,9101);
						u.StreamReceivers[i].FrameDecoded += VideoFrameDecoded;
						ChannelNumber++;
					}
				}

				DeviceControl_IPOutput(true);
			}

			// A new connection starts with the device panel locked.
			settingsState = SettingsState.Closed;
			uiUpdateSettings();

			uiSwitchMainWindow();
		}

		/// <summary>
		/// Tears down every unit and returns to the connect panel; error decides whether the
		/// connect message is shown. The early return makes repeated calls harmless, such as one
		/// per unit's disconnect event or the one from Window_Closed.
		/// </summary>
		private void Disconnected(bool error)
		{
			if (connectionState == ConnectionState.ReadyToConnect)
			{
				return;
			}

			// save the replay lists state
			if (connectionState == ConnectionState.Connected)
			{
				SaveReplayListsState();
			}

			// Must run while connectionState is still Connected, because DeviceControl_IPOutput
			// returns early otherwise.
			DeviceControl_IPOutput(false);

			connectionState = ConnectionState.ReadyToConnect;

			foreach(Unit u in Units)
			{
				if (u.DeviceInterface != null)
				{
					// remove device event handlers
					u.DeviceInterface.Connected -= DeviceConnected;
					u.DeviceInterface.Disconnected -= DeviceDisconnected;
					u.DeviceInterface.PlayerStateReceived -= DevicePlayerStateReceived;
					u.DeviceInterface.SettingsReceived -= DeviceSettingsReceived;

					u.DeviceInterface.Stop();
					u.DeviceInterface.Dispose();

					if (u.StreamReceivers != null)
					{
						foreach(nsVideoStreamReceiver.VideoStreamReceiver r in u.StreamReceivers)
						{
							r.FrameDecoded -= VideoFrameDecoded;
							r.Stop();
							r.Dispose();
						}
					}
				}
			}

			Units = null;
			UnitsSynchrozied = false;
			CurrentDeviceTemperature = 0;

			_IsConnectionError = error;

			windowVideo1.Source = null;
			windowVideo21.Source = null;
			windowVideo22.Source = null;
			windowVideo41.Source = null;
			windowVideo42.Source = null;
			windowVideo43.Source = null;
			windowVideo44.Source = null;
			// Clearing these makes the next connection allocate new bitmaps and bind them to the
			// tiles again.
			for(int i=0; i<MaxChannels; i++)
			{
				DecodedVideoFrame[i] = null;
			}

			IsReplayReady = false;
			IsManualReplayStarted = false;
			IsManualReplayPlaying = false;
			LastCuedReplay = null;

			textReplayTimestampReplayLeft.Text = "";

			uiSwitchMainWindow();
		}

		/// <summary>
		/// Handles one unit's status report on the UI thread. Every report updates that unit's
		/// error labels, and the first report from every unit fixes the frame offsets. Unit 0's
		/// reports drive the live clock and the recording light. Only the unit owning the current
		/// channel sets CurrentPlayerState and the derived replay state.
		/// </summary>
		private void PlayerStateReceived(int unitIndex,ReplayControlInterface.SystemState systemState,ReplayControlInterface.PlayerState[] playersState)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			Units[unitIndex].PlayerStateValid = true;
			Units[unitIndex].CurrentLiveFrame = systemState.CurrentFrame;
			Units[unitIndex].Temperature = systemState.Temperature;

			for(int i=0; i<playersState.Length; i++)
			{
				string errText = "";
				if (playersState[i].IsErrorSSD)
				{
					errText = "NO SSD";
				}
				else if (playersState[i].IsErrorInput)
				{
					errText = "NO SIGNAL";
				}

				// Overall channel index: unit 1's players follow unit 0's. For example, with 3
				// channels on unit 0, unit 1 player 1 lands at index 4.
				int ChanInd = (unitIndex == 0 ? 0 : Units[0].NumChannels) + i;

				if (ChannelErrorText[ChanInd] != errText)
				{
					ChannelErrorText[ChanInd] = errText;
					textErrorChannels[ChanInd].Text = errText;
				}
			}

			// sync units by determining the difference in current frame between unit 1 and all other units, then correcting for that difference
			if (!UnitsSynchrozied)
			{
				bool AllValid = true;
				foreach(Unit u in Units)
				{
					if (!u.PlayerStateValid)
					{
						AllValid = false;
						break;
					}
				}

				if (AllValid)
				{
					// the current frame should be within 1 or 2 frames in all units just reporting back a status, so we
					// can use this to determine the sync offset between the units
					for(int i=1; i<Units.Count(); i++)
					{
						// For example, unit 1 reporting 10005 while unit 0 reports 10002 gives an
						// offset of 3.
						Units[i].FrameSyncOffset = Units[i].CurrentLiveFrame - Units[0].CurrentLiveFrame;
					}

					UnitsSynchrozied = true;
				}
			}

			if (unitIndex == 0)
			{
				CurrentLiveFrame = systemState.CurrentFrame;
				IsRecording = systemState.IsRecording;

				textReplayTimestampLive.Text = FormatTimestamp(CurrentLiveFrame);
			}

			if (CurrentReplayChannel == 0)
			{
				// we get player state only from unit 0
				if (unitIndex != 0)
				{
					return;
				}

				CurrentPlayerState = playersState[0];
			}
			else
			{
				// we get player state only from the unit of the current channel
				if (unitIndex != CurrentReplayUnit())
				{
					return;
				}

				CurrentPlayerState = playersState[CurrentReplayUnitChannel()];
				if (UnitsSynchrozied)
				{
					// Moves the frame into unit 0's timeline; for example, 1003 with offset 3
					// reads as 1000.
					CurrentPlayerState.FrameNo -= Units[unitIndex].FrameSyncOffset;
				}
			}

			textReplayTimestampCurrent.Text = FormatTimestamp(CurrentPlayerState.FrameNo);

			uiUpdatePlaybackState();
			uiUpdateRecordingState();

			// Edit is the fallback, and the checks run from the most specific case down. Live
			// needs forward playback at speed 0 (100%), no more than 50 frames (one second) behind
			// the recording frame. Current 5000 with player 4960 differs by 40, so Live; 4940
			// differs by 60, so Edit.
			ReplayState newState = ReplayState.Edit;
			if (CurrentPlayerState.IsReplayPlaying)
			{
				newState = ReplayState.Replay;
			}
			else if (CurrentPlayerState.IsReplayReady && CurrentPlayerState.IsPaused)
			{
				newState = ReplayState.Ready;
			}
			else if (!CurrentPlayerState.IsPaused && !CurrentPlayerState.IsReverse && (CurrentPlayerState.Speed == 0) && (systemState.CurrentFrame - CurrentPlayerState.FrameNo <= FramesPerSecond))
			{
				newState = ReplayState.Live;
			}
			SetReplayState(newState);

			if (CurrentPlayerState.IsReplayPlaying)
			{
				textReplayTimestampReplayLeft.Text = "- " + FormatTimestamp(CurrentPlayerState.ReplayFramesLeft);
			}

			// Waits until every unit has reported, so the highest temperature covers all units;
			// the label is redrawn only when the value changes.
			if (UnitsSynchrozied)
			{
				int newCurrentDeviceTemperature = 0;
				foreach(Unit u in Units)
				{
					newCurrentDeviceTemperature = Math.Max(newCurrentDeviceTemperature,u.Temperature);
				}

				if (CurrentDeviceTemperature != newCurrentDeviceTemperature)
				{
					CurrentDeviceTemperature = newCurrentDeviceTemperature;
					uiUpdateDeviceTemperature();
				}
			}
		}

		/// <summary>
		/// Only unit 0's settings are used. The first reply while Closed is what unlocks the device
		/// panel; controlLock_Click only sends the request.
		/// </summary>
		private void SettingsReceived(int unitIndex,ReplayControlInterface.DeviceSettings settings)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			// we get settings only from unit 0
			if (unitIndex != 0)
			{
				return;
			}

			CurrentDeviceSettings = settings;

			uiUpdateDeviceSettings();

			// Replies to later read-backs arrive while Unlocked and leave the state as it is.
			if (settingsState == SettingsState.Closed)
			{
				settingsState = SettingsState.Unlocked;
				uiUpdateSettings();
			}
		}

		/// <summary>
		/// Runs on the interface's thread, so the work is queued to the UI thread; the sender's
		/// Index tells which Units entry answered.
		/// </summary>
		private void DeviceConnected(object sender,ReplayControlInterface.ConnectedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				Connected((sender as ReplayControlInterface).Index,e);
			}),
			DispatcherPriority.Render);
		}

		private void DeviceDisconnected(object sender,EventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				// One unit dropping ends the whole connection, with the error message shown.
				Disconnected(true);
			}),
			DispatcherPriority.Render);
		}

		private void DevicePlayerStateReceived(object sender,ReplayControlInterface.PlayerStateReceivedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				PlayerStateReceived((sender as ReplayControlInterface).Index,e.SystemState,e.PlayerState);
			}),
			DispatcherPriority.Render);
		}

		private void DeviceSettingsReceived(object sender,ReplayControlInterface.SettingsReceivedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				SettingsReceived((sender as ReplayControlInterface).Index,e.Settings);
			}),
			DispatcherPriority.Render);
		}

		/// <summary>
		/// Tells each unit which of its streams to send to the matching receiver port. In
		/// all-channels mode every stream starts; otherwise only the stream of the selected channel
		/// does. For example, channel 5 with 3+3 channels starts unit 1 stream 1 and stops all
		/// others. An exception on one unit is swallowed, so the other unit is still updated.
		/// </summary>
		private void DeviceControl_IPOutput(bool enable)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			foreach(Unit unit in Units)
			{
				try
				{
					ReplayControlInterface.IPOutput[] o = new ReplayControlInterface.IPOutput[unit.NumChannels];
					for(int i=0; i<unit.NumChannels; i++)
					{
						o[i].Start = (enable && ((CurrentReplayChannel == 0) || ((unit.Index == CurrentReplayUnit()) && (i == CurrentReplayUnitChannel()))));
						o[i].LocalPort = unit.StreamReceivers[i].LocalPort;
						o[i].StreamNo = i;
					}

					unit.DeviceInterface.IPOutputControl(o);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Sends play, direction and T-bar speed. In all-channels mode every unit gets player 0;
		/// otherwise only the owning unit gets the command, with the 1-based player number within
		/// that unit.
		/// </summary>
		private void DeviceControl_Control(bool play = false,bool reverse = false,bool slow = true,int speed = 0)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			foreach(Unit unit in Units)
			{
				try
				{
					if ((CurrentReplayChannel == 0) || (unit.Index == CurrentReplayUnit()))
					{
						unit.DeviceInterface.Control(CurrentReplayChannel == 0 ? 0 : CurrentReplayUnitChannel() + 1,play,reverse,slow,speed);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Absolute seeks (modifier 0) are moved into each unit's timeline by adding its offset and
		/// are clamped at 0, so frame 1000 becomes 1003 on a unit with offset 3. The non-zero
		/// modifiers the callers use, 1 for forward and 2 for backward steps, are relative, so the
		/// frame count is sent unshifted.
		/// </summary>
		private void DeviceControl_Seek(int frame_no,int modifier = 0)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			foreach(Unit unit in Units)
			{
				try
				{
					if ((CurrentReplayChannel == 0) || (unit.Index == CurrentReplayUnit()))
					{
						unit.DeviceInterface.Seek(CurrentReplayChannel == 0 ? 0 : CurrentReplayUnitChannel() + 1,Math.Max(0,frame_no + (modifier == 0 ? unit.FrameSyncOffset : 0)),modifier);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Each unit gets new ReplayItem copies with their starts shifted by that unit's offset and
		/// clamped at 0, so the items in the saved lists keep unit 0 frame numbers. Durations are
		/// unchanged.
		/// </summary>
		private void DeviceControl_SetPlaylist(ReplayItem[] playlist)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			foreach(Unit unit in Units)
			{
				try
				{
					ReplayItem[] newPlaylist = new ReplayItem[playlist.Count()];
					for(int i=0; i<playlist.Count(); i++)
					{
						newPlaylist[i] = new ReplayItem(Math.Max(0,playlist[i].Start + unit.FrameSyncOffset),playlist[i].Duration);
					}

					if ((CurrentReplayChannel == 0) || (unit.Index == CurrentReplayUnit()))
					{
						unit.DeviceInterface.SetPlaylist(CurrentReplayChannel == 0 ? 0 : CurrentReplayUnitChannel() + 1,newPlaylist);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Routed the same way as DeviceControl_Control, but starts the cued playlist instead of
		/// normal playback.
		/// </summary>
		private void DeviceControl_ReplayStart(bool play = false,bool reverse = false,bool slow = true,int speed = 0)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			foreach(Unit unit in Units)
			{
				try
				{
					if ((CurrentReplayChannel == 0) || (unit.Index == CurrentReplayUnit()))
					{
						unit.DeviceInterface.ReplayStart(CurrentReplayChannel == 0 ? 0 : CurrentReplayUnitChannel() + 1,play,reverse,slow,speed);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Commands go to every unit, whatever channel is selected.
		/// </summary>
		private void DeviceControl_Command(ReplayControlInterface.CommandType commandType)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			foreach(Unit unit in Units)
			{
				try
				{
					unit.DeviceInterface.Command(commandType);
				}
				catch
				{
				}
			}
		}

		private void DeviceControl_ReadSettings()
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			// Settings are read and written only to/from unit 0

			try
			{
				Units[0].DeviceInterface.ReadSettings();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Writes go to every unit so all units share one configuration, while the read-back comes
		/// only from unit 0.
		/// </summary>
		private void DeviceControl_WriteSettings(ReplayControlInterface.DeviceSettings settings)
		{
			if (connectionState != ConnectionState.Connected)
			{
				return;
			}

			foreach(Unit unit in Units)
			{
				try
				{
					unit.DeviceInterface.WriteSettings(settings);
				}
				catch
				{
				}
			}
		}

		private void Window_Loaded(object sender,RoutedEventArgs e)
		{
			DateTime CompileDate = NsApplicationInformation.ApplicationInformation.CompileDate;
			// Appends the build date, in yyyyMMdd form, to the title text.
			controlWindowTitle.Text += " v." + CompileDate.ToString("yyyyMMdd");
		}

		private void Window_ContentRendered(object sender,EventArgs e)
		{
		}

		/// <summary>
		/// When maximized, RestoreBounds is saved, so the next start applies the normal size and
		/// then maximizes from the stored flag. The current channel is saved too and is read back
		/// in the constructor.
		/// </summary>
		private void Window_Closing(object sender,CancelEventArgs e)
		{
			// save main window geometry
			if (WindowState == WindowState.Maximized)
			{
				Replay.Properties.Settings.Default.MainWindowLeft = this.RestoreBounds.Left;
				Replay.Properties.Settings.Default.MainWindowTop = this.RestoreBounds.Top;
				Replay.Properties.Settings.Default.MainWindowWidth = this.RestoreBounds.Width;
				Replay.Properties.Settings.Default.MainWindowHeight = this.RestoreBounds.Height;
				Replay.Properties.Settings.Default.MainWindowMaximized = true;
			}
			else
			{
				Replay.Properties.Settings.Default.MainWindowLeft = this.Left;
				Replay.Properties.Settings.Default.MainWindowTop = this.Top;
				Replay.Properties.Settings.Default.MainWindowWidth = this.Width;
				Replay.Properties.Settings.Default.MainWindowHeight = this.Height;
				Replay.Properties.Settings.Default.MainWindowMaximized = false;
			}

			Replay.Properties.Settings.Default.CurrentChannel = CurrentReplayChannel;
			Replay.Properties.Settings.Default.Save();
		}

		private void Window_Closed(object sender,EventArgs e)
		{
			// stop the system tick timer
			if (SysTickTimer != null)
			{
				// The timer stops first so no tick runs during teardown; Disconnected(false) then
				// saves the lists and releases the units.
				SysTickTimer.Stop();
				SysTickTimer = null;
			}

			Disconnected(false);
		}

		private void Window_LocationChanged(object sender,EventArgs e)
		{
			// Snaps the window to the screen edge when it lands within 7 pixels on either side:
			// Left 5 or -3 becomes 0, while Left 8 stays.
			if ((Left > -8) && (Left < 8))
			{
				Left = 0;
			}
			if ((Top > -8) && (Top < 8))
			{
				Top = 0;
			}
		}


		private void WindowTitle_Close_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			Close();
		}

		private void WindowTitle_Button_Disconnect_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Ignored while still connecting; only a finished connection is torn down here.
			if (connectionState == ConnectionState.Connected) {
				Disconnected(false);
			}

		}

		private void WindowTitle_Minimize_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void WindowTitle_Restore_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			if (WindowState == WindowState.Maximized)
			{
				WindowState = WindowState.Normal;
				SizeMovePanel.Cursor = Cursors.SizeAll;
			}
			else
			{
				// MaxHeight is capped to the maximized primary-screen height before maximizing, as
				// in the constructor.
				MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
				WindowState = WindowState.Maximized;
				SizeMovePanel.Cursor = null;
			}
		}

		private void WindowTitle_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void Hyperlink_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.replay-vendor.example");
		}

		private void SysTickTimer_Elapsed(object sender,EventArgs e)
		{
			DoSysTickTimer();
		}

		private void checkBox_Unit2_Click(object sender,RoutedEventArgs e)
		{
			// Changes the setting in memory only; Connect saves it.
			Replay.Properties.Settings.Default.Unit2Enabled = checkBoxUnit2.IsChecked.GetValueOrDefault();
			Unit2IPAddress.Visibility = Replay.Properties.Settings.Default.Unit2Enabled ? Visibility.Visible : Visibility.Hidden;
		}

		private void ControlConnect_Click(object sender,RoutedEventArgs e)
		{
			Connect();
		}

		private void buttonReplayCameraAll_Click(object sender,RoutedEventArgs e)
		{
			SetChannel(0);
		}

		private void buttonReplayCamera1_Click(object sender,RoutedEventArgs e)
		{
			SetChannel(1);
		}

		private void buttonReplayCamera2_Click(object sender,RoutedEventArgs e)
		{
			SetChannel(2);
		}

		private void buttonReplayCamera3_Click(object sender,RoutedEventArgs e)
		{
			SetChannel(3);
		}

		private void buttonReplayCamera4_Click(object sender,RoutedEventArgs e)
		{
			SetChannel(4);
		}

		private void buttonReplayCamera5_Click(object sender,RoutedEventArgs e)
		{
			SetChannel(5);
		}

		private void buttonReplayCamera6_Click(object sender,RoutedEventArgs e)
		{
			SetChannel(6);
		}

		private void textClockReplayLive_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			DoLive();
		}

		private void textReplayModeLive_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			DoLive();
		}

		private void buttonReplayPlayPause_Click(object sender,RoutedEventArgs e)
		{
			// Decided from the last reported player state, not from a local flag.
			if (CurrentPlayerState.IsPaused)
			{
				DoPlay();
			}
			else
			{
				DoPause();
			}
		}

		private void buttonReplayReverse_Click(object sender,RoutedEventArgs e)
		{
			DoReverse();
		}

		private void DoSeekFrameOrSecond(int modifier)
		{
			// Steps one frame, or one second (50 frames) while Ctrl is held; modifier picks the
			// direction as in DeviceControl_Seek.
			bool ctrlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
			DoSeekFrame(ctrlDown ? FramesPerSecond : 1,modifier);
		}

		private void buttonReplayFrameMinus_Click(object sender,RoutedEventArgs e)
		{
			// Five 100 ms ticks (half a second) pass before DoSysTickTimer starts repeating the
			// held button, so a single click steps only once.
			FramePlusMinusCoolDownTimer = 5;
			DoSeekFrameOrSecond(2);
		}

		private void buttonReplayFramePlus_Click(object sender,RoutedEventArgs e)
		{
			FramePlusMinusCoolDownTimer = 5;
			DoSeekFrameOrSecond(1);
		}

		private void buttonReplayMarkIn_Click(object sender,RoutedEventArgs e)
		{
			DoMarkIn();
		}

		private void buttonReplayMarkOut_Click(object sender,RoutedEventArgs e)
		{
			DoMarkOut();
		}

		private void buttonReplayMarkQuick_Click(object sender,RoutedEventArgs e)
		{
			DoMarkQuick();
		}

		private void textReplayMarkInTime_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			DoGotoMarkIn();
		}

		private void textReplayMarkOutTime_MouseLeftButtonDown(object sender,MouseButtonEventArgs e)
		{
			DoGotoMarkOut();
		}

		private void buttonReplaySave_Click(object sender,RoutedEventArgs e)
		{
			DoSave();
		}

		private void buttonReplayCancel_Click(object sender,RoutedEventArgs e)
		{
			// Clears both marks, then DoStop re-seeks to the current player frame and clears the
			// manual-replay flag.
			DoCancel();
			DoStop();
		}

		private void buttonReplayRepeat_Click(object sender,RoutedEventArgs e)
		{
			// Re-cues the last single replay. Nothing happens after a whole list has been cued,
			// since that clears LastCuedReplay.
			if (LastCuedReplay != null)
			{
				DoCueReplay(LastCuedReplay);
			}
		}

		private void TBar_ValueChanged(object sender,RoutedPropertyChangedEventArgs<double> e)
		{
			// The slider value is rounded to a whole position.
			TBarChangeValue(Convert.ToInt32(e.NewValue));
		}

		private void TBar_MouseDoubleClick(object sender,MouseButtonEventArgs e)
		{
			// Back to the midpoint, 100% speed.
			TBar.Value = 4;
		}

		private void ReplayItem_ButtonReady_Click(object sender,RoutedEventArgs e)
		{
			// Each list row's DataContext is its ReplayItem.
			DoCueReplay((sender as Button).DataContext as ReplayItem);
		}

		private void listReplays_MouseDoubleClick(object sender,MouseButtonEventArgs e)
		{
			DoCueReplay((sender as ListViewItem).Content as ReplayItem);
		}

		private void ReplayItem_ButtonDelete_Click(object sender,RoutedEventArgs e)
		{
			DoDeleteReplay((sender as Button).DataContext as ReplayItem);
		}

		private void buttonReplayCueAll_Click(object sender,RoutedEventArgs e)
		{
			DoCueReplayList();
		}

		private void buttonReplayDeleteAll_Click(object sender,RoutedEventArgs e)
		{
			DoDeleteReplayList();
		}

		private void buttonReplayStop_Click(object sender,RoutedEventArgs e)
		{
			DoStop();
		}

		private void Window_MouseWheel(object sender,MouseWheelEventArgs e)
		{
		}

		private void controlLock_Click(object sender,MouseButtonEventArgs e)
		{
			if (settingsState == SettingsState.Closed)
			{
				// Only requests the settings. The panel unlocks when SettingsReceived gets unit
				// 0's reply, and stays locked if no reply arrives.
				DeviceControl_ReadSettings();
			}
			else if (settingsState == SettingsState.Unlocked)
			{
				settingsState = SettingsState.Closed;
				uiUpdateSettings();
			}
		}

		private void buttonControlRec_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.Unlocked)
			{
				DeviceControl_Command(ReplayControlInterface.CommandType.Rec);
			}
		}

		private void buttonControlStop_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.Unlocked)
			{
				DeviceControl_Command(ReplayControlInterface.CommandType.Stop);
			}
		}

		private void buttonControlReset_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.Unlocked)
			{
				// A reset needs a second, confirming click through buttonReplayResetYes_Click.
				settingsState = SettingsState.ConfirmReset;
				uiUpdateSettings();
			}
		}

		private void buttonReplayResetYes_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.ConfirmReset)
			{
				DoReset();
			}
		}

		private void buttonReplayResetNo_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.ConfirmReset)
			{
				settingsState = SettingsState.Unlocked;
				uiUpdateSettings();
			}
		}

		private void buttonControlLoop_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.Unlocked)
			{
				// Toggles the cached copy first, so the display changes at once.
				CurrentDeviceSettings.LoopRecording = !CurrentDeviceSettings.LoopRecording;
				uiUpdateDeviceSettings();

				DeviceControl_WriteSettings(CurrentDeviceSettings);
				// Pauses the UI thread for SettingsReadBackDelayMs (50 ms) before reading
				// back, giving the device time to apply the write. The read-back then corrects the
				// display if the device refused.
				Thread.Sleep(SettingsReadBackDelayMs);
				DeviceControl_ReadSettings();
			}
		}

		private void buttonControlAuto_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.Unlocked)
			{
				// Same write, wait and read-back sequence as the loop button.
				CurrentDeviceSettings.AutoStart = !CurrentDeviceSettings.AutoStart;
				uiUpdateDeviceSettings();

				DeviceControl_WriteSettings(CurrentDeviceSettings);
				Thread.Sleep(SettingsReadBackDelayMs);
				DeviceControl_ReadSettings();
			}
		}

		private void comboSettingsVideoModeInput_SelectionChanged(object sender,SelectionChangedEventArgs e)
		{
			// The Unlocked check also keeps the selection that uiUpdateDeviceSettings sets while
			// Closed, on the first settings reply, from being written back.
			if (settingsState == SettingsState.Unlocked)
			{
				CurrentDeviceSettings.InputVideoMode = comboSettingsVideoModeInput.SelectedIndex;
				uiUpdateDeviceSettings();

				DeviceControl_WriteSettings(CurrentDeviceSettings);
				Thread.Sleep(SettingsReadBackDelayMs);
				DeviceControl_ReadSettings();

			}
		}

		private void comboSettingsVideoModeOutput_SelectionChanged(object sender,SelectionChangedEventArgs e)
		{
			// Same guard, and the same write, wait and read-back sequence, as the input mode.
			if (settingsState == SettingsState.Unlocked)
			{
				CurrentDeviceSettings.OutputVideoMode = comboSettingsVideoModeOutput.SelectedIndex;
				uiUpdateDeviceSettings();

				DeviceControl_WriteSettings(CurrentDeviceSettings);
				Thread.Sleep(SettingsReadBackDelayMs);
				DeviceControl_ReadSettings();
			}
		}

		private void buttonSettingsOpen_Click(object sender,RoutedEventArgs e)
		{
			// Only opens from Closed. The controls are loaded from the current values, so Cancel
			// only needs to close the panel.
			if (settingsState == SettingsState.Closed)
			{
				sliderMarkInTime.Value = QuickMarkInTimeSec;
				sliderMarkOutTime.Value = QuickMarkOutTimeSec;

				comboSettingsShuttleButton1.ItemsSource = listShuttleButtonActionNames;
				comboSettingsShuttleButton2.ItemsSource = listShuttleButtonActionNames;
				comboSettingsShuttleButton3.ItemsSource = listShuttleButtonActionNames;
				comboSettingsShuttleButton4.ItemsSource = listShuttleButtonActionNames;
				comboSettingsShuttleButton5.ItemsSource = listShuttleButtonActionNames;
				// shuttleButtonActions needs at least five entries here.
				comboSettingsShuttleButton1.SelectedIndex = shuttleButtonActions[0];
				comboSettingsShuttleButton2.SelectedIndex = shuttleButtonActions[1];
				comboSettingsShuttleButton3.SelectedIndex = shuttleButtonActions[2];
				comboSettingsShuttleButton4.SelectedIndex = shuttleButtonActions[3];
				comboSettingsShuttleButton5.SelectedIndex = shuttleButtonActions[4];

				settingsState = SettingsState.SettingsOpen;
				uiUpdateSettings();
			}
		}

		private void buttonSettingsSave_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.SettingsOpen)
			{
				// Copies the controls back, stores the actions as a comma-separated list along
				// with the quick-mark times, then closes the panel.
				QuickMarkInTimeSec = (int)sliderMarkInTime.Value;
				QuickMarkOutTimeSec = (int)sliderMarkOutTime.Value;

				shuttleButtonActions[0] = comboSettingsShuttleButton1.SelectedIndex;
				shuttleButtonActions[1] = comboSettingsShuttleButton2.SelectedIndex;
				shuttleButtonActions[2] = comboSettingsShuttleButton3.SelectedIndex;
				shuttleButtonActions[3] = comboSettingsShuttleButton4.SelectedIndex;
				shuttleButtonActions[4] = comboSettingsShuttleButton5.SelectedIndex;

				Replay.Properties.Settings.Default.ShuttleButtonActions = string.Join(",",shuttleButtonActions.Select(i => i.ToString()).ToArray());
				Replay.Properties.Settings.Default.QuickMarkInTimeSec = QuickMarkInTimeSec;
				Replay.Properties.Settings.Default.QuickMarkOutTimeSec = QuickMarkOutTimeSec;
				Replay.Properties.Settings.Default.Save();

				settingsState = SettingsState.Closed;
				uiUpdateSettings();
			}
		}

		private void buttonSettingsCancel_Click(object sender,RoutedEventArgs e)
		{
			if (settingsState == SettingsState.SettingsOpen)
			{
				settingsState = SettingsState.Closed;
				uiUpdateSettings();
			}
		}

		private void Shuttle_DialEvent(object sender,nsShuttleXpress.ShuttleXpress.DialEventArgs e)
		{
			// Each dial step moves one frame, or one second with Ctrl: clockwise goes forward (1),
			// anticlockwise goes back (2). The enable checks make the dial obey the same lock as
			// the frame buttons, which are disabled during a replay.
			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					if (e.Clockwise)
					{
						if (buttonReplayFrameMinus.IsEnabled)
						{
							DoSeekFrameOrSecond(1);
						}
					}
					else
					{
						if (buttonReplayFramePlus.IsEnabled)
						{
							DoSeekFrameOrSecond(2);
						}
					}
				}),
				DispatcherPriority.Render
			);
		}

		private void Shuttle_ShuttleEvent(object sender,nsShuttleXpress.ShuttleXpress.ShuttleEventArgs e)
		{
			// During a replay the ring position, clamped to -4..4, sets the T-bar directly; for
			// example, -2 gives position 2, which is 33% speed. Otherwise the ring drives the jog
			// thumb, which DoSysTickTimer turns into seeks.
			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					if (CurrentReplayState == ReplayState.Replay)
					{
						ShuttleControlsTBar = true;
						TBar.Value = 4 + Math.Min(4,Math.Max(-4,e.Position));
					}
					else if (thumbReplay.IsEnabled)
					{
						// After a replay that the ring was steering, jogging stays off until the
						// ring is back at centre; the T-bar then returns to 100%.
						if (ShuttleControlsTBar && e.Position == 0)
						{
							ShuttleControlsTBar = false;
							TBar.Value = 4;
						}

						if (!ShuttleControlsTBar)
						{
							thumbReplay.SetDistance(e.Position);
						}
					}
				}),
				DispatcherPriority.Render
			);
		}

		private void Shuttle_ButtonEvent(object sender,nsShuttleXpress.ShuttleXpress.ButtonEventArgs e)
		{
			// Maps the button index through shuttleButtonActions to a ShuttleButtonAction value.
			// Most actions first check the matching on-screen control or the replay state, so the
			// shuttle follows the same limits as the window. An index past the end of the array
			// throws and is swallowed.
			if (!e.IsPressed)	// only do on button-down
			{
				return;
			}

			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					try
					{
						switch(shuttleButtonActions[e.ButtonIndex])
						{
							case (int)ShuttleButtonAction.MarkIn: if (buttonReplayMarkIn.IsEnabled) { DoMarkIn(); } break;
							case (int)ShuttleButtonAction.MarkOut: if (buttonReplayMarkOut.IsEnabled) { DoMarkOut(); } break;
							case (int)ShuttleButtonAction.QuickReplay: if (buttonReplayMarkQuick.IsEnabled) { DoMarkQuick(); } break;
							case (int)ShuttleButtonAction.Save: if (buttonReplaySave.IsEnabled) { DoSave(); } break;
							case (int)ShuttleButtonAction.Stop: if (CurrentReplayState == ReplayState.Replay) { DoStop(); } break;
							case (int)ShuttleButtonAction.LiveStop: if (CurrentReplayState == ReplayState.Replay) { DoStop(); } else { DoLive(); } break;
							case (int)ShuttleButtonAction.PlayPause: if (CurrentPlayerState.IsPaused) { DoPlay(); } else { DoPause(); } break;
							case (int)ShuttleButtonAction.CuePlayPause:	// if replay is cued/ready; play
																		if ((IsReplayReady) && (CurrentReplayState == ReplayState.Ready)) { DoPlay(); }
																		// if replay playing; pause
																		else if (CurrentReplayState == ReplayState.Replay) { DoPause(); }
																		else
																		{
																			// if we have a last-played replay; repeat it
																			if (LastCuedReplay != null)
																			{
																				DoRepeatLast();
																			}
																			// otherwise if there's a replay in the list, cue the first one
																			else if (CurrentReplaysList.Count > 0)
																			{
																				DoCueReplay(CurrentReplaysList[0]);
																			}
																		}
																		break;
							case (int)ShuttleButtonAction.Play: DoPlay(); break;
							case (int)ShuttleButtonAction.Pause: DoPause(); break;
						}
					}
					catch
					{
					}
				}),
				DispatcherPriority.Render
			);
		}

		private void UI_SetupScaling()
		{
		    // On screens narrower than 1920 pixels, the whole layout is scaled to fit the width.
		    // For example, a 1280-pixel screen with a 1920-pixel window gives a factor of about
		    // 0.667, which also shrinks the height and minimum height, and a warning is shown.
		    double currentScreenWidth = SystemParameters.PrimaryScreenWidth;
            if (currentScreenWidth < 1920)
            {
                UI_scaleFactor = currentScreenWidth / this.Width;
                WindowRoot.LayoutTransform = new System.Windows.Media.ScaleTransform(UI_scaleFactor, UI_scaleFactor);
                this.Width = currentScreenWidth;
                this.MinWidth = currentScreenWidth;
                this.Height *= UI_scaleFactor;
                this.MinHeight *= UI_scaleFactor;
                ScalingWaring.Visibility = Visibility.Visible;
            }
        }

		private void uiSwitchMainWindow()
		{
			// Exactly one of the three panels is visible, matching connectionState.
			WindowConnect.Visibility = (connectionState == ConnectionState.ReadyToConnect) ? Visibility.Visible : Visibility.Hidden;
			WindowConnecting.Visibility = (connectionState == ConnectionState.Connecting) ? Visibility.Visible : Visibility.Hidden;
			WindowMain.Visibility = (connectionState == ConnectionState.Connected) ? Visibility.Visible : Visibility.Hidden;
			ControlConnectMessage.Visibility = (_IsConnectionError) ? Visibility.Visible : Visibility.Hidden;
			button_Disconnect.Visibility = (connectionState == ConnectionState.Connected) ? Visibility.Visible : Visibility.Hidden;
		}

		private void uiUpdateReplayState()
		{
			// During a replay the jog, frame, mark and repeat controls are disabled and no list
			// item can be cued; the remaining-time label shows while a replay plays or is cued.
			textReplayModeLive.Foreground = (CurrentReplayState == ReplayState.Live) ? brushStatusGreen : brushStatusInactive;
			textReplayModeEdit.Foreground = (CurrentReplayState == ReplayState.Edit) ? brushStatusYellow : brushStatusInactive;
			textReplayModeReady.Foreground = (CurrentReplayState == ReplayState.Ready) ? brushStatusGreen : brushStatusInactive;
			textReplayModeReplay.Foreground = (CurrentReplayState == ReplayState.Replay) ? brushStatusRed : brushStatusInactive;

			bool v = (CurrentReplayState != ReplayState.Replay);
			thumbReplay.IsEnabled = v;
			buttonReplayFrameMinus.IsEnabled = v;
			buttonReplayFramePlus.IsEnabled = v;
			buttonReplayMarkIn.IsEnabled = v;
			buttonReplayMarkOut.IsEnabled = v;
			buttonReplayMarkQuick.IsEnabled = v;
			buttonReplayRepeat.IsEnabled = v;

			textReplayTimestampReplayLeft.Visibility = (CurrentPlayerState.IsReplayPlaying || (CurrentReplayState == ReplayState.Ready)) ? Visibility.Visible : Visibility.Hidden;

			buttonReplayStop.Visibility = (CurrentPlayerState.IsReplayPlaying) ? Visibility.Visible : Visibility.Hidden;
			buttonReplaysListCueAll.Visibility = (!CurrentPlayerState.IsReplayPlaying) ? Visibility.Visible : Visibility.Hidden;

			if (CurrentReplaysList != null)
			{
				foreach(ReplayItem i in CurrentReplaysList)
				{
					i.CanCue = !CurrentPlayerState.IsReplayPlaying;
				}
			}
		}

		private void uiInitChannel()
		{
			// The all-channels button only appears with more than one channel.
			buttonReplayCameraAll.Visibility = (NumActiveChannels > 1) ? Visibility.Visible : Visibility.Hidden;
			buttonReplayCamera1.Visibility = Visibility.Visible;
			buttonReplayCamera2.Visibility = (NumActiveChannels >= 2) ? Visibility.Visible : Visibility.Hidden;
			buttonReplayCamera3.Visibility = (NumActiveChannels >= 3) ? Visibility.Visible : Visibility.Hidden;
			buttonReplayCamera4.Visibility = (NumActiveChannels >= 4) ? Visibility.Visible : Visibility.Hidden;
			buttonReplayCamera5.Visibility = (NumActiveChannels >= 5) ? Visibility.Visible : Visibility.Hidden;
			buttonReplayCamera6.Visibility = (NumActiveChannels >= 6) ? Visibility.Visible : Visibility.Hidden;

			uiUpdateChannel();
		}

		private void uiUpdateChannel()
		{
			// With one channel only its label is lit. A selected channel uses the single view;
			// all-channels mode uses the 2-up grid for 2 channels, the 4-up grid for 3 or 4 and
			// the 6-up grid for 5 or 6. frameVideo44 and frameVideo66 appear only at exactly 4 and
			// 6 channels.
			if (NumActiveChannels == 1)
			{
				textChannel1.Foreground = brushChannelActive;
			}
			else
			{
				textChannelAll.Foreground = (CurrentReplayChannel == 0) ? brushChannelActive : brushChannelInactive;
				textChannel1.Foreground = (CurrentReplayChannel == 1) ? brushChannelActive : brushChannelInactive;
				textChannel2.Foreground = (CurrentReplayChannel == 2) ? brushChannelActive : brushChannelInactive;
				textChannel3.Foreground = (CurrentReplayChannel == 3) ? brushChannelActive : brushChannelInactive;
				textChannel4.Foreground = (CurrentReplayChannel == 4) ? brushChannelActive : brushChannelInactive;
				textChannel5.Foreground = (CurrentReplayChannel == 5) ? brushChannelActive : brushChannelInactive;
				textChannel6.Foreground = (CurrentReplayChannel == 6) ? brushChannelActive : brushChannelInactive;
			}

			gridVideo1.Visibility = (CurrentReplayChannel != 0) ? Visibility.Visible : Visibility.Hidden;
			gridVideo2.Visibility = ((CurrentReplayChannel == 0) && (NumActiveChannels == 2)) ? Visibility.Visible : Visibility.Hidden;
			gridVideo4.Visibility = ((CurrentReplayChannel == 0) && (NumActiveChannels >= 3) && (NumActiveChannels <= 4)) ? Visibility.Visible : Visibility.Hidden;
			gridVideo6.Visibility = ((CurrentReplayChannel == 0) && (NumActiveChannels >= 5) && (NumActiveChannels <= 6)) ? Visibility.Visible : Visibility.Hidden;

			frameVideo44.Visibility = (NumActiveChannels == 4) ? Visibility.Visible : Visibility.Hidden;
			frameVideo66.Visibility = (NumActiveChannels == 6) ? Visibility.Visible : Visibility.Hidden;
		}

		private void uiUpdatePlaybackState()
		{
			textButtonPlay.Foreground = (!CurrentPlayerState.IsPaused) ? brushButtonActive : brushButtonInactive;
			textButtonPause.Foreground = (CurrentPlayerState.IsPaused) ? brushButtonActive : brushButtonInactive;
			textButtonReverse.Foreground = (CurrentPlayerState.IsReverse) ? brushButtonActive : brushButtonInactive;
		}

		private void uiUpdateRecordingState()
		{
			textReplayModeRec.Foreground = (IsRecording) ? brushStatusRed : brushStatusInactive;
		}

		private void uiUpdateSpeed()
		{
			// Shows the speed as a percentage: slow positions divide and fast ones multiply.
			// TBarSpeed 2 gives 33% slow or 300% fast, and 0 gives 100% either way. The T-bar
			// label whose text equals the result is highlighted.
			double value;
			if (TBarSlow)
			{
				value = 100.0 / (TBarSpeed + 1);
			}
			else
			{
				value = 100.0 * (TBarSpeed + 1);
			}

			string s = string.Format("{0:N0}%",value);
			textSpeed.Text = s;
			foreach(TextBlock tb in textTBarPercentBlocks)
			{
				tb.Foreground = (tb.Text == s) ? brushTBarPercentActive : brushTBarPercentInactive;
			}
		}

		private void uiUpdateCurrentReplay()
		{
			// The duration counts both marked frames: in 1000 and out 1099 give 100 frames, shown
			// as 00:00:02.00.
			textButtonReplayMarkIn.Foreground = (MarkInFrame != -1) ? brushButtonActive : brushButtonInactive;
			textButtonReplayMarkOut.Foreground = (MarkOutFrame != -1) ? brushButtonActive : brushButtonInactive;

			if (MarkInFrame != -1)
			{
				textReplayMarkInTime.Text = FormatTimestamp(MarkInFrame);
			}

			textReplayMarkInTime.Visibility = (MarkInFrame != -1) ? Visibility.Visible : Visibility.Hidden;

			if (MarkOutFrame != -1)
			{
				textReplayMarkOutTime.Text = FormatTimestamp(MarkOutFrame);
			}

			textReplayMarkOutTime.Visibility =  (MarkOutFrame != -1) ? Visibility.Visible : Visibility.Hidden;

			textButtonReplayMarkQuick.Visibility = Visibility.Visible;

			bool IsValid = IsCurrentMarkValid();
			textReplayDuration.Visibility = (IsValid) ? Visibility.Visible : Visibility.Hidden;
			if (IsValid)
			{
				textReplayDuration.Text = FormatTimestamp(MarkOutFrame - MarkInFrame + 1);
			}

			buttonReplaySave.Visibility = (IsValid) ? Visibility.Visible : Visibility.Hidden;
			buttonReplayCancel.Visibility = (MarkInFrame != -1) || (MarkOutFrame != -1) ? Visibility.Visible : Visibility.Hidden;
			buttonReplayRepeat.Visibility = Visibility.Visible;
		}

		private void uiUpdateReplaysList()
		{
			// Cue-all and delete-all are enabled only while the current list has items.
			bool v = (CurrentReplaysList != null) && (CurrentReplaysList.Count > 0);
			buttonReplaysListCueAll.IsEnabled = v;
			buttonReplaysListDeleteAll.IsEnabled = v;
		}

		private void uiUpdateSettings()
		{
			// The lock icon shows open only in Unlocked; the replay list is hidden only while the
			// settings page is open.
			listReplays.Visibility = (settingsState != SettingsState.SettingsOpen) ? Visibility.Visible : Visibility.Hidden;
			controlReplayList.Visibility = (settingsState != SettingsState.SettingsOpen) ? Visibility.Visible : Visibility.Hidden;

			controlDevice.Visibility = ((settingsState == SettingsState.Closed) || (settingsState == SettingsState.Unlocked)) ? Visibility.Visible : Visibility.Hidden;
			controlLock.Source = (settingsState == SettingsState.Unlocked) ? imageLockOpen : imageLockLocked;
			buttonSettingsOpen.Visibility = (settingsState == SettingsState.Closed) ? Visibility.Visible : Visibility.Hidden;
			controlSettingsArea1.Visibility = (settingsState == SettingsState.Unlocked) ? Visibility.Visible : Visibility.Hidden;
			controlSettingsArea2.Visibility  = (settingsState == SettingsState.Unlocked) ? Visibility.Visible : Visibility.Hidden;
			controlSettings.Visibility = (settingsState == SettingsState.SettingsOpen) ? Visibility.Visible : Visibility.Hidden;
			controlConfirmReset.Visibility = (settingsState == SettingsState.ConfirmReset) ? Visibility.Visible : Visibility.Hidden;
		}

		private void uiUpdateDeviceSettings()
		{
			buttonControlLoopText.Foreground = (CurrentDeviceSettings.LoopRecording) ? brushStatusGreen : brushStatusInactive;
			buttonControlAutoText.Foreground = (CurrentDeviceSettings.AutoStart) ? brushStatusGreen : brushStatusInactive;

			comboSettingsVideoModeInput.SelectedIndex = CurrentDeviceSettings.InputVideoMode;
			comboSettingsVideoModeOutput.SelectedIndex = CurrentDeviceSettings.OutputVideoMode;
		}

		private void uiUpdateDeviceTemperature()
		{
			textDeviceTemperature.Text = String.Format("+{0}°C",CurrentDeviceTemperature);
			// 70 °C and above turns the label red.
			textDeviceTemperature.Foreground = (CurrentDeviceTemperature >= 70) ? brushStatusRed : brushTBarPercentInactive;
		}

		private void SetReplayState(ReplayState newState)
		{
			// Acts only on a real change. Leaving Ready drops the cue flag. Entering Replay clears
			// the marks and records that a manual replay is running. Leaving Replay after such a
			// replay calls DoStop once, because DoStop clears IsManualReplayStarted.
			if (CurrentReplayState != newState)
			{
				CurrentReplayState = newState;

				if (IsReplayReady && (CurrentReplayState != ReplayState.Ready))
				{
					IsReplayReady = false;
				}

				if (CurrentReplayState == ReplayState.Replay)
				{
					// clear the current marks
					DoCancel();

					// we are in replay mode now
					if (IsManualReplayStarted && !IsManualReplayPlaying)
					{
						IsManualReplayPlaying = true;
					}
				}

				if (IsManualReplayStarted && IsManualReplayPlaying && (CurrentReplayState != ReplayState.Replay))
				{
					// we were in a manual replay but we have now left replay mode and are stopped, so do a replay stop
					DoStop();
				}

				if ((CurrentReplayState != ReplayState.Ready) && (CurrentReplayState != ReplayState.Replay))
				{
					textReplayTimestampReplayLeft.Text = "";
				}

				uiUpdateReplayState();
			}
		}

		// return the unit index for the current channel
		private int CurrentReplayUnit()
		{
			// No units, or all-channels mode, both give unit 0. With 3 channels on unit 0,
			// channels 4 to 6 map to unit 1.
			if (Units == null)
			{
				return 0;
			}

			if (CurrentReplayChannel == 0)
			{
				return 0;
			}

			// if the channel fits in the first unit, return 0, otherwise return 1
			return ((CurrentReplayChannel - 1) < Units[0].NumChannels) ? 0 : 1;
		}

		// return the unit's channel for the current channel
		private int CurrentReplayUnitChannel()
		{
			// Zero-based player within its unit. With 3 channels on unit 0, channel 5 gives 5-1-3
			// = 1 on unit 1, and channel 2 gives 1 on unit 0.
			if (Units == null)
			{
				return 0;
			}

			if (CurrentReplayChannel == 0)
			{
				return 0;
			}

			if ((CurrentReplayChannel - 1) < Units[0].NumChannels)
			{
				return CurrentReplayChannel - 1;
			}

			return CurrentReplayChannel - 1 - Units[0].NumChannels;
		}

		private void SetChannel(int newChannel)
		{
			// Needs ReplaysLists, so it only works once connected. It switches the visible list,
			// then restarts streaming so that only the new channel, or all channels, are sent.
			if (CurrentReplayChannel != newChannel)
			{
				CurrentReplayChannel = newChannel;

				CurrentReplaysList = ReplaysLists[CurrentReplayChannel];
				listReplays.ItemsSource = CurrentReplaysList;

				uiUpdateChannel();

				// when switching channel, we want to show the live stream
				if (CurrentReplayChannel == 0)
				{
					DoLive();
				}

				// start streaming video for all channels
				if (connectionState == ConnectionState.Connected)
				{
					DeviceControl_IPOutput(true);
				}
			}
		}

		private void TBarChangeValue(int value)
		{
			// Position 4 is 100%. Below it is slow and above it is fast, with the distance from 4
			// as TBarSpeed: 1 gives slow 3 and 7 gives fast 3. A change made while playing is sent
			// at once, keeping the current direction.
			if (TBarValue != value)
			{
				TBarValue = value;

				TBarSlow = TBarValue <= 4;
				TBarSpeed = TBarSlow ? (4 - TBarValue) : (TBarValue - 4);

				uiUpdateSpeed();

				if (connectionState == ConnectionState.Connected)
				{
					if (!CurrentPlayerState.IsPaused)
					{
						DeviceControl_Control(true,CurrentPlayerState.IsReverse,TBarSlow,TBarSpeed);
					}
				}
			}
		}

		private void DoSysTickTimer()
		{
			// seek while the thumb control is dragged
			int d = Convert.ToInt32(thumbReplay.Distance);		// convert from float to int because that's what SeekFramesControl array contains
			if (Math.Abs(d) > 0)
			{
				// Ctrl multiplies the jog step by 5 (50 / 10).
				int s = (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) ? (FramesPerSecond / 10) : 1;
				// A negative distance seeks backward (2) and a positive one forward (1).
				DoSeekFrame(SeekFramesControl[Math.Abs(d)] * s,d < 0 ? 2 : 1);
			}

			if (FramePlusMinusCoolDownTimer > 0)
			{
				FramePlusMinusCoolDownTimer--;
				return;
			}

			if (buttonReplayFrameMinus.IsPressed)
			{
				DoSeekFrameOrSecond(2);
				return;
			}

			if (buttonReplayFramePlus.IsPressed)
			{
				DoSeekFrameOrSecond(1);
				return;
			}
		}

		private void DoLive()
		{
			// reset the manual replay flag whenever we enter live mode
			IsManualReplayStarted = false;

			try
			{
				if ((connectionState == ConnectionState.Connected) && (CurrentReplayState != ReplayState.Replay))
				{
					DeviceControl_Seek(Math.Max(0,CurrentLiveFrame - 1),0);		// seek to 1 frame ago because seeking to the current frame seems to sometimes put us in Ready state
					Thread.Sleep(20);
					DeviceControl_Control(true,false,true,0);					// play hack
				}
			}
			catch
			{
			}
		}

		private void DoPlay()
		{
			// A cued replay in Ready starts through ReplayStart and is flagged as a manual replay
			// for SetReplayState. Otherwise normal playback resumes with the current direction and
			// T-bar speed.
			try
			{
				if (connectionState == ConnectionState.Connected)
				{
					if ((IsReplayReady) && (CurrentReplayState == ReplayState.Ready))
					{
						// we're playing a manual replay
						IsManualReplayStarted = true;
						IsManualReplayPlaying = false;
						DeviceControl_ReplayStart(true,CurrentPlayerState.IsReverse,TBarSlow,TBarSpeed);
						return;
					}

					DeviceControl_Control(true,CurrentPlayerState.IsReverse,TBarSlow,TBarSpeed);
				}
			}
			catch
			{
			}
		}

		private void DoPause()
		{
			try
			{
				if (connectionState == ConnectionState.Connected)
				{
					// play takes the current paused flag, so a playing player pauses and a paused
					// one plays again.
					DeviceControl_Control(CurrentPlayerState.IsPaused,CurrentPlayerState.IsReverse,TBarSlow,TBarSpeed);
				}
			}
			catch
			{
			}
		}

		private void DoReverse()
		{
			try
			{
				if (connectionState == ConnectionState.Connected)
				{
					// Keeps playing and reverses the direction.
					DeviceControl_Control(true,!CurrentPlayerState.IsReverse,TBarSlow,TBarSpeed);
				}
			}
			catch
			{
			}
		}

		private void DoStop()
		{
			// reset the manual replay flag whenever we enter live mode
			IsManualReplayStarted = false;

			try
			{
				if (connectionState == ConnectionState.Connected)
				{
					// Absolute seek to the frame the player reports now, in unit 0's timeline.
					DeviceControl_Seek(CurrentPlayerState.FrameNo,0);
				}
			}
			catch
			{
			}
		}

		private void DoSeekFrame(int frame,int modifier)
		{
			// reset the manual replay flag whenever we are seeking
			IsManualReplayStarted = false;

			try
			{
				if ((connectionState == ConnectionState.Connected) && (CurrentReplayState != ReplayState.Replay))
				{
					DeviceControl_Seek(frame,modifier);
				}
			}
			catch
			{
			}
		}

		private bool IsCurrentMarkValid()
		{
			// Both marks must be set and out must be at least 50 frames after in: in 1000 with out
			// 1049 fails, while 1050 passes. Out before in gives a negative difference and fails.
			return (MarkInFrame != -1) && (MarkOutFrame != -1) && ((MarkOutFrame - MarkInFrame) >= MinReplayDurationSeconds * FramesPerSecond);
		}

		private void DoMarkIn()
		{
			if ((connectionState == ConnectionState.Connected) && (CurrentReplayState != ReplayState.Replay))
			{
				// The frame on screen, already in unit 0's timeline.
				MarkInFrame = CurrentPlayerState.FrameNo;

				uiUpdateCurrentReplay();

				if (IsCurrentMarkValid())
				{
					// if both in and out mark valid; cue replay
					DoCueReplay(new ReplayItem(MarkInFrame,MarkOutFrame - MarkInFrame + 1));
				}
			}
		}

		private void DoMarkOut()
		{
			if ((connectionState == ConnectionState.Connected) && (CurrentReplayState != ReplayState.Replay))
			{
				MarkOutFrame = CurrentPlayerState.FrameNo;

				uiUpdateCurrentReplay();

				if (IsCurrentMarkValid())
				{
					// if both in and out mark valid; cue replay
					DoCueReplay(new ReplayItem(MarkInFrame,MarkOutFrame - MarkInFrame + 1));
				}
			}
		}

		private void DoMarkQuick()
		{
			if ((connectionState == ConnectionState.Connected) && (CurrentReplayState != ReplayState.Replay))
			{
				// Sets both marks around the live frame. Live 10000 with 5 s before and 2 s after
				// gives in 9750 and out 10099, a 350-frame replay; the in mark clamps at 0.
				MarkInFrame = Math.Max(0,CurrentLiveFrame - (QuickMarkInTimeSec * FramesPerSecond));
				MarkOutFrame = CurrentLiveFrame + (QuickMarkOutTimeSec * FramesPerSecond) - 1;

				uiUpdateCurrentReplay();

				if (IsCurrentMarkValid())
				{
					// if both in and out mark valid; cue replay
					DoCueReplay(new ReplayItem(MarkInFrame,MarkOutFrame - MarkInFrame + 1));
				}
			}
		}

		private void DoGotoMarkIn()
		{
			if (MarkInFrame != -1)
			{
				// Goes to the stored mark with an absolute seek.
				DoSeekFrame(MarkInFrame,0);
			}
		}

		private void DoGotoMarkOut()
		{
			if (MarkOutFrame != -1)
			{
				DoSeekFrame(MarkOutFrame,0);
			}
		}

		private void DoSave()
		{
			// The newest replay goes to index 0; past 32 items, the oldest one at the end is
			// dropped. The labels are formatted once, at save time.
			if (IsCurrentMarkValid())
			{
				CurrentReplaysList.Insert(0,new ReplayItem(MarkInFrame,MarkOutFrame - MarkInFrame + 1,FormatTimestamp(MarkInFrame),FormatTimestamp(MarkOutFrame),FormatTimestamp(MarkOutFrame - MarkInFrame + 1)));
				DoCancel();

				// limit the number of manual replays
				if (CurrentReplaysList.Count > MaxReplaysInList)
				{
					CurrentReplaysList.RemoveAt(CurrentReplaysList.Count - 1);
				}

				// make sure the replays list buttons are enabled/disabled correctly
				uiUpdateReplaysList();
			}
		}

		private void DoCancel()
		{
			MarkInFrame = -1;
			MarkOutFrame = -1;
			uiUpdateCurrentReplay();
		}

		private void DoDeleteReplay(ReplayItem replay)
		{
			try
			{
				CurrentReplaysList.Remove(replay);

				// make sure the replays list buttons are enabled/disabled correctly
				uiUpdateReplaysList();
			}
			catch
			{
			}
		}

		private void DoDeleteReplayList()
		{
			try
			{
				CurrentReplaysList.Clear();

				// make sure the replays list buttons are enabled/disabled correctly
				uiUpdateReplaysList();
			}
			catch
			{
			}
		}

		private void DoCueReplay(ReplayItem replay)
		{
			try
			{
				// Cues one replay as a one-item playlist and remembers it for repeat; ignored
				// during a replay.
				if ((connectionState == ConnectionState.Connected) && (CurrentReplayState != ReplayState.Replay))
				{
					ReplayItem[] r = new ReplayItem[] {replay};
					DeviceControl_SetPlaylist(r);
					IsReplayReady = true;
					LastCuedReplay = replay;

					textReplayTimestampReplayLeft.Text = "- " + FormatTimestamp(LastCuedReplay.Duration);

					uiUpdateReplayState();
					uiUpdateCurrentReplay();
				}
			}
			catch
			{
			}
		}

		private void DoCueReplayList()
		{
			try
			{
				// Cues every enabled replay, walking the list from the end so the oldest plays
				// first, since DoSave puts new ones at the front. The remaining-time label shows
				// the sum of their durations. Nothing happens when no item is enabled.
				if ((connectionState == ConnectionState.Connected) && (CurrentReplayState != ReplayState.Replay))
				{
					int n = 0;
					int TotalDuration = 0;
					foreach (ReplayItem i in CurrentReplaysList)
					{
						if (i.Enabled)
							n++;
					}

					if (n > 0)
					{
						ReplayItem[] r = new ReplayItem[n];
						n = 0;
						for (int i = CurrentReplaysList.Count - 1; i >= 0; i--)
						{
							if (CurrentReplaysList[i].Enabled)
							{
								r[n] = CurrentReplaysList[i];
								TotalDuration += r[n].Duration;
								n++;
							}
						}

						DeviceControl_SetPlaylist(r);
						IsReplayReady = true;
						// Cleared, so repeat can't re-cue a single item from an earlier cue.
						LastCuedReplay = null;
						textReplayTimestampReplayLeft.Text = "- " + FormatTimestamp(TotalDuration);

						uiUpdateReplayState();
						uiUpdateCurrentReplay();
					}
				}
			}
			catch
			{
			}
		}

		private void DoReset()
		{
			// Clears only the current channel's list and sends Reset to every unit. It then always
			// disconnects without the error message, and Disconnected saves the now-empty list.
			try
			{
				if (connectionState == ConnectionState.Connected)
				{
					// clear the replay list
					CurrentReplaysList.Clear();
					uiUpdateReplaysList();

					// reset the device
					DeviceControl_Command(ReplayControlInterface.CommandType.Reset);
				}
			}
			catch
			{
			}

			Disconnected(false);
		}

		private void DoRepeatLast()
		{
			if (LastCuedReplay != null)
			{
				DoCueReplay(LastCuedReplay);
			}
		}

		private void VideoFrameDecoded(object sender,nsVideoStreamReceiver.VideoStreamReceiver.FrameDecodedEventArgs e)
		{
			// Copies each decoded frame into its channel's bitmap on the UI thread. A channel's
			// first frame creates a 24-bit RGB bitmap at 96 dpi and binds it to the tile chosen by
			// its index and the channel count. In single-channel view, windowVideo1 is rebound to
			// whichever channel is sending.
			this.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					// a frame may still arrive after the connection has ended, so ignore it
					if (connectionState != ConnectionState.Connected)
					{
						return;
					}

					WriteableBitmap vf = DecodedVideoFrame[e.ChannelIndex];
					if (vf == null)
					{
						vf = DecodedVideoFrame[e.ChannelIndex] = new WriteableBitmap(e.Width,e.Height,96,96,PixelFormats.Rgb24,null);
						switch (e.ChannelIndex)
						{
							case 0:
								switch (NumActiveChannels)
								{
									case 1: windowVideo1.Source = vf; break;
									case 2: windowVideo21.Source = vf; break;
									case 3:
									case 4: windowVideo41.Source = vf; break;
									case 5:
									case 6: windowVideo61.Source = vf; break;
								}
								break;

							case 1:
								switch (NumActiveChannels)
								{
									case 2: windowVideo22.Source = vf; break;
									case 3:
									case 4: windowVideo42.Source = vf; break;
									case 5:
									case 6: windowVideo62.Source = vf; break;
								}
								break;

							case 2:
								switch (NumActiveChannels)
								{
									case 3:
									case 4:windowVideo43.Source = vf; break;
									case 5:
									case 6: windowVideo63.Source = vf; break;
								}
								break;

							case 3:
								switch (NumActiveChannels)
								{
									case 3:
									case 4: windowVideo44.Source = vf; break;
									case 5:
									case 6: windowVideo64.Source = vf; break;
								}
								break;

							case 4:
								switch (NumActiveChannels)
								{
									case 5:
									case 6: windowVideo65.Source = vf; break;
								}
								break;

							case 5:
								switch (NumActiveChannels)
								{
									case 5:
									case 6: windowVideo66.Source = vf; break;
								}
								break;
						}
					}

					// if this channel is hidden in the display
					if ((CurrentReplayChannel != 0) && (windowVideo1.Source != vf))
					{
						windowVideo1.Source = vf;
					}

					// update the frame
					vf.Lock();
					// Copies width × height × 3 bytes (1920×1080 gives 6,220,800 bytes) between
					// Lock and Unlock, so WPF doesn't read the buffer mid-copy; the dirty
					// rectangle covers the whole frame.
					nsKernel32DLL.Kernel32DLL.CopyMemory(vf.BackBuffer,e.Image,(uint)(e.Width * e.Height * 3));
					vf.AddDirtyRect(new Int32Rect(0,0,vf.PixelWidth,vf.PixelHeight));
					vf.Unlock();

					(sender as nsVideoStreamReceiver.VideoStreamReceiver).ReleaseFrame();
				}),
				DispatcherPriority.Render
			);
		}

		private string FormatTimestamp(int frames)
		{
			// Renders frames as hh:mm:ss.ff, where ff is the frame within the second: 4525 gives
			// 00:01:30.25. Hours wrap after 100.
			int s = Math.Max(0,frames / FramesPerSecond);
			s %= (100 * 3600);

			return string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D2}",s / 3600,(s % 3600) / 60,s % 60,frames % FramesPerSecond);
		}
	}
}
