using System;
using System.Collections;

namespace Selrefen.Common
{
	/// <summary>
	/// Allows for cross-framework thread communication without signal hang-ups.
	/// </summary>
	[Author(Authors.LorraRel), CreationDate("7/18/2004")]
	public class AsyncInvoker : IDisposable
	{
		#region Invoker Window
		class InvokerWindow : System.Windows.Forms.NativeWindow
		{
			const int Invoke_Message = 0x0401;

			AsyncInvoker _Owner;

			/// <summary>
			/// Constructs a new invoker window to send async methods.
			/// </summary>
			public InvokerWindow(AsyncInvoker owner)
			{
				if (owner == null)
					throw new ArgumentNullException("owner", "Must specify an owner for the invoker window.");
				_Owner = owner;
				this.CreateHandle();
			}

			/// <summary>
			/// Creates a NativeWindow object handle.
			/// </summary>
			public void CreateHandle()
			{
				System.Windows.Forms.CreateParams cp = new System.Windows.Forms.CreateParams();
				cp.Style = 0;
				cp.ExStyle = 0;
				cp.Width = 0;
				cp.Height = 0;
				cp.Caption = "Invoker Window";
				base.CreateHandle(cp);
			}
			/// <summary>
			/// Sends an async message signal to the window.
			/// </summary>
			public void SetSignal()
			{
				Win32.Api.PostMessage(this.Handle, Invoke_Message, 0, 0);
			}
			
			/// <summary>
			/// Processes a pending request when the invoke message arrives.
			/// </summary>
			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				switch (m.Msg)
				{
					case Invoke_Message:
						_Owner.ProcessAsyncInvoke();
						break;
				}
				base.WndProc (ref m);
			}
		}
		#endregion
		
		InvokerWindow _Invoker;
		Queue _Pending;

		/// <summary>
		/// Returns the handle for the invoker window.
		/// </summary>
		public IntPtr Handle
		{
			get { return _Invoker.Handle; }
		}

		/// <summary>
		/// Constructs a new async invoker.
		/// </summary>
		public AsyncInvoker()
		{
			_Pending = Queue.Synchronized(new Queue());
			_Invoker = new InvokerWindow(this);
		}

		/// <summary>
		/// Processes an async request.
		/// </summary>
		protected void ProcessAsyncInvoke()
		{
			DelegateInfo di = null;

			try
			{
				if (this._Pending.Count == 0)
					return;
				di = (DelegateInfo)_Pending.Dequeue();

				if (di.Method == null)
					throw new Exception("No method provided");

				di.Method.DynamicInvoke(di.Args);
			}
			catch (Exception ex)
			{
				GlobalExceptionHandler.LogException(
					string.Format("Cross-thread communication encountered error ({0} => {1}).",
					di.CallingThread,
					DelegateInfo.CallingThreadInfo()),
					ex.InnerException != null ? ex.InnerException : ex,
					true);
			}
		}
		/// <summary>
		/// Sends the method invocation request to the proper
		/// thread to execute the request in async mode.
		/// </summary>
		/// <param name="method">The method to invoke.</param>
		/// <param name="args">The arguments for the method.</param>
		public void AsyncInvoke(Delegate method, params object[] args)
		{
			if (method == null)
				throw new ArgumentNullException("method", "Method cannot be null!");
			_Pending.Enqueue(new DelegateInfo(method, args));
			_Invoker.SetSignal();
		}
		/// <summary>
		/// Flushes all events from the message queue.
		/// WARNING: this may cause recursion.
		/// </summary>
		public void FlushEvents()
		{
			while (this._Pending.Count > 0)
				ProcessAsyncInvoke();
		}
		/// <summary>
		/// Frees the window created by the invoker.
		/// </summary>
		public void Dispose()
		{
			if (_Invoker != null)
			{
				// Detach the window, then destroy it by its handle: under Mono, DestroyHandle fails for a window that belongs to no control.
				IntPtr handle = _Invoker.Handle;
				_Invoker.ReleaseHandle();
				Win32.Api.DestroyWindow(handle);
			}
		}
	}
}
