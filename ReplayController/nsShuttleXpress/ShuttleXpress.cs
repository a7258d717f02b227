/*
 * Turns raw input reports from a HID device, selected by VID and PID through HidUtility, into
 * change events. Each report is compared with the last stored shuttle, dial and button state, and
 * ShuttleEvent, DialEvent or ButtonEvent fires only for what changed, with the stored value
 * updated after the handler returns. When the connection leaves the Connected state, the shuttle
 * is pushed back to centre and all buttons to released through the same comparison, so listeners
 * get matching release events.
 */
using HidUtilityNuget;
using System;

namespace nsShuttleXpress
{
    /*
    ShuttleXpress USB HID Product Information

    Manufacturer String: Contour Design
    Product String:      ShuttleXpress
    Serial Number:       none
    Vendor ID:           0x0B33  (2867)
    Product ID:          0x0020  (32)
    Version Number:      0x0001  (1)
    Locale ID:           0x0409  (1033 = English (US))

    InputReport
    Byte    Bit                                            Value
        0    0   Usage           LED 1                      0 = Off 1 = On
        0    1   Usage           LED 2
        0    2   Usage           LED 3
        0    3   Usage           LED 4
        1        Usage Page      Generic Desktop Controls   -7 to 7  0 = Center/Detent
        2        Usage           Dial                       0 to 255 0 = inc -100%
        3        Reserved
        4    4   Usage Page      Button                     Left Button
        4    5   Usage Page      Button                     Right Button (unimplemented)
        4    6   Usage Page      Button                     Left Centre Button (unimplemented)
        4    7   Usage Page      Button                     Right Centre Button
        5    0   Usage Page      Button                     Right Outer Button
    */

    public class ShuttleXpress
    {
        public class ButtonEventArgs : EventArgs
        {
            public readonly bool IsPressed;
            /// <summary>
            /// 0 to 3 for bits 4 to 7 of report byte 4, and 4 for bit 0 of byte 5.
            /// </summary>
            public readonly int ButtonIndex;

            public ButtonEventArgs(bool isPressed, int buttonIndex)
            {
                IsPressed = isPressed;
                ButtonIndex = buttonIndex;
            }
        }

        public class ShuttleEventArgs : EventArgs
        {
            /// <summary>
            /// Signed shuttle offset taken from report byte 1; 0 is centre.
            /// </summary>
            public readonly int Position;

            public ShuttleEventArgs(int position)
            {
                Position = position;
            }
        }

        public class DialEventArgs : EventArgs
        {
            public readonly bool Clockwise;

            public DialEventArgs(bool clockwise)
            {
                Clockwise = clockwise;
            }
        }

        public event EventHandler<ButtonEventArgs> ButtonEvent;

        protected void OnButtonEvent(ButtonEventArgs e)
        {
            ButtonEvent?.Invoke(this, e);
        }

        public event EventHandler<ShuttleEventArgs> ShuttleEvent;

        protected void OnShuttleEvent(ShuttleEventArgs e)
        {
            ShuttleEvent?.Invoke(this, e);
        }

        public event EventHandler<DialEventArgs> DialEvent;

        protected void OnDialEvent(DialEventArgs e)
        {
            DialEvent?.Invoke(this, e);
        }

        // Constants

        private const ushort VID = 0x0B33;
        private const ushort PID = 0x0020;

        private HidUtility HidUtil;

        private const int numButtons = 5;
        /// <summary>
        /// Starts at centre, so a resting shuttle in the first report raises no event.
        /// </summary>
        private int ShuttlePosition = 0;
        private bool[] isButtonPressed = new bool[numButtons];
        /// <summary>
        /// -1 means no dial reading yet; the first report only records the position without raising
        /// an event.
        /// </summary>
        private int DialPosition = -1;

        public ShuttleXpress()
        {
            HidUtil = new HidUtility();
            HidUtil.SelectDevice(new Device(VID, PID));
            HidUtil.RaiseConnectionStatusChangedEvent += ConnectionStatusChangedHandler;
            HidUtil.RaiseReceivePacketEvent += ReceivePacketHandler;
            HidUtil.RaisePacketReceivedEvent += PacketReceivedHandler;
        }

        private void ConnectionStatusChangedHandler(object sender, HidUtility.ConnectionStatusEventArgs e)
        {
            if (e.ConnectionStatus != HidUtility.UsbConnectionStatus.Connected)
            {
                ProcessShuttle(0);
                for (int i = 0; i < numButtons; i++)
                {
                    ProcessButtonState(i, false);
                }
            }
        }

        private void ReceivePacketHandler(object sender, UsbBuffer InBuffer)
        {
            // Sets RequestTransfer on every buffer this event hands over; none is declined.
            InBuffer.RequestTransfer = true;
        }

        private void PacketReceivedHandler(object sender, UsbBuffer InBuffer)
        {
            ProcessInputReport(InBuffer.buffer);
        }

        private void ProcessInputReport(byte[] report)
        {
            // The sbyte cast makes 0xF9 read as -7 instead of 249, so positions left of centre
            // come out negative.
            ProcessShuttle(unchecked((sbyte)report[1]));

            int dialPos = report[2];
            if (DialPosition == -1)
            {
                DialPosition = dialPos;
            }
            else if (DialPosition != dialPos)
            {
                // The dial counts 0 to 255 and wraps; a plain comparison gives the direction, e.g.
                // 40 to 41 is clockwise, and the two checks below cover the wrap: 255 to 0 is
                // clockwise, 0 to 255 counter-clockwise. One event is raised per changed report,
                // however far the value moved.
                bool clockwise = (dialPos > DialPosition);
                if (dialPos == 0 && DialPosition == 255)
                {
                    clockwise = true;
                }
                else if (dialPos == 255 && DialPosition == 0)
                {
                    clockwise = false;
                }
                OnDialEvent(new DialEventArgs(clockwise));
                DialPosition = dialPos;
            }

            // The report must hold at least 6 bytes; these masks pick the bits listed in the table
            // above for buttons 0 to 4.
            ProcessButtonState(0, (report[4] & 0x10) == 0x10);
            ProcessButtonState(1, (report[4] & 0x20) == 0x20);
            ProcessButtonState(2, (report[4] & 0x40) == 0x40);
            ProcessButtonState(3, (report[4] & 0x80) == 0x80);
            ProcessButtonState(4, (report[5] & 0x01) == 0x01);
        }

        private void ProcessShuttle(int shuttlePos)
        {
            // Handlers still see the old ShuttlePosition stored; repeated equal values raise
            // nothing.
            if (this.ShuttlePosition != shuttlePos)
            {
                OnShuttleEvent(new ShuttleEventArgs(shuttlePos));
                this.ShuttlePosition = shuttlePos;
            }
        }

        private void ProcessButtonState(int buttonIndex, bool isPressed)
        {
            // Repeated equal states raise nothing; handlers see the old flag still stored.
            if (this.isButtonPressed[buttonIndex] != isPressed)
            {
                OnButtonEvent(new ButtonEventArgs(isPressed, buttonIndex));
                this.isButtonPressed[buttonIndex] = isPressed;
            }
        }
    }
}
