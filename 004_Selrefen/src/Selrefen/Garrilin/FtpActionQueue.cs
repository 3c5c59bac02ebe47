/*
 * Holds FTP actions first-in, first-out and runs them in order against a session or a path string.
 * Each action is dequeued before it runs, so a failure is logged to the Errors log and dropped,
 * not retried; signaling the abort handle stops draining between actions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using Selrefen.Ftp;

namespace Selrefen.Garrilin
{
	public class FtpActionQueue
	{
		private WaitHandle _Abort;
		private Queue _Actions = new Queue();
		private FtpActionQueue()
		{
		}
		public FtpActionQueue(WaitHandle abortSignal)
		{
			_Abort = abortSignal;
		}

		public void Enqueue(FtpAction action)
		{
			_Actions.Enqueue(action);
		}

		public FtpAction Dequeue()
		{
			return (FtpAction)this._Actions.Dequeue();
		}

		public int Count
		{
			get { return _Actions.Count; }
		}

		public void Execute(FtpSession inSession)
		{
			while (this.Count > 0)
			{
				// Checked before dequeuing, so when the session closes the remaining actions stay
				// queued.
				if (inSession.IsClosed)
					return;
				FtpAction action = this.Dequeue();
				try
				{
					action.Execute(inSession);
				}
				catch (FtpException fe)
				{
					using (Common.Log log = Common.Log.Open("Errors"))
					{
						log.WriteLine("Error uploading [{0}]: {1}",
							action.ToString(), fe.ToString());
					}

					// These three codes end the whole drain by rethrowing; any other FTP error is
					// logged and the next action runs.
					if ((int)fe.ResponseCode == 425 ||	// "Can't send data"
						(int)fe.ResponseCode == 500 ||	// Invalid "SITE" command.
						(int)fe.ResponseCode == 501)		// "Site command not accepted"
						throw;
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception e)
				{
					using (Common.Log log = Common.Log.Open("Errors"))
					{
						log.WriteLine("Error uploading [{0}]: {1}", action.ToString(), e.ToString());
					}
				}
				// Waits up to 10 ms; a signal leaves any remaining actions in the queue.
				if (this._Abort.WaitOne(10, false))
					return;	// aborting...
			}
		}
		public void Execute(string path)
		{
			while (this.Count > 0)
			{
				FtpAction action = this.Dequeue();
				try
				{
					// Passed by reference, so a path changed by one action is what later actions
					// receive.
					action.Execute(ref path);
				}
				catch (ThreadAbortException)
				{
					throw;
				}
				catch (Exception e)
				{
					using (Common.Log log = Common.Log.Open("Errors"))
					{
						log.WriteLine("Error uploading [{0}]: {1}", action.ToString(), e.ToString());
					}
				}
				if (this._Abort.WaitOne(10, false))
					return;	// aborting...
			}
		}

	}
}
