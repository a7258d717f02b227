// Stand-in for the OpenVPN TAP network adapter's driver binding (a device, not rebuilt here).
// It lets the replay run and shows what reached the adapter: each frame written, in order, to
// a file whose path the environment variable TAP_OUTPUT gives (default "tap-output.bin" in the
// working folder). Each frame is stored as a 4-byte little-endian length, then its bytes.
using System;
using System.IO;

namespace Tap
{
    public static class TapDev
    {
        private static BinaryWriter mWriter;

        public static string OutputPath
            => Environment.GetEnvironmentVariable("TAP_OUTPUT") ?? "tap-output.bin";

        public static void Init()
        {
            Close();
            mWriter = new BinaryWriter(File.Create(OutputPath));
        }

        public static void Write(byte[] record)
        {
            mWriter.Write(record.Length);
            mWriter.Write(record);
            mWriter.Flush();
        }

        public static void Close()
        {
            mWriter?.Close();
            mWriter = null;
        }
    }
}
