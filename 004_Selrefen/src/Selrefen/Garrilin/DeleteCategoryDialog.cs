/*
 * Shows a modal confirmation for deleting an event category and lets the user either just delete
 * it or move its events to another category. Execute loads every cached EventTag except the one
 * being deleted, sorted, into an owner-drawn drop-down. After OK it returns the chosen tag through
 * reassignTo only when the reassign option is checked. The radio buttons and drop-down handlers
 * keep the two choices in step, tint the list by which one is active, and gate the OK button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Win32;

namespace Selrefen.Garrilin
{
	public class DeleteCategoryDialog : FormBase
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.Panel iconPanel;
		private System.Windows.Forms.ComboBox otherTags;
		private System.Windows.Forms.RadioButton justDelete;
		private System.Windows.Forms.RadioButton reassign;
		private Selrefen.Controls.HelpManager help;

		private System.ComponentModel.IContainer components;

		private Icon _Icon;
		/// <summary>
		/// The dialog creates this cache's NotFound bitmap itself, so Dispose frees it before the
		/// cache.
		/// </summary>
		private ImageCache _EventImages = new ImageCache();
		private Bitmap _Special;
        
		public DeleteCategoryDialog()
		{
			InitializeComponent();

			// The icon wraps a stock question-mark handle, which Dispose releases through
			// DeleteObject.
			_Icon = Icon.FromHandle(Win32.Api.LoadIcon( IntPtr.Zero, Win32.LoadIconValues.IDI_QUESTION ));
			_Special = Selrefen.Images.ImageManager.LoadImage( "star16" );

			_EventImages.ImageSize = new Size( 22, 22 );
			_EventImages.ResizeImages = true;

			Bitmap defaultImage = Selrefen.Images.ImageManager.LoadImage( "Garrilin-48" );
			// The 48-pixel default image is scaled down to the cache's 22x22 size.
			_EventImages.NotFound = new Bitmap( defaultImage, _EventImages.ImageSize );
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (_EventImages != null)
				{
					_EventImages.NotFound.Dispose();
					_EventImages.NotFound = null;
					_EventImages.Dispose();
					_EventImages = null;
				}
				if (_Icon != null)
				{
					Win32.Api.DeleteObject( _Icon.Handle );
					_Icon.Dispose();
					_Icon = null;
				}
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.justDelete = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.reassign = new System.Windows.Forms.RadioButton();
			this.otherTags = new System.Windows.Forms.ComboBox();
			this.iconPanel = new System.Windows.Forms.Panel();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// justDelete
			// 
			this.justDelete.Checked = true;
			this.justDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.justDelete.Location = new System.Drawing.Point(56, 38);
			this.justDelete.Name = "justDelete";
			this.justDelete.Size = new System.Drawing.Size(400, 21);
			this.justDelete.TabIndex = 2;
			this.justDelete.TabStop = true;
			this.justDelete.Text = "Just delete the category.";
			this.justDelete.CheckedChanged += new System.EventHandler(this.justDelete_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Location = new System.Drawing.Point(48, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(400, 30);
			this.label1.TabIndex = 1;
			this.label1.Text = "Deleting a category is an unrecoverable option. However, you can choose to move " +
				"events to another category.";
			// 
			// reassign
			// 
			this.reassign.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.reassign.Location = new System.Drawing.Point(56, 59);
			this.reassign.Name = "reassign";
			this.reassign.Size = new System.Drawing.Size(400, 21);
			this.reassign.TabIndex = 3;
			this.reassign.Text = "Associate any events with this category instead:";
			this.reassign.CheckedChanged += new System.EventHandler(this.reassign_CheckedChanged);
			// 
			// otherTags
			// 
			this.otherTags.BackColor = System.Drawing.SystemColors.Control;
			this.otherTags.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.otherTags.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.otherTags.ItemHeight = 24;
			this.otherTags.Location = new System.Drawing.Point(70, 82);
			this.otherTags.Name = "otherTags";
			this.otherTags.Size = new System.Drawing.Size(363, 30);
			this.otherTags.TabIndex = 4;
			this.otherTags.DropDown += new System.EventHandler(this.otherTags_DropDown);
			this.otherTags.SelectedIndexChanged += new System.EventHandler(this.otherTags_SelectedIndexChanged);
			this.otherTags.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.otherTags_DrawItem);
			// 
			// iconPanel
			// 
			this.iconPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.iconPanel.Location = new System.Drawing.Point(8, 8);
			this.iconPanel.Name = "iconPanel";
			this.iconPanel.Size = new System.Drawing.Size(40, 134);
			this.iconPanel.TabIndex = 0;
			this.iconPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.iconPanel_Paint);
			// 
			// ok
			// 
			this.ok.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point(149, 120);
			this.ok.Name = "ok";
			this.ok.TabIndex = 5;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(231, 120);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 6;
			this.cancel.Text = "Cancel";
			// 
			// DeleteCategoryDialog
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(456, 150);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.otherTags);
			this.Controls.Add(this.reassign);
			this.Controls.Add(this.justDelete);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.iconPanel);
			this.DockPadding.All = 8;
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl(this, "mcategory.html#categorydelete");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeleteCategoryDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Confirm Category Deletion";
			this.ResumeLayout(false);

		}
		#endregion

		private void iconPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Centers the icon in the panel; for example, a 32-pixel icon in the 40-pixel-wide
			// panel is drawn at x = 4.
			e.Graphics.DrawIcon( _Icon, (iconPanel.Width - _Icon.Width)/2,
				(iconPanel.Height - _Icon.Height)/2 );
		}

		public static DialogResult Execute( EventTag toDelete, out EventTag reassignTo )
		{
			using (DeleteCategoryDialog dialog = new DeleteCategoryDialog())
			{
				// Assigned first because an out parameter must be set on every path, including the
				// Cancel return.
				reassignTo = null;

				System.Collections.ArrayList allTags = ObjectCache.FindAll( typeof(EventTag) );
				allTags.Sort();

				foreach( EventTag tag in allTags )
				{
					// Reference comparison leaves out the category being deleted, so it can't be
					// picked as its own target.
					if (tag == toDelete)
						continue;
					dialog.otherTags.Items.Add( tag );
				}

				DialogResult result = dialog.ShowDialog();
				if (result == DialogResult.Cancel)
					return result;

				// Just delete leaves reassignTo null even if a tag is still selected in the list.
				if (dialog.reassign.Checked)
					reassignTo = dialog.otherTags.SelectedItem as EventTag;

				return result;
			}
		}

		private void otherTags_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			using (StringFormat stringFormat = new StringFormat(StringFormat.GenericTypographic))
			{
				using( Brush foregroundBrush = new SolidBrush( e.ForeColor ) )
				{
					stringFormat.LineAlignment = StringAlignment.Center;
					stringFormat.Alignment = StringAlignment.Near;

					using( Brush background = new SolidBrush( e.BackColor ) )
					{
						e.Graphics.FillRectangle( background, e.Bounds );
					}

					// Index -1 is drawn when no item is selected.
					if (e.Index < 0)
					{
						e.Graphics.DrawString( "No category selected", otherTags.Font, foregroundBrush, e.Bounds, stringFormat );
					}
					else
					{
						EventTag tag = otherTags.Items[e.Index] as EventTag;

						Bitmap image;
						if (tag.IsSpecial)
							image = _Special;
						else
							image = _EventImages[ tag.ImageFileName ];

						// With ItemHeight 24, a 22-pixel event image gives pad = (24 - 2 - 22) / 2
						// = 0 and left = 26. The 16-pixel star gives pad = 3 and left = 6 + 16 + 4
						// = 26, so the text lines up either way.
						int pad = (e.Bounds.Height - 2 - image.Height)/2;
						e.Graphics.DrawImage( image, 
							new Rectangle( e.Bounds.X + pad, e.Bounds.Top + pad, image.Width, image.Height ), 
							0, 0, image.Width, image.Height, GraphicsUnit.Pixel );

						int left = 2 * pad + image.Width + 4;

						e.Graphics.DrawString( tag.Description, otherTags.Font, foregroundBrush,			
							new RectangleF( e.Bounds.X + left, e.Bounds.Y, e.Bounds.Width - left, e.Bounds.Height ),
							stringFormat );
					}
				}
			}
		}

		private void UpdateOk()
		{
			// OK is allowed for a plain delete, or for a reassign only once a target tag is
			// chosen.
			ok.Enabled = justDelete.Checked || otherTags.SelectedIndex >= 0;
		}

		private void reassign_CheckedChanged(object sender, System.EventArgs e)
		{
			otherTags.BackColor = SystemColors.Window;
			UpdateOk();
		}

		private void otherTags_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Picking a tag implies the reassign choice, which in turn fires
			// reassign_CheckedChanged.
			reassign.Checked = true;
			UpdateOk();
		}

		private void justDelete_CheckedChanged(object sender, System.EventArgs e)
		{
			// The grey Control colour marks the list as inactive while the plain delete is chosen.
			otherTags.BackColor = SystemColors.Control;
		}

		private void otherTags_DropDown(object sender, System.EventArgs e)
		{
			otherTags.BackColor = SystemColors.Window;
			// Opening the list switches to reassign before anything is picked, so OK stays
			// disabled until a selection is made.
			reassign.Checked = true;
		}
	}
}
