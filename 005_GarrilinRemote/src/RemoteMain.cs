/*
 * Starts Garrilin Remote. One instance runs at a time: a later start hands its mode to the running
 * one, which shows its window, or ends for /stop.
 */
using System;
using System.Windows.Forms;

using Selrefen.Common;
using Selrefen.Interop;

namespace Garrilin.Remote
{
	public class RemoteMain
	{
		private static Startup _Startup;

		[STAThread]
		public static void Main(string[] args)
		{
			GlobalExceptionHandler.Register();

			try
			{
				StartupMode mode = Startup.ParseArgs(args);
				MainHandle main = new MainHandle();
				int lastProcId;
				SingleApplicationInstance instance;

				if(SingleApplicationInstance.IsApplicationRunning(main.Handle, "GarrilinRemote", (int)mode, out lastProcId, out instance))
					return;

				try
				{
					if(mode == StartupMode.Shutdown)
						return;

					main.SecondInstance += new SecondInstanceEventHandler(OnSecondInstance);
					_Startup = new Startup(main, args);
					Application.Run();
					_Startup.Shutdown();
				}
				finally
				{
					instance.Dispose();
				}
			}
			catch(Exception ex)
			{
				using(Log log = Log.Open("Errors"))
					log.WriteLine("Garrilin Remote failed: {0}", ex.ToString());
			}
		}

		private static void OnSecondInstance(object sender, SecondInstanceEventArgs e)
		{
			if((StartupMode)e.Mode == StartupMode.Shutdown)
				Application.Exit();
			else
				_Startup.ShowMainForm();
		}
	}
}
