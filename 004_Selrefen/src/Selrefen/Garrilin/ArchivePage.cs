/*
 * The Archive tab. The events of the days chosen on the calendar (those not in the trash and not
 * still recording) are saved into one archive file: ArchiveSaveDialog asks for the folder, the
 * name and whether the events stay. The saved archives are listed below; restoring one brings its
 * events back to the Monitor tab.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Selrefen.Controls;
using Selrefen.Images;
using Selrefen.ObjectData;
using Selrefen.Objects;
using static Selrefen.Garrilin.Startup;

namespace Selrefen.Garrilin {
	public class ArchivePage : GelTab {
		public const string ArchiveExtension = ".archive";

		private string _ArchivePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

		private DateRangeSelector dateSelector;
		private GradientHeader saveHeader;
		private GradientHeader archivesHeader;
		private GelButton saveArchive;
		private GelButton restoreArchive;
		private FastLabel lblSelection;
		private CustomListView archiveList;
		private ListViewColumn nameColumn;
		private ListViewColumn savedColumn;
		private ListViewColumn eventsColumn;
		private ListViewColumn locationColumn;
		private HintManager hints;
		private HelpManager help;
		private System.ComponentModel.IContainer components;

		public ArchivePage() {
			InitializeComponent();
			Image = ImageManager.LoadImage("Package");
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.dateSelector = new Selrefen.Garrilin.DateRangeSelector();
			this.saveHeader = new Selrefen.Controls.GradientHeader();
			this.saveArchive = new Selrefen.Controls.GelButton();
			this.lblSelection = new Selrefen.Controls.FastLabel();
			this.archivesHeader = new Selrefen.Controls.GradientHeader();
			this.restoreArchive = new Selrefen.Controls.GelButton();
			this.archiveList = new Selrefen.Controls.CustomListView();
			this.nameColumn = new Selrefen.Controls.ListViewColumn();
			this.savedColumn = new Selrefen.Controls.ListViewColumn();
			this.eventsColumn = new Selrefen.Controls.ListViewColumn();
			this.locationColumn = new Selrefen.Controls.ListViewColumn();
			this.hints = new Selrefen.Controls.HintManager(this.components);
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.saveHeader.SuspendLayout();
			this.archivesHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// dateSelector
			// 
			this.dateSelector.Dock = System.Windows.Forms.DockStyle.Left;
			this.hints.SetHint(this.dateSelector, "Choose the days whose events go into the archive");
			this.dateSelector.Name = "dateSelector";
			this.dateSelector.Size = new System.Drawing.Size(189, 606);
			this.dateSelector.TabIndex = 0;
			this.dateSelector.DateSelectionChanged += new System.EventHandler(this.dateSelector_DateSelectionChanged);
			// 
			// saveArchive
			// 
			this.saveArchive.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.hints.SetHint(this.saveArchive, "Click to save the events of the chosen days to an archive file");
			this.saveArchive.Location = new System.Drawing.Point(530, 5);
			this.saveArchive.Name = "saveArchive";
			this.saveArchive.Size = new System.Drawing.Size(105, 23);
			this.saveArchive.TabIndex = 0;
			this.saveArchive.Text = "Save Archive...";
			this.saveArchive.Click += new System.EventHandler(this.saveArchive_Click);
			// 
			// saveHeader
			// 
			this.saveHeader.Angle = 60;
			this.saveHeader.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
			this.saveHeader.Controls.Add(this.saveArchive);
			this.saveHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.saveHeader.FirstColor = System.Drawing.Color.White;
			this.saveHeader.Name = "saveHeader";
			this.saveHeader.SecondColor = System.Drawing.Color.Plum;
			this.saveHeader.Size = new System.Drawing.Size(644, 33);
			this.saveHeader.TabIndex = 1;
			this.saveHeader.Text = "Save Archive";
			// 
			// lblSelection
			// 
			this.lblSelection.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblSelection.Name = "lblSelection";
			this.lblSelection.Size = new System.Drawing.Size(644, 24);
			this.lblSelection.TabIndex = 2;
			this.lblSelection.UseMnemonic = false;
			// 
			// restoreArchive
			// 
			this.restoreArchive.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.restoreArchive.Enabled = false;
			this.hints.SetHint(this.restoreArchive, "Click to bring the events of the selected archive back");
			this.restoreArchive.Location = new System.Drawing.Point(530, 5);
			this.restoreArchive.Name = "restoreArchive";
			this.restoreArchive.Size = new System.Drawing.Size(105, 23);
			this.restoreArchive.TabIndex = 0;
			this.restoreArchive.Text = "Restore";
			this.restoreArchive.Click += new System.EventHandler(this.restoreArchive_Click);
			// 
			// archivesHeader
			// 
			this.archivesHeader.Angle = 60;
			this.archivesHeader.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
			this.archivesHeader.Controls.Add(this.restoreArchive);
			this.archivesHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.archivesHeader.FirstColor = System.Drawing.Color.White;
			this.archivesHeader.Name = "archivesHeader";
			this.archivesHeader.SecondColor = System.Drawing.Color.Plum;
			this.archivesHeader.Size = new System.Drawing.Size(644, 33);
			this.archivesHeader.TabIndex = 3;
			this.archivesHeader.Text = "Saved Archives";
			// 
			// archiveList
			// 
			this.archiveList.BackColor = System.Drawing.Color.White;
			this.archiveList.Columns.Add(this.nameColumn);
			this.archiveList.Columns.Add(this.savedColumn);
			this.archiveList.Columns.Add(this.eventsColumn);
			this.archiveList.Columns.Add(this.locationColumn);
			this.archiveList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.archiveList.HighlightColor = System.Drawing.SystemColors.Highlight;
			this.hints.SetHint(this.archiveList, "The archives saved so far; double-click one to restore its events");
			this.archiveList.ItemHeight = 17;
			this.archiveList.Name = "archiveList";
			this.archiveList.PrimaryColor = System.Drawing.Color.Plum;
			this.archiveList.SecondaryColor = System.Drawing.Color.White;
			this.archiveList.TabIndex = 4;
			this.archiveList.DoubleClick += new System.EventHandler(this.restoreArchive_Click);
			this.archiveList.SelectedIndexChanged += new System.EventHandler(this.archiveList_SelectedIndexChanged);
			// 
			// columns
			// 
			this.nameColumn.Text = "Archive";
			this.nameColumn.Width = 180;
			this.savedColumn.Text = "Saved";
			this.savedColumn.Width = 150;
			this.eventsColumn.Text = "Events";
			this.eventsColumn.Width = 60;
			this.locationColumn.AutoSize = true;
			this.locationColumn.Text = "Location";
			this.locationColumn.Width = 200;
			// 
			// ArchivePage
			// 
			this.Controls.Add(this.archiveList);
			this.Controls.Add(this.archivesHeader);
			this.Controls.Add(this.lblSelection);
			this.Controls.Add(this.saveHeader);
			this.Controls.Add(this.dateSelector);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this, "savearchive.html");
			this.Name = "ArchivePage";
			this.Size = new System.Drawing.Size(833, 606);
			this.Text = "Archive";
			this.saveHeader.ResumeLayout(false);
			this.archivesHeader.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		protected override void Showing() {
			UpdateSelection();
			LoadArchives();
			base.Showing();
		}

		public override void ApplyColorSettings(ColorSettings settings) {
			ForeColor = settings.NormalTextColor;
			BackColor = settings.ArchivePageColor;
		}

		private ArrayList ArchivableEvents {
			get {
				ArrayList events = new ArrayList();
				foreach (CameraEvent evt in CameraEvent.FindEvents(dateSelector.FirstSelectedDate, dateSelector.LastSelectedDate.AddDays(1))) {
					if (!evt.IsRecycled && !evt.InProgress)
						events.Add(evt);
				}
				return events;
			}
		}

		private void UpdateSelection() {
			ArrayList events = ArchivableEvents;
			long size = 0;
			foreach (CameraEvent evt in events)
				size += evt.SizeOnDisk;
			lblSelection.Text = string.Format("{0} on the chosen days ({1}).", ControlUtils.PluralText("{0} event{1}", events.Count), ControlUtils.SizeText(size));
			saveArchive.Enabled = events.Count > 0;
		}

		private void LoadArchives() {
			archiveList.Items.BeginUpdate();
			try {
				archiveList.Items.Clear();
				foreach (EventArchive archive in ObjectCache.FindAll(typeof(EventArchive))) {
					ListItem item = new ListItem();
					item.Text = archive.Name;
					item.SubItems.Add(ControlUtils.DateTimeToRelativeString(archive.SavedTime));
					item.SubItems.Add(archive.EventCount.ToString());
					item.SubItems.Add(archive.FileName);
					item.Tag = archive;
					archiveList.Items.Add(item);
				}
			} finally {
				archiveList.Items.EndUpdate();
			}
			restoreArchive.Enabled = false;
		}

		private void dateSelector_DateSelectionChanged(object sender, EventArgs e) {
			UpdateSelection();
		}

		private void archiveList_SelectedIndexChanged(object sender, EventArgs e) {
			restoreArchive.Enabled = archiveList.SelectedItems.Count > 0;
		}

		private void saveArchive_Click(object sender, EventArgs e) {
			ArrayList events = ArchivableEvents;
			if (events.Count == 0)
				return;

			string path = _ArchivePath;
			string name = string.Format("Garrilin Events {0:yyyy-MM-dd}", DateTime.Today);
			bool keepEvents = true;
			if (ArchiveSaveDialog.ShowDialog(ref path, ref name, ref keepEvents) != DialogResult.OK)
				return;
			_ArchivePath = path;

			string fileName = Path.Combine(path, name + ArchiveExtension);
			if (EventArchive.Create(fileName, name, events, keepEvents) == null) {
				MessageBox.Show(string.Format("The archive \"{0}\" could not be written.", fileName), "Save Archive", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (!keepEvents) {
				dateSelector.EventsDeleted();
				StartupMain.UpdateIcon();
			}
			UpdateSelection();
			LoadArchives();
		}

		private void restoreArchive_Click(object sender, EventArgs e) {
			if (archiveList.SelectedItems.Count == 0)
				return;
			EventArchive archive = (EventArchive)archiveList.SelectedItems[0].Tag;

			int count = EventArchive.Restore(archive.FileName);
			if (count < 0) {
				MessageBox.Show(string.Format("\"{0}\" is missing or is not an archive that Garrilin can read.", archive.FileName), "Restore Archive", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			MessageBox.Show(ControlUtils.PluralText("{0} event{1} restored.", count), "Restore Archive", MessageBoxButtons.OK, MessageBoxIcon.Information);
			dateSelector.EventInserted();
			StartupMain.UpdateIcon();
			UpdateSelection();
		}
	}
}
