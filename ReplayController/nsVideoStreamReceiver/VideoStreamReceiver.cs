/*
 * Receives one video channel over UDP, rebuilds compressed frames from packets and decodes them on
 * the thread pool. The constructor binds to a system-chosen port, sends 64 zero bytes to the
 * device endpoint and starts a receive loop that rearms itself after each packet. A start-of-slice
 * packet closes the frame, which is copied out and queued to Decode only if no decode is pending.
 * After a successful decode the busy flag stays set until the FrameDecoded consumer calls
 * ReleaseFrame, so frames arriving meanwhile are dropped; Stop silences both the loop and the
 * event.
 */
using nsDVC1Decoder;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace nsVideoStreamReceiver
{
    public class VideoStreamReceiver : IDisposable
    {
        public class FrameDecodedEventArgs : EventArgs
        {
            public readonly int ChannelIndex;
            public readonly int Width;
            public readonly int Height;
            /// <summary>
            /// Decoder output pointer; Width and Height are 0 if no start-of-frame packet has yet
            /// named a known resolution.
            /// </summary>
            public readonly IntPtr Image;

            public FrameDecodedEventArgs(int channelIndex, int width, int height, IntPtr image)
            {
                ChannelIndex = channelIndex;
                Width = width;
                Height = height;
                Image = image;
            }
        }

        public event EventHandler<FrameDecodedEventArgs> FrameDecoded;

        protected void OnFrameDecoded(FrameDecodedEventArgs e)
        {
            if (_IsStopping)
            {
                return;
            }
            FrameDecoded?.Invoke(this, e);
        }

        private readonly IPAddress _localAddress;
        private readonly int _channelIndex;
        private UdpClient _udpReceiver;
        private int _LocalPort;
        private bool _IsStopping = false;
        /// <summary>
        /// Bytes gathered for the current frame; 0 means waiting for a start-of-frame packet.
        /// </summary>
        private int _recvPos = 0;
        private int _sliceRemainingBytes = 0;
        /// <summary>
        /// Next expected 16-bit packet counter; -1 never matches, so the first packet always starts
        /// fresh.
        /// </summary>
        private int _rxCounter = -1;
        private byte[] _recvFrameBuf = new byte[2000000];
        private bool _isBusyDecoding = false;
        private int _compressedFrameSize = 0;
        private byte[] _compressedFrameBuf = new byte[2000000];
        private DVC1Decoder _decoder = new DVC1Decoder();
        private bool _isInitialized = false;
        private int _imageWidth = 0;
        private int _imageHeight = 0;
        private IntPtr _decodedImagePtr = new IntPtr();

        public VideoStreamReceiver(int channelIndex, IPAddress localAddress, IPAddress deviceAddress, int devicePort)
        {
            _channelIndex = channelIndex;
            _localAddress = localAddress;
            _udpReceiver = new UdpClient();
            _udpReceiver.Client.Bind(new IPEndPoint(_localAddress, 0));
            // Read after binding to port 0, so it reports the port the system assigned.
            _LocalPort = ((IPEndPoint)(_udpReceiver.Client.LocalEndPoint)).Port;
            _udpReceiver.Send(new byte[64], 64, new IPEndPoint(deviceAddress, devicePort));
            _udpReceiver.Client.ReceiveBufferSize = 720896;
            _udpReceiver.BeginReceive(UDPReceiver_ReceiveCallback, _udpReceiver);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _udpReceiver != null)
            {
                _udpReceiver.Close();
                _udpReceiver = null;
            }
        }
        public void Stop()
        {
            _IsStopping = true;
        }

        public int LocalPort
        {
            get { return _LocalPort; }
        }

        private void UDPReceiver_ReceiveCallback(IAsyncResult result)
        {
            if (_IsStopping) { return; }
            try
            {
                IPEndPoint remoteEP = null;
                byte[] recvPacket = _udpReceiver.EndReceive(result, ref remoteEP);
                if (recvPacket.Length >= 4)
                {
                    // Big-endian counter from bytes 2 and 3, e.g. 0x01,0x2C gives 300; a gap or
                    // repeat drops the partial frame, and the expected value wraps from 65535 to
                    // 0.
                    int counter = (recvPacket[2] << 8) | recvPacket[3];
                    if (_rxCounter != counter)
                    {
                        _recvPos = 0; // discard currect frame
                        _rxCounter = counter;
                    }
                    _rxCounter = (_rxCounter + 1) & 0xffff;
                    if (_recvPos == 0)
                    {
                        _sliceRemainingBytes = 0;
                    }
                    int pos = 0;
                    // Each flag needs bit 0 plus its own bit: 0x81 is start of frame, 0x21 start
                    // of slice, while 0x80 alone matches none.
                    bool startOfFrame = ((recvPacket[pos] & 0x81) == 0x81);
                    bool close16Bytes = ((recvPacket[pos] & 0x41) == 0x41);
                    bool startOfSlice = ((recvPacket[pos] & 0x21) == 0x21);
                    bool endOfSlice = ((recvPacket[pos] & 0x11) == 0x11);
                    pos += 4;
                    int recvRemainingBytes = recvPacket.Length - 4;
                    if (_recvPos == 0)
                    {
                        // Packets arriving while no frame is open are ignored unless they start
                        // one; the 32 bytes after the packet header are kept as the frame header.
                        if (startOfFrame)
                        {
                            if (!_isInitialized)
                            {
                                // Byte 8 of the packet picks the size once: 1 gives 1920x1080, 2
                                // gives 3840x2160, anything else leaves it unset to retry on the
                                // next frame.
                                if (recvPacket[pos + 4] == 1)
                                {
                                    _imageWidth = 1920;
                                    _imageHeight = 1080;
                                }
                                else if (recvPacket[pos + 4] == 2)
                                {
                                    _imageWidth = 3840;
                                    _imageHeight = 2160;
                                }
                                if (_imageWidth > 0 && _imageHeight > 0)
                                {
                                    _isInitialized = true;
                                }
                            }
                            Array.Copy(recvPacket, pos, _recvFrameBuf, 0, 32);
                            pos += 32;
                            recvRemainingBytes -= 32;
                            _recvPos += 32;
                        }
                    }
                    if (_recvPos != 0)
                    {
                        if (close16Bytes)
                        {
                            // Slice length is counted in 4-byte words, e.g. bytes 0x00,0x10 give
                            // 64 bytes; packet payload beyond the slice is not copied.
                            _sliceRemainingBytes = ((recvPacket[pos + 2] << 8) | recvPacket[pos + 3]) * 4;
                        }
                        if (_sliceRemainingBytes > 0)
                        {
                            int copySize = Math.Min(recvRemainingBytes, _sliceRemainingBytes);
                            Array.Copy(recvPacket, pos, _recvFrameBuf, _recvPos, copySize);
                            _sliceRemainingBytes -= copySize;
                            _recvPos += copySize;
                        }
                        if (endOfSlice)
                        {
                            _sliceRemainingBytes = 0;
                        }
                        if (startOfSlice)
                        {
                            // The copy lets reception keep overwriting _recvFrameBuf while Decode
                            // reads its own snapshot; if a decode is still pending the frame is
                            // dropped, and either way the next frame must open with a
                            // start-of-frame packet.
                            if (!_isBusyDecoding && _recvPos > 0)
                            {
                                _isBusyDecoding = true;
                                Array.Copy(_recvFrameBuf, 0, _compressedFrameBuf, 0, _recvPos);
                                _compressedFrameSize = _recvPos;
                                ThreadPool.QueueUserWorkItem(new WaitCallback(Decode));
                            }
                            _recvPos = 0;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, such as a short packet or a frame outgrowing the 2000000-byte
                // buffer, discards the frame and resets the counter so the next packet resyncs.
                _recvPos = 0;
                _rxCounter = -1;
            }
            try
            {
                // Once the socket is closed or Dispose has nulled the field, this throws and the
                // loop ends silently.
                _udpReceiver.BeginReceive(UDPReceiver_ReceiveCallback, _udpReceiver);
            }
            catch (Exception)
            {
            }
        }

        private void Decode(object stateInfo)
        {
            // On failure the busy flag is cleared at once; on success it stays set, keeping
            // _compressedFrameBuf unchanged until ReleaseFrame.
            if (_decoder.Decode(_compressedFrameBuf, _compressedFrameSize, ref _decodedImagePtr))
            {
                OnFrameDecoded(new FrameDecodedEventArgs(_channelIndex, _imageWidth, _imageHeight, _decodedImagePtr));
            }
            else
            {
                _isBusyDecoding = false;
            }
        }

        public void ReleaseFrame()
        {
            _isBusyDecoding = false;
        }
    }
}
