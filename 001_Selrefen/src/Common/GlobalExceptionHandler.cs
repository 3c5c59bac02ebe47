/*
 * Writes exceptions to the "Errors" log. Register hooks the exceptions that nothing caught, on
 * the UI thread (the program goes on) and on any other thread (the program ends); both are logged
 * and raise Error. LogException raises Error too when asked to notify.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Selrefen.Common
{
	public class GlobalExceptionHandler
	{
		public static event ErrorEventHandler Error;

		private GlobalExceptionHandler()
		{
		}

		public static void Register()
		{
			Application.ThreadException += new ThreadExceptionEventHandler(OnThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
		}

		/// <summary>
		/// Logs the message and the exception; with notify set, also raises Error (not terminal).
		/// </summary>
		public static void LogException(string message, Exception ex, bool notify)
		{
			WriteException(message, ex);
			if (notify)
				OnError(false);
		}

		private static void WriteException(string message, object ex)
		{
			using (Log log = Log.Open("Errors"))
				log.WriteLine("{0}{1}{2}", message, Environment.NewLine, ex);
		}

		private static void OnError(bool isTerminal)
		{
			ErrorEventHandler handler = Error;
			if (handler != null)
				handler(null, new ErrorEventArgs(isTerminal));
		}

		private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
		{
			WriteException("Unhandled exception.", e.Exception);
			OnError(false);
		}

		private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			WriteException("Unhandled exception.", e.ExceptionObject);
			OnError(e.IsTerminating);
		}
	}
}
