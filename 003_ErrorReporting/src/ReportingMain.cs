/*
 * Program entry point: runs the error report dialog on a single-threaded apartment thread and
 * returns once that dialog closes.
 */
using System;
using System.Windows.Forms;

using Selrefen.Common;


namespace ErrorReporting {

	// ------------------------------------------------------------------

	[CreationDateAttribute("2/5/2006")]
	[Author(Authors.DranoTro)]
	public class ReportingMain {

		private ReportingMain()
		{
		}

		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new ReportingDialog());
		}
	}

	// ------------------------------------------------------------------
}
