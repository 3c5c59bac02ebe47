/*
 * Bundles a delegate, its arguments and a label of the creating thread, for invoking later
 * elsewhere.
 */
using System;
using System.Threading;

namespace Selrefen.Common
{
	public class DelegateInfo
	{
		public Delegate Method;
		public object[] Args;
		public string CallingThread;
		
		public DelegateInfo(Delegate method, object[] args)
		{
			this.Method = method;
			this.Args = args;
			this.CallingThread = CallingThreadInfo();
		}

		public static string CallingThreadInfo()
		{
			Thread ct = Thread.CurrentThread;
			// Named threads give a quoted name; unnamed ones give the native thread id.
			if (!Utils.IsEmpty(ct.Name))
				return string.Format("\"{0}\"", ct.Name);
			return Win32.Api.GetCurrentThreadId().ToString();
		}
	}
}
