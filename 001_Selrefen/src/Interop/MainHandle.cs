/*
 * The hidden window a program creates at start. SingleApplicationInstance is given its Handle; when a
 * later start of the program hands over its start mode, SecondInstance is raised on the thread that
 * created this window, for the program to act on (show its window, or end). _Owner is the program's own
 * object that the window belongs to.
 */
using System;
using System.Collections;
using Selrefen.Common;

namespace Selrefen.Interop
{
	public class MainHandle : AsyncInvoker
	{
		static Hashtable _Handles = Hashtable.Synchronized(new Hashtable());

		public object _Owner;

		public event SecondInstanceEventHandler SecondInstance;

		private delegate void SecondInstanceInvoker(int mode);

		public MainHandle()
		{
			_Handles[Handle] = this;
		}

		internal static MainHandle FromHandle(IntPtr handle)
		{
			return (MainHandle)_Handles[handle];
		}

		/// <summary>
		/// Called from any thread when a later start hands over its mode; raises SecondInstance on this window's thread.
		/// </summary>
		internal void PostSecondInstance(int mode)
		{
			AsyncInvoke(new SecondInstanceInvoker(OnSecondInstance), mode);
		}

		protected virtual void OnSecondInstance(int mode)
		{
			if (SecondInstance != null)
				SecondInstance(this, new SecondInstanceEventArgs(mode));
		}
	}

	public class SecondInstanceEventArgs : EventArgs
	{
		int _Mode;

		public SecondInstanceEventArgs(int mode)
		{
			_Mode = mode;
		}

		/// <summary>
		/// The start mode the later start was given.
		/// </summary>
		public int Mode
		{
			get { return _Mode; }
		}
	}
}
