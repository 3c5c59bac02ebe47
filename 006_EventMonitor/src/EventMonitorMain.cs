/*
 * Starts the application on an STA thread and turns startup failures into a message box, with a
 * separate message for a SecurityException.
 */
using System;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Garrilin;


namespace EventMonitor
{
	public class EventMonitorMain
	{

		[STAThread]
		public static void Main(string[] args) {

			try {
				GarrilinApplication.Start(args);
			}
			catch(System.Security.SecurityException) {
				MessageBox.Show(null, "Garrilin was unable to start due to lowered trust levels on this computer.", "Garrilin Startup Failed");
			}
			catch(Exception ex) {
				MessageBox.Show(null, "Garrilin was unable to start due to an error.", "Garrilin Startup Failed");

				// Any other error is also written to the "Errors" log, and a failure while logging
				// is swallowed so it cannot escape Main.
				try {
					using(Log log = Log.Open("Errors")) {
						log.WriteLine("Garrilin startup failed: {0}"
								      , ex.ToString());
					}
				}catch{}
			}
		}

	}

}
