using System;
using System.Runtime.InteropServices;

namespace nsKernel32DLL
{
	public static class Kernel32DLL
	{
		/// <summary>
		/// Copies length bytes from src to dest (kernel32 RtlMoveMemory, so overlapping blocks are
		/// allowed).
		/// </summary>
		[DllImport("kernel32.dll",EntryPoint = "RtlMoveMemory",SetLastError = false)]
		public static extern void CopyMemory(IntPtr dest,IntPtr src,uint length);
	}
}
