/*
 * Shows the form modally with the caller's name, folder and keep/delete choice pre-filled, and
 * writes the edited values back through the ref arguments only on OK; the Browse button opens a
 * folder picker starting at the typed path.
 */
using System;
using System.Windows.Forms;

namespace Selrefen.Garrilin {
	public partial class ArchiveSaveDialog : Selrefen.Controls.FormBase {
		public ArchiveSaveDialog( ) {
			InitializeComponent( );
		}

		public static DialogResult ShowDialog( ref string path, ref string name, ref bool keepEvents ) {
			using( ArchiveSaveDialog f = new ArchiveSaveDialog( ) ) {
				f.archiveName.Text = name;
				f.location.Text = path;
				f.keep.Checked = keepEvents;
				// Setting both buttons leaves exactly one option checked, whatever keepEvents is.
				f.remove.Checked = !keepEvents;
				DialogResult r = f.ShowDialog( );
				// On Cancel the ref arguments keep their incoming values.
				if( r == DialogResult.OK ) {
					name = f.archiveName.Text;
					path = f.location.Text;
					keepEvents = f.keep.Checked;
				}
				return r;
			}
		}

		private void browse_Click( object sender, EventArgs e ) {
			browseForPath.SelectedPath = location.Text;
			if( browseForPath.ShowDialog( ) == DialogResult.OK ) 
				location.Text = browseForPath.SelectedPath;
		}
	}
}
