/*
 * Builds the sequential WINTRUST_DATA layout for a single-file WinVerifyTrust check and owns the
 * unmanaged copy of the file information until Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Bralenix.Models
{
	/// <summary>
	/// The WINTRUST_DATA block WinVerifyTrust reads: a file to check, no user interface, no
	/// revocation check. It holds the file information in unmanaged memory until disposed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal class WinTrustData : IDisposable
	{
		/// <summary>
		/// The fields are marshalled in declaration order, so their order and types must stay as
		/// they are; structSize is the marshalled size of this class itself.
		/// </summary>
		private uint structSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
		private IntPtr policyCallbackData = IntPtr.Zero;
		private IntPtr sipClientData = IntPtr.Zero;
		private WinTrustDataUiChoice uiChoice = WinTrustDataUiChoice.None;
		private WinTrustDataRevocationChecks revocationChecks = WinTrustDataRevocationChecks.None;
		private WinTrustDataChoice unionChoice = WinTrustDataChoice.File;
		private IntPtr fileInfoPtr;
		private WinTrustDataStateAction stateAction = WinTrustDataStateAction.Ignore;
		private IntPtr stateData = IntPtr.Zero;
		private string urlReference = null;
		private WinTrustDataProvFlags provFlags = WinTrustDataProvFlags.RevocationCheckNone;
		private WinTrustDataUiContext uiContext = WinTrustDataUiContext.Execute;

		public WinTrustData(WinTrustFileInfo fileInfo)
		{
			// The file information is copied into CoTaskMem memory; changes to fileInfo after
			// construction are not seen.
			fileInfoPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(WinTrustFileInfo)));
			Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
		}

		public void Dispose()
		{
			// The pointer is zeroed after freeing, so a second Dispose does nothing; without a
			// Dispose call this memory is never freed.
			if (fileInfoPtr != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(fileInfoPtr);
				fileInfoPtr = IntPtr.Zero;
			}
		}
	}
}
