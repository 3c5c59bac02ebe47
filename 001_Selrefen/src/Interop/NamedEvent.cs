/*
 * Wraps Win32 named events as WaitHandles, so they can be waited on like framework events. The
 * constructors create or open the event by name as auto-reset or manual-reset, and Set and Reset
 * pass the raw handle to the Win32 calls.
 */
using System;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Selrefen.Interop
{
	/// <summary>
	/// Summary description for NamedAutoResetEvent
	/// </summary>
	public class NamedAutoResetEvent : WaitHandle
	{
		public NamedAutoResetEvent(string name, bool initialState)
		{
			// Passing false selects auto-reset, and passing true to SafeWaitHandle makes it own
			// and close the handle.
			SafeWaitHandle = new SafeWaitHandle(Win32.Api.CreateEvent(IntPtr.Zero, false, initialState, name), true);
		}

		public void Set()
		{
			Win32.Api.SetEvent(SafeWaitHandle.DangerousGetHandle());
		}

		public void Reset()
		{
			Win32.Api.ResetEvent(SafeWaitHandle.DangerousGetHandle());
		}
	}

	public class NamedManualResetEvent : WaitHandle
	{
		public NamedManualResetEvent(string name, bool initialState)
		{
			SafeWaitHandle = new SafeWaitHandle(Win32.Api.CreateEvent(IntPtr.Zero, true, initialState, name), true);
		}

		public void Set()
		{
			Win32.Api.SetEvent(SafeWaitHandle.DangerousGetHandle());
		}

		public void Reset()
		{
			Win32.Api.ResetEvent(SafeWaitHandle.DangerousGetHandle());
		}
	}	
}
