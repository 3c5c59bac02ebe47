/*
 * Shows a camera event's comments as a vertical stack of sticky-note boxes and writes edits back
 * to that event. Load saves any pending edits for the previous event, clears the boxes and adds
 * one per comment. Every text change, close or removal restarts a 500 ms timer, and its tick calls
 * Save. Save first deletes the comments queued by RemoveBox, then copies each box's text into its
 * comment. OnLayout re-stacks the boxes after each layout pass.
 */
namespace Selrefen.Garrilin {
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Selrefen.Controls;
	using Selrefen.Common;
	using Selrefen.ObjectData;

	[Author(Authors.Michael), CreationDate("11/23/2004")]
	public class CommentList : Selrefen.Controls.FastPanel {
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer saveTimer;
		private System.Windows.Forms.ContextMenu stickyMenu;
		private System.Windows.Forms.MenuItem miDelete;
		private CameraEvent _CameraEvent;
		/// <summary>
		/// Comments whose boxes were removed. Save deletes them on its next run, while Clear drops
		/// them without deleting.
		/// </summary>
		private ArrayList _Deleted = new ArrayList();
		public CommentList() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			AutoScroll = true;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing) {
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.saveTimer = new System.Windows.Forms.Timer(this.components);
			this.stickyMenu = new System.Windows.Forms.ContextMenu();
			this.miDelete = new System.Windows.Forms.MenuItem();
			// 
			// saveTimer
			// 
			this.saveTimer.Interval = 500;
			this.saveTimer.Tick += new System.EventHandler(this.saveTimer_Tick);
			// 
			// stickyMenu
			// 
			this.stickyMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.miDelete});
			// 
			// miDelete
			// 
			this.miDelete.Index = 0;
			this.miDelete.Text = "Delete";
			this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
			// 
			// CommentList
			// 
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "CommentList";
			this.Size = new System.Drawing.Size(357, 363);

		}
		#endregion

		public void Load(CameraEvent evt) {
			// This runs before _CameraEvent is replaced, so unsaved edits still go to the event
			// they belong to.
			this.Save();

			this.Clear();

			_CameraEvent = evt;

			if (evt != null) {
				foreach (EventComment cmt in evt.Comments)
					this.AddBox(cmt);
			}
		}

		public void Save() {
			if (_CameraEvent == null)
				return;

			foreach (EventComment cmt in _Deleted)
				cmt.Delete();
			_Deleted.Clear();

			// Each control is cast to StickyNote, so only StickyNote controls may be added to this
			// panel.
			foreach (StickyNote box in this.Controls) {
				if (box.Tag != null) {
					if (box.Tag is EventComment)
						(box.Tag as EventComment).Comment = box.Text;
					else
						box.Tag = _CameraEvent.AddComment(box.Text);
				}
			}
		}
		
		public void Clear() {
			_Deleted.Clear();

			// The boxes are copied before the collection is emptied, so they can be disposed after
			// they are detached.
			ArrayList boxes = new ArrayList(this.Controls);
			this.Controls.Clear();
				
			foreach (StickyNote box in boxes)
				this.DisposeBox(box);
		}
		
		protected override void OnLayout(LayoutEventArgs levent) {
			// DisplayRectangle.Y is negative when scrolled, so if the view is scrolled down 30 px
			// the first box starts at -30, and each later box starts at the previous y plus its
			// height plus 4.
			int y = this.DisplayRectangle.Y;
			int tabIndex = 0;
			foreach (Control c in this.Controls) {
				c.SetBounds(0, y, this.ClientSize.Width, c.Height);
				c.TabIndex = tabIndex++;
				y += c.Height + 4;
			}

			base.OnLayout (levent);
		}

		void AddBox(EventComment cmt) {
			if (cmt == null)
				return;
			
			this.Changed();
			
			// New boxes go 4 px below the lowest existing bottom, or at 0 when the panel is empty.
			int y = 0;
			foreach (Control c in this.Controls)
				y = Math.Max(y, c.Bottom + 4);

			StickyNote box = new StickyNote();
			box.CloseClick += new EventHandler(OnNoteClose);
			box.BackColor = SystemColors.Info;
			box.ForeColor = SystemColors.InfoText;
			// The box is four text lines tall plus 15 px, so a 13 px font gives 67 px.
			box.Height = box.Font.Height * 4 + 15;
			box.SetBounds(0, y, this.ClientSize.Width, box.Font.Height * 4 + 15, BoundsSpecified.All);
			box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			box.TabIndex = this.Controls.Count + 1;
			box.Text = cmt.Comment;
			box.TextChanged += new EventHandler(OnNoteTextChanged);
			box.Leave += new EventHandler(newComment_Leave);
			box.Tag = cmt;
			box.ContextMenu = stickyMenu;
			this.Controls.Add(box);
		}

		void DisposeBox(StickyNote tb) {
			tb.Leave -= new EventHandler(newComment_Leave);
			tb.CloseClick -= new EventHandler(OnNoteClose);
			tb.Dispose();
		}

		void RemoveBox(StickyNote tb) {
			this.Changed();

			// Focus and position are read before the box is removed, because removal changes both.
			bool focused = tb.Focused;
			// Try to focus the next box after we're removed
			int index = this.Controls.IndexOf(tb);

			// Kill comment
			if (tb.Tag is EventComment)
				_Deleted.Add(tb.Tag);

			// Remove me
			this.Controls.Remove(tb);
			this.DisposeBox(tb);

			// Reset tab indicies
			for (int i = this.Controls.Count - 1; i >= 0; i--)
				this.Controls[i].TabIndex = i;
			
			// Focus me if I have it
			if (focused && this.Controls.Count > 0) {
				// If the last box was removed its index is now past the end, so focus wraps to the
				// first box: with 3 boxes, removing index 2 leaves 2 boxes and focuses
				// Controls[0].
				if (index >= this.Controls.Count)
					this.Controls[0].Focus();
				else
					this.Controls[index].Focus();
			}
		}
		
		private void newComment_Leave(object sender, EventArgs e) {
			StickyNote tb = sender as StickyNote;
			// Leaving an empty box removes it, which also queues its comment for deletion.
			if (tb.Text == "") {
				this.RemoveBox(tb);
			}
		}

		private void OnNoteTextChanged(object sender, EventArgs e) {
			this.Changed();
		}

		private void OnNoteClose(object sender, EventArgs e) {
			StickyNote sn = sender as StickyNote;
			if (sn != null)
				this.RemoveBox(sn);
		}
		
		void Changed() {
			// Turning the timer off and on restarts its countdown, so Save runs 500 ms after the
			// last change, not after the first.
			this.saveTimer.Enabled = false;
			this.saveTimer.Enabled = true;
		}

		void saveTimer_Tick(object sender, EventArgs e) {
			// The timer is stopped so each burst of changes leads to a single Save.
			this.saveTimer.Enabled = false;
			this.Save();
		}

		private void miDelete_Click(object sender, EventArgs e) {
			// SourceControl is the box the menu was opened on, and OnNoteClose ignores anything
			// that is not a StickyNote.
			this.OnNoteClose(this.stickyMenu.SourceControl, EventArgs.Empty);
		}
	}
}
