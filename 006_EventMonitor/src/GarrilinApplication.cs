/*
 * Starts the application unless another instance registered as "Garrilin" is already running. In
 * Kill mode, that running process gets five seconds to exit before it is terminated, and Kill with
 * no running instance does nothing. Otherwise the thread is named, Startup builds the application
 * from the parsed mode, and a message loop runs. When the loop ends, Startup and the instance
 * object are disposed. Errors are written to the "Errors" log.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Garrilin;
using Selrefen.Interop;

using Win32;


namespace EventMonitor
{
	[CreationDate("9/2/2005")]
	[Author(Authors.Lewis_Daly)]
	public class GarrilinApplication 
	{
		/// <summary>
		/// Set by IsApplicationRunning, held for the whole run and disposed only after the message
		/// loop ends.
		/// </summary>
		static SingleApplicationInstance _ThisInstance;


		public static void Start(string[] args) {

			GlobalExceptionHandler.Register();

			try {
				StartupMode mode = Startup.ParseArgs(args);

				MainHandle main = new MainHandle();

				if(SingleApplicationInstance.IsApplicationRunning(main.Handle
						                                         , "Garrilin"
						                                         , (int)mode
						                                         , out int lastProcId
						                                         , out _ThisInstance)) {
					if(mode == StartupMode.Kill) {
						if(lastProcId != 0) {
							IntPtr lastProc = Api.OpenProcess(Consts.SYNCHRONIZE | Consts.PROCESS_TERMINATE, false, lastProcId);
							WaitResult result = Api.WaitForSingleObject(lastProc, 5000);

							// Signaled means the process exited within 5000 ms and Failed means
							// the wait itself errored, so only a timeout leads to termination.
							if(result != WaitResult.Signaled && result != WaitResult.Failed) {
								Api.TerminateProcess(lastProc, 0);
							}
							Api.CloseHandle(lastProc);
						}
					}
				}
				else {
					if(mode != StartupMode.Kill) {
						Thread currThread = Thread.CurrentThread;
				
						if(Utils.IsEmpty(currThread.Name))	// May have been passed in using start new with given name
							currThread.Name = "Garrilin Main";


						Startup.Create(main, mode);

						try {
							Application.Run();
						}
						finally {
							try {
							
								Startup.Dispose();

								_ThisInstance.Dispose();
							}
							catch(Exception ex) {
								using(Log log = Log.Open("Errors")) {
									log.WriteLine(ex.ToString());
								}
							}
						}
					}
				}
			}
			catch(Exception ex) {
				using(Log log = Log.Open("Errors")) {
					log.WriteLine(ex.ToString());
				}
			}
		}

	}
}
