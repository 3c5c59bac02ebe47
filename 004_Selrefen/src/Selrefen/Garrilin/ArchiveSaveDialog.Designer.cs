namespace Selrefen.Garrilin {
	partial class ArchiveSaveDialog {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing ) {
			if( disposing && (components != null) ) {
				components.Dispose( );
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent( ) {
			this.components = new System.ComponentModel.Container();
			this.fastLabel1 = new Selrefen.Controls.FastLabel();
			this.keep = new System.Windows.Forms.RadioButton();
			this.remove = new System.Windows.Forms.RadioButton();
			this.location = new System.Windows.Forms.TextBox();
			this.browse = new System.Windows.Forms.Button();
			this.fastLabel2 = new Selrefen.Controls.FastLabel();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.fastLabel3 = new Selrefen.Controls.FastLabel();
			this.archiveName = new System.Windows.Forms.TextBox();
			this.browseForPath = new System.Windows.Forms.FolderBrowserDialog();
			this.tips = new Selrefen.Controls.HintManager(this.components);
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// fastLabel1
			// 
			this.fastLabel1.AutoSize = true;
			this.fastLabel1.Location = new System.Drawing.Point(8, 8);
			this.fastLabel1.Name = "fastLabel1";
			this.fastLabel1.Size = new System.Drawing.Size(324, 17);
			this.fastLabel1.TabIndex = 0;
			this.fastLabel1.Text = "Events copied to the archive can be removed to free up disk space.";
			// 
			// keep
			// 
			this.keep.Checked = true;
			this.keep.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.tips.SetHint(this.keep, "Does not remove any events from your machine");
			this.keep.Location = new System.Drawing.Point(14, 30);
			this.keep.Name = "keep";
			this.keep.Size = new System.Drawing.Size(297, 17);
			this.keep.TabIndex = 1;
			this.keep.TabStop = true;
			this.keep.Text = "Keep the events";
			// 
			// remove
			// 
			this.remove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.tips.SetHint(this.remove, "Removes the events in the archive from your machine");
			this.remove.Location = new System.Drawing.Point(13, 54);
			this.remove.Name = "remove";
			this.remove.Size = new System.Drawing.Size(297, 17);
			this.remove.TabIndex = 2;
			this.remove.Text = "Delete the events (and free up some disk space)";
			// 
			// location
			// 
			this.location.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tips.SetHint(this.location, "Enter the path to save the archive");
			this.location.Location = new System.Drawing.Point(8, 103);
			this.location.Name = "location";
			this.location.Size = new System.Drawing.Size(365, 21);
			this.location.TabIndex = 4;
			this.location.Text = "";
			// 
			// browse
			// 
			this.browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.browse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.tips.SetHint(this.browse, "Browse for a location to save the archive");
			this.browse.Location = new System.Drawing.Point(380, 102);
			this.browse.Name = "browse";
			this.browse.TabIndex = 5;
			this.browse.Text = "Browse...";
			this.browse.Click += new System.EventHandler(this.browse_Click);
			// 
			// fastLabel2
			// 
			this.fastLabel2.AutoSize = true;
			this.fastLabel2.Location = new System.Drawing.Point(8, 83);
			this.fastLabel2.Name = "fastLabel2";
			this.fastLabel2.Size = new System.Drawing.Size(193, 17);
			this.fastLabel2.TabIndex = 3;
			this.fastLabel2.Text = "Save the archive to the following folder:";
			// 
			// ok
			// 
			this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point(153, 185);
			this.ok.Name = "ok";
			this.ok.TabIndex = 8;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(235, 185);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 9;
			this.cancel.Text = "Cancel";
			// 
			// fastLabel3
			// 
			this.fastLabel3.AutoSize = true;
			this.fastLabel3.Location = new System.Drawing.Point(8, 136);
			this.fastLabel3.Name = "fastLabel3";
			this.fastLabel3.Size = new System.Drawing.Size(105, 17);
			this.fastLabel3.TabIndex = 6;
			this.fastLabel3.Text = "Name for the archive:";
			// 
			// archiveName
			// 
			this.archiveName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tips.SetHint(this.archiveName, "Enter the name for the archive");
			this.archiveName.Location = new System.Drawing.Point(8, 156);
			this.archiveName.Name = "archiveName";
			this.archiveName.Size = new System.Drawing.Size(446, 21);
			this.archiveName.TabIndex = 7;
			this.archiveName.Text = "";
			// 
			// browseForPath
			// 
			this.browseForPath.Description = "Select a path in which to save the archive.";
			// 
			// ArchiveSaveDialog
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(463, 216);
			this.Controls.Add(this.fastLabel3);
			this.Controls.Add(this.archiveName);
			this.Controls.Add(this.fastLabel2);
			this.Controls.Add(this.location);
			this.Controls.Add(this.fastLabel1);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.browse);
			this.Controls.Add(this.remove);
			this.Controls.Add(this.keep);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl(this, "savearchive.html");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ArchiveSaveDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Save Archive";
			this.ResumeLayout(false);

		}

		#endregion

		private Selrefen.Controls.FastLabel fastLabel1;
		private Selrefen.Controls.FastLabel fastLabel2;
		private Selrefen.Controls.FastLabel fastLabel3;
		private System.Windows.Forms.Button browse;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.RadioButton keep;
		private System.Windows.Forms.RadioButton remove;
		private System.Windows.Forms.TextBox location;
		private System.Windows.Forms.TextBox archiveName;
		private System.Windows.Forms.FolderBrowserDialog browseForPath;
		private Selrefen.Controls.HintManager tips;
		private Selrefen.Controls.HelpManager help;
	}
}
