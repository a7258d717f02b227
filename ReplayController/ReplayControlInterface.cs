/*
	The control link to one replay unit, client side.

	The unit's own wire protocol is not in this tree. This file uses the plainest protocol that
	carries exactly the calls and events the window uses: one TCP connection from the local
	address to the unit's ControlPort, one line of ASCII text per message ('\n' ends a line),
	words separated by single spaces, numbers in decimal, flags as 0 or 1.

	To the unit (one per call):
		IPOUTPUT {start localPort streamNo}...          IPOutputControl, one triple per stream
		CONTROL channel play reverse slow speed         Control
		SEEK channel frame modifier                     Seek (modifier 0 absolute, 1 forward, 2 back)
		PLAYLIST channel {start duration}...            SetPlaylist
		REPLAYSTART channel play reverse slow speed     ReplayStart
		COMMAND REC|STOP|RESET                          Command
		READSETTINGS                                    ReadSettings
		WRITESETTINGS loop autoStart inputMode outputMode   WriteSettings

	From the unit:
		HELLO numChannels sessionID                     once, first: raises Connected
		STATE currentFrame temperature isRecording {frameNo errorSSD errorInput replayPlaying
		      replayReady paused reverse speed replayFramesLeft}...   at least once a second,
		      one group per player: raises PlayerStateReceived
		SETTINGS loop autoStart inputMode outputMode    reply to READSETTINGS: raises SettingsReceived

	Channel 0 addresses all players of the unit, 1..3 one player. A link that cannot be opened,
	that closes, that stays silent for ReceiveTimeoutMs or that carries a line that does not parse
	raises Disconnected. Events are raised on the link's own thread, which starts only after the UI
	event that created the link has returned (posted to its SynchronizationContext), so handlers
	subscribed right after the constructor see every event.
*/

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Replay
{
	/// <summary>
	/// Calls work as soon as the TCP connection is open, even before HELLO arrives. Before that
	/// they throw InvalidOperationException. Send holds _writeLock, so calls from several threads
	/// never mix their lines.
	/// </summary>
	public class ReplayControlInterface : IDisposable
	{
		public enum CommandType
		{
			Rec,
			Stop,
			Reset
		}

		public struct PlayerState
		{
			public int FrameNo;
			public bool IsErrorSSD;
			public bool IsErrorInput;
			public bool IsReplayPlaying;
			public bool IsReplayReady;
			public bool IsPaused;
			public bool IsReverse;
			public int Speed;				// 0 = 100%
			public int ReplayFramesLeft;
		}

		public struct SystemState
		{
			public int CurrentFrame;
			public int Temperature;
			public bool IsRecording;
		}

		public struct DeviceSettings
		{
			public bool LoopRecording;
			public bool AutoStart;
			public int InputVideoMode;
			public int OutputVideoMode;
		}

		public struct IPOutput
		{
			public bool Start;
			public int LocalPort;
			public int StreamNo;
		}

		public class ConnectedEventArgs : EventArgs
		{
			public readonly int NumChannels;
			public readonly int SessionID;

			public ConnectedEventArgs(int numChannels,int sessionID)
			{
				NumChannels = numChannels;
				SessionID = sessionID;
			}
		}

		public class PlayerStateReceivedEventArgs : EventArgs
		{
			public readonly SystemState SystemState;
			/// <summary>
			/// There is one entry per player group in the STATE line. Its length therefore follows
			/// the unit and may be 0.
			/// </summary>
			public readonly PlayerState[] PlayerState;

			public PlayerStateReceivedEventArgs(SystemState systemState,PlayerState[] playerState)
			{
				SystemState = systemState;
				PlayerState = playerState;
			}
		}

		public class SettingsReceivedEventArgs : EventArgs
		{
			public readonly DeviceSettings Settings;

			public SettingsReceivedEventArgs(DeviceSettings settings)
			{
				Settings = settings;
			}
		}

		public event EventHandler<ConnectedEventArgs> Connected;
		public event EventHandler Disconnected;
		public event EventHandler<PlayerStateReceivedEventArgs> PlayerStateReceived;
		public event EventHandler<SettingsReceivedEventArgs> SettingsReceived;

		public const int ControlPort = 9100;
		private const int ConnectTimeoutMs = 3000;
		/// <summary>
		/// The unit reports at least once a second, so 3000 ms of silence means about three missed
		/// reports before the link is dropped.
		/// </summary>
		private const int ReceiveTimeoutMs = 3000;

		public readonly int Index;
		private readonly IPAddress _localAddress;
		private readonly IPAddress _deviceAddress;
		private TcpClient _client;
		private StreamWriter _writer;
		private readonly object _writeLock = new object();
		private bool _IsStopping = false;

		/// <summary>
		/// Opens the link on a thread of its own and returns at once; Connected or Disconnected
		/// tells the outcome. With a SynchronizationContext the thread starts once the current
		/// UI event has returned.
		/// </summary>
		public ReplayControlInterface(int index,IPAddress localAddress,IPAddress deviceAddress)
		{
			Index = index;
			_localAddress = localAddress;
			_deviceAddress = deviceAddress;
			// The client is bound to the local address with port 0 (any free port) before
			// connecting, so the link leaves through that address.
			_client = new TcpClient(new IPEndPoint(_localAddress,0));

			Thread t = new Thread(Run);
			// A background thread does not keep the process alive at exit.
			t.IsBackground = true;
			SynchronizationContext context = SynchronizationContext.Current;
			if (context != null)
			{
				context.Post(_ => t.Start(),null);
			}
			else
			{
				// Without a context the thread starts at once, so Connected or Disconnected may be
				// raised before the caller has subscribed.
				t.Start();
			}
		}

		/// <summary>
		/// No event is raised after Stop.
		/// </summary>
		public void Stop()
		{
			// This only silences events. The socket and the thread stay up until Dispose is called
			// or the link ends.
			_IsStopping = true;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// After Dispose, Run still raises Disconnected unless Stop was called first.
			if (disposing && _client != null)
			{
				// closing the socket ends the receive loop
				_client.Close();
				_client = null;
			}
		}

		private void Run()
		{
			try
			{
				// _client is kept in a local because Dispose sets it to null from another thread.
				// If that has already happened, the null reference lands in the catch and raises
				// Disconnected.
				TcpClient client = _client;
				// A refused or failed connect throws out of Wait, and a slow one gives false after
				// ConnectTimeoutMs. Both end in Disconnected.
				if (!client.ConnectAsync(_deviceAddress,ControlPort).Wait(ConnectTimeoutMs))
				{
					throw new TimeoutException();
				}

				// ReadLine throws once ReceiveTimeoutMs passes without data, which ends the loop.
				client.ReceiveTimeout = ReceiveTimeoutMs;
				NetworkStream stream = client.GetStream();
				_writer = new StreamWriter(stream,Encoding.ASCII);
				// The protocol ends each line with '\n' alone, not Environment.NewLine.
				_writer.NewLine = "\n";
				// Each command goes out as soon as it is written.
				_writer.AutoFlush = true;
				StreamReader reader = new StreamReader(stream,Encoding.ASCII);

				string line;
				// ReadLine gives null when the unit closes the connection.
				while ((line = reader.ReadLine()) != null)
				{
					Receive(line);
				}
			}
			catch (Exception)
			{
			}

			// the link is lost, failed to open, or was closed by Dispose
			if (!_IsStopping)
			{
				// Disconnected is raised at most once, and never after Stop.
				_IsStopping = true;
				Disconnected?.Invoke(this,EventArgs.Empty);
			}
		}

		private void Receive(string line)
		{
			// Words must be separated by single spaces. Two spaces in a row give an empty word,
			// int.Parse throws, and the link is dropped. An empty line gives no numbers and no
			// match, so it is ignored.
			string[] w = line.Trim().Split(' ');
			// Every word after the first is parsed, even for an unknown message and even after
			// Stop, so a non-numeric word always ends the link.
			int[] v = w.Skip(1).Select(s => int.Parse(s,CultureInfo.InvariantCulture)).ToArray();

			if (_IsStopping)
			{
				return;
			}

			// An unknown message with numeric words is ignored. A known message with too few
			// numbers throws IndexOutOfRangeException and drops the link.
			switch (w[0])
			{
				case "HELLO":
					Connected?.Invoke(this,new ConnectedEventArgs(v[0],v[1]));
					break;

				case "STATE":
					SystemState system = new SystemState();
					system.CurrentFrame = v[0];
					system.Temperature = v[1];
					system.IsRecording = (v[2] != 0);

					// nine numbers per player follow the three of the system state
					PlayerState[] players = new PlayerState[(v.Length - 3) / 9];
					for(int i=0; i<players.Length; i++)
					{
						int p = 3 + (i * 9);
						players[i].FrameNo = v[p];
						players[i].IsErrorSSD = (v[p + 1] != 0);
						players[i].IsErrorInput = (v[p + 2] != 0);
						players[i].IsReplayPlaying = (v[p + 3] != 0);
						players[i].IsReplayReady = (v[p + 4] != 0);
						players[i].IsPaused = (v[p + 5] != 0);
						players[i].IsReverse = (v[p + 6] != 0);
						players[i].Speed = v[p + 7];
						players[i].ReplayFramesLeft = v[p + 8];
					}

					PlayerStateReceived?.Invoke(this,new PlayerStateReceivedEventArgs(system,players));
					break;

				case "SETTINGS":
					DeviceSettings settings = new DeviceSettings();
					settings.LoopRecording = (v[0] != 0);
					settings.AutoStart = (v[1] != 0);
					settings.InputVideoMode = v[2];
					settings.OutputVideoMode = v[3];
					SettingsReceived?.Invoke(this,new SettingsReceivedEventArgs(settings));
					break;
			}
		}

		private void Send(params object[] words)
		{
			lock (_writeLock)
			{
				if (_writer == null)
				{
					throw new InvalidOperationException("The unit is not connected.");
				}

				// Bools go out as 1 and 0, and numbers in the invariant culture. Convert.ToString
				// on a bool alone would give True or False.
				_writer.WriteLine(string.Join(" ",words.Select(o => (o is bool) ? (((bool)o) ? "1" : "0") : Convert.ToString(o,CultureInfo.InvariantCulture)).ToArray()));
			}
		}

		public void IPOutputControl(IPOutput[] outputs)
		{
			// An empty array sends IPOUTPUT with no triples.
			Send(new object[] { "IPOUTPUT" }.Concat(outputs.SelectMany(o => new object[] { o.Start,o.LocalPort,o.StreamNo })).ToArray());
		}

		public void Control(int channel,bool play,bool reverse,bool slow,int speed)
		{
			Send("CONTROL",channel,play,reverse,slow,speed);
		}

		public void Seek(int channel,int frame,int modifier)
		{
			Send("SEEK",channel,frame,modifier);
		}

		public void SetPlaylist(int channel,ReplayItem[] playlist)
		{
			// Each item adds two words, so an empty playlist sends the channel alone.
			Send(new object[] { "PLAYLIST",channel }.Concat(playlist.SelectMany(r => new object[] { r.Start,r.Duration })).ToArray());
		}

		public void ReplayStart(int channel,bool play,bool reverse,bool slow,int speed)
		{
			Send("REPLAYSTART",channel,play,reverse,slow,speed);
		}

		public void Command(CommandType command)
		{
			// Rec goes out as REC, Stop as STOP, and Reset as RESET.
			Send("COMMAND",command.ToString().ToUpperInvariant());
		}

		public void ReadSettings()
		{
			Send("READSETTINGS");
		}

		public void WriteSettings(DeviceSettings settings)
		{
			Send("WRITESETTINGS",settings.LoopRecording,settings.AutoStart,settings.InputVideoMode,settings.OutputVideoMode);
		}
	}
}
