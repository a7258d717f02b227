using System;
using System.ComponentModel;
using System.Xml;

namespace Replay
{
	/// <summary>
	/// A replay clip: Start and Duration are frame counts at 50 frames per second. A clip saved to
	/// a playlist also carries its number and the mark in, mark out and duration texts shown in
	/// the list.
	/// </summary>
	public class ReplayItem : INotifyPropertyChanged
	{
		/// <summary>
		/// The number given to the last clip saved to any playlist; shared by all channels and
		/// stored with every playlist file.
		/// </summary>
		public static int LastReplayAdded { get; set; }

		public static void ResetLastReplayAdded()
		{
			LastReplayAdded = 0;
		}

		/// <summary>
		/// Returns the text of the child element, or defaultValue when the parent or the child is
		/// missing.
		/// </summary>
		public static string GetXML(XmlNode parent,string child,string defaultValue)
		{
			XmlNode node = (parent != null) ? parent.SelectSingleNode(child) : null;
			return (node != null) ? node.InnerText : defaultValue;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int Start { get; private set; }
		public int Duration { get; private set; }
		public bool Enabled { get; private set; } = true;

		private int Number;
		private string InText = "";
		private string OutText = "";
		private string DurText = "";

		private bool _CanCue = true;
		public bool CanCue
		{
			get
			{
				return _CanCue;
			}
			set
			{
				if (_CanCue != value)
				{
					_CanCue = value;
					PropertyChanged?.Invoke(this,new PropertyChangedEventArgs("CanCue"));
				}
			}
		}

		/// <summary>
		/// A clip that is only cued, not kept in a list: it takes no number.
		/// </summary>
		public ReplayItem(int start,int duration)
		{
			Start = start;
			Duration = duration;
		}

		/// <summary>
		/// A clip saved to a playlist: it takes the next number.
		/// </summary>
		public ReplayItem(int start,int duration,string inText,string outText,string durText) : this(start,duration)
		{
			Number = ++LastReplayAdded;
			InText = inText;
			OutText = outText;
			DurText = durText;
		}

		/// <summary>
		/// Reads back an &lt;Item&gt; written by ToXML.
		/// </summary>
		public ReplayItem(XmlNode item) : this(int.Parse(GetXML(item,"Start","")),int.Parse(GetXML(item,"Duration","")))
		{
			Number = int.Parse(GetXML(item,"Number","0"));
			InText = GetXML(item,"In","");
			OutText = GetXML(item,"Out","");
			DurText = GetXML(item,"Dur","");
		}

		public void ToXML(XmlTextWriter xmlOut)
		{
			xmlOut.WriteStartElement("Item");
			xmlOut.WriteElementString("Number",Number.ToString());
			xmlOut.WriteElementString("Start",Start.ToString());
			xmlOut.WriteElementString("Duration",Duration.ToString());
			xmlOut.WriteElementString("In",InText);
			xmlOut.WriteElementString("Out",OutText);
			xmlOut.WriteElementString("Dur",DurText);
			xmlOut.WriteEndElement();
		}

		/// <summary>
		/// The row label in the replays list, e.g. "#3  00:01:02.10 - 00:01:05.20  (00:00:03.10)".
		/// </summary>
		public override string ToString()
		{
			return String.Format("#{0}  {1} - {2}  ({3})",Number,InText,OutText,DurText);
		}
	}
}
