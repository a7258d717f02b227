// Stand-in for small parts of ModsTagLib (not served): ticks (Time), the two-thread lock
// (Unity.Threading), value holders (Storage), array and GameObject helpers, and PNG encoding
// (StbImage) handing on to StbImageWriteSharp.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace ModsTagLib.Time
{
    /// <summary>
    /// A monotonic high-resolution clock in 100 ns ticks (10000 per millisecond).
    /// </summary>
    public class GetTick
    {
        public long I_Tick()
        {
            long ts = Stopwatch.GetTimestamp(), f = Stopwatch.Frequency;
            return ts / f * TimeSpan.TicksPerSecond + ts % f * TimeSpan.TicksPerSecond / f;
        }
    }

    public static class TimeInstance
    {
        public static readonly GetTick GTick = new GetTick();
    }
}

namespace ModsTagLib.Unity.Threading
{
    /// <summary>
    /// A lock between a requesting thread and the others sharing some state (count = all threads,
    /// the requester included). LockRequest raises the lock and returns once every other thread has
    /// seen it through LockResponse (so none of them is still inside its last pass), or after a
    /// quarter second when one of them is not running.
    /// </summary>
    public class ThreadLock
    {
        private const int Timeout = 250;
        private readonly int m_others;
        private volatile bool m_locked;
        private int m_seen;

        public ThreadLock(int count) => m_others = Math.Max(1, count - 1);

        public void LockRequest() => Set(true, true);

        /// <summary>
        /// Lowers the lock; with wait, returns once the other threads have seen that.
        /// </summary>
        public void UnlockRequest(bool wait) => Set(false, wait);

        private void Set(bool locked, bool wait)
        {
            Interlocked.Exchange(ref m_seen, 0);
            m_locked = locked;
            if (wait)
                SpinWait.SpinUntil(() => Volatile.Read(ref m_seen) >= m_others, Timeout);
        }

        /// <summary>
        /// Called by the other threads at the top of each pass: true while the lock is raised.
        /// </summary>
        public bool LockResponse()
        {
            bool locked = m_locked;
            if (locked == m_locked)
                Interlocked.Increment(ref m_seen);
            return locked;
        }
    }
}

namespace ModsTagLib.Storage
{
    public class SStorage<T1, T2>
    {
        public T1 Item1;
        public T2 Item2;
    }

    public readonly struct SStorage_RO<T1, T2, T3>
    {
        public readonly T1 Item1;
        public readonly T2 Item2;
        public readonly T3 Item3;

        public SStorage_RO(T1 a, T2 b, T3 c) { Item1 = a; Item2 = b; Item3 = c; }
    }

    public readonly struct CStorage_RO<T1, T2>
    {
        public readonly T1 Item1;
        public readonly T2 Item2;

        public CStorage_RO(T1 a, T2 b) { Item1 = a; Item2 = b; }
    }
}

namespace ModsTagLib
{
    public static class ArrayExt
    {
        /// <summary>
        /// A new array: arr with item added at the end.
        /// </summary>
        public static T[] AddEnd<T>(this T[] arr, T item)
        {
            var r = new T[(arr?.Length ?? 0) + 1];
            arr?.CopyTo(r, 0);
            r[r.Length - 1] = item;
            return r;
        }
    }
}

namespace ModsTagLib.LibraryInternal
{
    public static class GOExt
    {
        public static T GetOrAddComponent<T>(this GameObject go) where T : Component
            => go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}

namespace StbImage
{
    using StbImageWriteSharp;

    public static class StbPng
    {
        /// <summary>
        /// PNG bytes of a width x height image, rows from the top; 3 or 4 bytes a pixel (RGB or
        /// RGBA) as the length says.
        /// </summary>
        public static byte[] EncodeToMem(byte[] data, int width, int height)
        {
            int comp = data.Length / Math.Max(1, width * height);
            var comps = comp == 3 ? ColorComponents.RedGreenBlue : comp == 1 ? ColorComponents.Grey : ColorComponents.RedGreenBlueAlpha;
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(data, width, height, comps, ms);
                return ms.ToArray();
            }
        }
    }
}
