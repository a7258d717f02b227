/*
	Stand-in for HidUtilityNuget, a USB HID helper library that no package registry serves. It has
	only the members that nsShuttleXpress calls, written from those calls; the USB HID work is
	handed on to HidSharp.

	Once a device is selected, a background thread waits for it to be plugged in (polling once a
	second), opens it and reports Connected. Then, for each input report, it first raises
	RaiseReceivePacketEvent, whose listener sets RequestTransfer when it wants a report, and if so
	reads one report and hands it to RaisePacketReceivedEvent. buffer[0] is the report ID (0 when
	the device uses none), the report's bytes follow. When the device goes away it reports
	Disconnected and waits for it again.
*/

using System;
using System.Threading;
using HidSharp;

namespace HidUtilityNuget
{
	/// <summary>
	/// The USB vendor and product ID of the device to use.
	/// </summary>
	public class Device
	{
		public readonly ushort VendorID;
		public readonly ushort ProductID;

		public Device(ushort vendorID, ushort productID)
		{
			VendorID = vendorID;
			ProductID = productID;
		}
	}

	/// <summary>
	/// One input report transfer.
	/// </summary>
	public class UsbBuffer
	{
		public byte[] buffer;
		public bool RequestTransfer;

		public UsbBuffer(int size)
		{
			buffer = new byte[size];
		}
	}

	public class HidUtility
	{
		public enum UsbConnectionStatus
		{
			Disconnected,
			Connected
		}

		public class ConnectionStatusEventArgs : EventArgs
		{
			public readonly UsbConnectionStatus ConnectionStatus;

			public ConnectionStatusEventArgs(UsbConnectionStatus connectionStatus)
			{
				ConnectionStatus = connectionStatus;
			}
		}

		public event EventHandler<ConnectionStatusEventArgs> RaiseConnectionStatusChangedEvent;
		public event EventHandler<UsbBuffer> RaiseReceivePacketEvent;
		public event EventHandler<UsbBuffer> RaisePacketReceivedEvent;

		private const int DevicePollMs = 1000;
		private const int RequestPollMs = 10;

		private Device selectedDevice;
		private Thread worker;

		public void SelectDevice(Device device)
		{
			selectedDevice = device;
			if (worker == null)
			{
				worker = new Thread(Run);
				worker.IsBackground = true;
				worker.Start();
			}
		}

		private void Run()
		{
			while (true)
			{
				Device device = selectedDevice;
				HidDevice hidDevice = DeviceList.Local.GetHidDeviceOrNull(device.VendorID, device.ProductID);
				HidStream stream;
				if (hidDevice == null || !hidDevice.TryOpen(out stream))
				{
					Thread.Sleep(DevicePollMs);
					continue;
				}

				using (stream)
				{
					stream.ReadTimeout = Timeout.Infinite;
					OnConnectionStatusChanged(UsbConnectionStatus.Connected);
					try
					{
						while (true)
						{
							UsbBuffer inBuffer = new UsbBuffer(hidDevice.GetMaxInputReportLength());
							RaiseReceivePacketEvent?.Invoke(this, inBuffer);
							if (!inBuffer.RequestTransfer)
							{
								Thread.Sleep(RequestPollMs);
								continue;
							}

							stream.Read(inBuffer.buffer, 0, inBuffer.buffer.Length);
							RaisePacketReceivedEvent?.Invoke(this, inBuffer);
						}
					}
					catch (Exception)
					{
						// the device was unplugged or stopped answering
					}
				}

				OnConnectionStatusChanged(UsbConnectionStatus.Disconnected);
			}
		}

		private void OnConnectionStatusChanged(UsbConnectionStatus status)
		{
			RaiseConnectionStatusChangedEvent?.Invoke(this, new ConnectionStatusEventArgs(status));
		}
	}
}
