/*
 * Exposes the running assembly, its version and a build time read from the assembly file, each
 * computed on first access and cached in a static field for later calls.
 */
using System;
using System.IO;
using System.Reflection;

namespace NsApplicationInformation
{
    public static class ApplicationInformation
    {
        private static Assembly executingAssembly;
        public static Assembly ExecutingAssembly
        {
            get
            {
                return executingAssembly ?? (executingAssembly = Assembly.GetExecutingAssembly());
            }
        }

        private static Version executingAssemblyVersion;
        public static Version ExecutingAssemblyVersion
        {
            get
            {
                return executingAssemblyVersion ?? (executingAssemblyVersion = ExecutingAssembly.GetName().Version);
            }
        }

        private static DateTime? compileDate;
        public static DateTime CompileDate
        {
            get
            {
                if (!compileDate.HasValue)
                {
                    compileDate = RetrieveLinkerTimestamp(ExecutingAssembly.Location);
                }

                return compileDate.Value;
            }
        }

        private static DateTime RetrieveLinkerTimestamp(string filePath)
        {
            // Only the first 2048 bytes are read, so the offset stored at byte 60 plus 12 must
            // stay within them or BitConverter throws.
            byte[] buffer = new byte[2048];

            FileStream fileStream = null;

            try
            {
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                fileStream.Read(buffer, 0, 2048);
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }

            // The epoch has an unspecified DateTimeKind, which the additions below keep, so the
            // result carries no kind marker.
            var epoch = new DateTime(1970, 01, 01);
            // Reads a 32-bit offset at byte 60, then a signed 32-bit seconds count 8 bytes past
            // that offset, counted from the Unix epoch.
            DateTime linkTime = epoch.AddSeconds(BitConverter.ToInt32(buffer, BitConverter.ToInt32(buffer, 60) + 8));
            // The whole local offset is added, minutes included, so a zone such as UTC+5:30 comes
            // out right.
            return linkTime.Add(TimeZone.CurrentTimeZone.GetUtcOffset(linkTime));
        }
    }
}
