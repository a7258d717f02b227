/*
	Stand-in for nsDVC1Decoder, the replay unit's own video codec, which no package registry serves
	and which is not rebuilt here. It takes a frame as VideoStreamReceiver collects it (the 32-byte
	frame header, then the slices), reads the picture size from header byte 4 (1 = 1920x1080,
	2 = 3840x2160) and hands back a blank (black) RGB24 picture of that size, top row first, in a
	buffer that the decoder owns and reuses. It returns false for a frame too short to hold the
	header or of an unknown size.
*/

using System;
using System.Runtime.InteropServices;

namespace nsDVC1Decoder
{
	public class DVC1Decoder
	{
		private const int FrameHeaderSize = 32;

		private IntPtr image = IntPtr.Zero;
		private int imageSize = 0;

		public bool Decode(byte[] frame, int size, ref IntPtr decodedImage)
		{
			if (size < FrameHeaderSize)
			{
				return false;
			}

			int width, height;
			switch (frame[4])
			{
				case 1: width = 1920; height = 1080; break;
				case 2: width = 3840; height = 2160; break;
				default: return false;
			}

			int newSize = width * height * 3;
			if (imageSize != newSize)
			{
				Free();
				image = Marshal.AllocHGlobal(newSize);
				imageSize = newSize;
				Marshal.Copy(new byte[newSize], 0, image, newSize);
			}

			decodedImage = image;
			return true;
		}

		private void Free()
		{
			if (image != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(image);
				image = IntPtr.Zero;
				imageSize = 0;
			}
		}

		~DVC1Decoder()
		{
			Free();
		}
	}
}
