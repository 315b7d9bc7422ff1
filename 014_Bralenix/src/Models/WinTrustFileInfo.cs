/*
 * Holds a file path in unmanaged memory inside a sequentially laid out object that can be
 * marshaled to native code, and callers must Dispose it to free that string.
 */
using System;
using System.Runtime.InteropServices;

namespace Bralenix.Models
{
	/// <summary>
	/// WinTrustでファイルを検証する為の情報
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal class WinTrustFileInfo : IDisposable
	{
		private uint structSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
		private IntPtr pszFilePath;
		private IntPtr hFile = IntPtr.Zero;
		private IntPtr pgKnownSubject = IntPtr.Zero;

		public WinTrustFileInfo(string filePath)
		{
			this.pszFilePath = Marshal.StringToCoTaskMemAuto(filePath);
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			// Zeroing the pointer makes a repeated Dispose call do nothing.
			if (this.pszFilePath != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(this.pszFilePath);
				this.pszFilePath = IntPtr.Zero;
			}
		}

		#endregion
	}
}
