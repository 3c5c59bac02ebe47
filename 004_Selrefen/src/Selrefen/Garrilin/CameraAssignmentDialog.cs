/*
 * Lets the user decide how a newly detected camera device is treated: ignored, monitored as a new
 * camera, or attached to a camera that is already configured. The static Execute fills the dialog
 * with the device name and the configured cameras that still have a monitorable device, preselects
 * a likely earlier match and shows the dialog modally. It then sets CanMonitor on the device and
 * passes the chosen camera back through an out parameter. The event handlers keep the radio
 * buttons, the list's background colour and the OK button in step, and the list entries are
 * owner-drawn with the camera bitmap.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Controls;
using Selrefen.Controls.Wizards;
using Selrefen.Images;
using Selrefen.ObjectData;
using Selrefen.Objects;

namespace Selrefen.Garrilin
{
	public class CameraAssignmentDialog : Selrefen.Controls.FormBase
	{
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.RadioButton reassign;
		private System.Windows.Forms.Panel iconPanel;
		private System.Windows.Forms.ComboBox cameraInfos;
		private System.Windows.Forms.RadioButton setupCamera;
		private System.Windows.Forms.RadioButton dontMonitor;
		private System.Windows.Forms.Label info;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox cameraName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button cancel;
		private Selrefen.Controls.HelpManager help;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Loaded once in the constructor; _Camera is drawn both in the side panel and beside each
		/// list entry.
		/// </summary>
		private Bitmap _Camera;
		private Bitmap _Mic;
		private Bitmap _NoMic;

		public CameraAssignmentDialog() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			_Camera = ImageManager.LoadImage("Camera-48");
			_Mic = ImageManager.LoadImage("Microphone");
			_NoMic = ImageManager.LoadImage("NoMicrophone");
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.ok = new System.Windows.Forms.Button();
			this.cameraInfos = new System.Windows.Forms.ComboBox();
			this.reassign = new System.Windows.Forms.RadioButton();
			this.setupCamera = new System.Windows.Forms.RadioButton();
			this.info = new System.Windows.Forms.Label();
			this.iconPanel = new System.Windows.Forms.Panel();
			this.dontMonitor = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.cameraName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cancel = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// ok
			// 
			this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point(149, 182);
			this.ok.Name = "ok";
			this.ok.TabIndex = 8;
			this.ok.Text = "OK";
			// 
			// cameraInfos
			// 
			this.cameraInfos.BackColor = System.Drawing.SystemColors.Control;
			this.cameraInfos.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cameraInfos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cameraInfos.Enabled = false;
			this.cameraInfos.ItemHeight = 24;
			this.cameraInfos.Location = new System.Drawing.Point(70, 144);
			this.cameraInfos.Name = "cameraInfos";
			this.cameraInfos.Size = new System.Drawing.Size(363, 30);
			this.cameraInfos.TabIndex = 7;
			this.cameraInfos.DropDown += new System.EventHandler(this.cameraInfos_DropDown);
			this.cameraInfos.SelectedIndexChanged += new System.EventHandler(this.cameraInfos_SelectedIndexChanged);
			this.cameraInfos.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cameraInfos_DrawItem);
			// 
			// reassign
			// 
			this.reassign.Enabled = false;
			this.reassign.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.reassign.Location = new System.Drawing.Point(56, 121);
			this.reassign.Name = "reassign";
			this.reassign.Size = new System.Drawing.Size(392, 21);
			this.reassign.TabIndex = 6;
			this.reassign.Text = "Garrilin has monitored this exact camera before. It was named:";
			this.reassign.CheckedChanged += new System.EventHandler(this.reassign_CheckedChanged);
			// 
			// setupCamera
			// 
			this.setupCamera.Checked = true;
			this.setupCamera.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.setupCamera.Location = new System.Drawing.Point(56, 100);
			this.setupCamera.Name = "setupCamera";
			this.setupCamera.Size = new System.Drawing.Size(392, 21);
			this.setupCamera.TabIndex = 5;
			this.setupCamera.TabStop = true;
			this.setupCamera.Text = "I\'d like to monitor events from this camera.";
			this.setupCamera.CheckedChanged += new System.EventHandler(this.setupCamera_CheckedChanged);
			// 
			// info
			// 
			this.info.AutoSize = true;
			this.info.Location = new System.Drawing.Point(48, 8);
			this.info.Name = "info";
			this.info.Size = new System.Drawing.Size(302, 17);
			this.info.TabIndex = 0;
			this.info.Text = "Congratulations on successfully installing your new camera.";
			// 
			// iconPanel
			// 
			this.iconPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.iconPanel.Location = new System.Drawing.Point(8, 8);
			this.iconPanel.Name = "iconPanel";
			this.iconPanel.Size = new System.Drawing.Size(40, 197);
			this.iconPanel.TabIndex = 10;
			this.iconPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.iconPanel_Paint);
			// 
			// dontMonitor
			// 
			this.dontMonitor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dontMonitor.Location = new System.Drawing.Point(56, 79);
			this.dontMonitor.Name = "dontMonitor";
			this.dontMonitor.Size = new System.Drawing.Size(392, 21);
			this.dontMonitor.TabIndex = 4;
			this.dontMonitor.Text = "Don\'t monitor events from this camera.";
			this.dontMonitor.CheckedChanged += new System.EventHandler(this.dontMonitor_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(48, 60);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(259, 17);
			this.label1.TabIndex = 3;
			this.label1.Text = "Please choose how Garrilin will treat this camera:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// cameraName
			// 
			this.cameraName.Location = new System.Drawing.Point(107, 27);
			this.cameraName.Name = "cameraName";
			this.cameraName.ReadOnly = true;
			this.cameraName.Size = new System.Drawing.Size(341, 21);
			this.cameraName.TabIndex = 2;
			this.cameraName.TabStop = false;
			this.cameraName.Text = "";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(48, 30);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(60, 17);
			this.label2.TabIndex = 1;
			this.label2.Text = "System ID:";
			// 
			// cancel
			// 
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.cancel.Location = new System.Drawing.Point(231, 182);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 9;
			this.cancel.Text = "Cancel";
			// 
			// CameraAssignmentDialog
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(456, 213);
			this.Controls.Add(this.cameraName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.cameraInfos);
			this.Controls.Add(this.info);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Controls.Add(this.reassign);
			this.Controls.Add(this.setupCamera);
			this.Controls.Add(this.iconPanel);
			this.Controls.Add(this.dontMonitor);
			this.DockPadding.All = 8;
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl(this, "intro1.html");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CameraAssignmentDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "New Camera Detected";
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Returns Abort for a null device or for any exception, and assignTo stays null unless the
		/// reassign option was chosen.
		/// </summary>
		public static DialogResult Execute(CameraDevice toAssign, out CameraInformation assignTo) {
			assignTo = null;
			// Counts the stages already passed so the log entry shows where a failure happened; an
			// exception thrown inside ShowDialog is logged as step 9.
			int step = 0;
			try {
				if (toAssign == null) return DialogResult.Abort;
				using (CameraAssignmentDialog dlg = new CameraAssignmentDialog()) {
					step++;
					dlg.cameraName.Text = toAssign.DisplayName;
					step++;
					ArrayList cameraInfos = ObjectCache.FindAll(typeof(CameraInformation));
					step++;
					cameraInfos.Sort();
					// Walks backwards so that RemoveAt does not shift entries not yet visited; a
					// camera is kept only if at least one of its devices can be monitored, so a
					// camera with no devices is dropped.
					for (int i = cameraInfos.Count - 1; i >= 0; i--) {
						bool remove = true;
						foreach (CameraDevice dev in ((CameraInformation)cameraInfos[i]).CameraDevices) {
							if (dev.CanMonitor) {
								remove = false;
								break;
							}
						}
						if (remove) {
							cameraInfos.RemoveAt(i);
						}
					}
					step++;
					// The device's own camera is used when it has one; the description search
					// below runs only while no match is known.
					CameraInformation foundPrevious = toAssign.Camera;
					step++;
					dlg.reassign.Enabled = cameraInfos.Count > 0;
					step++;
					dlg.cameraInfos.Enabled = cameraInfos.Count > 0;
					step++;
					// The first camera in sorted order that owns a disconnected device with the
					// same Description becomes the match; every camera is added to the list either
					// way.
					foreach (CameraInformation cameraInfo in cameraInfos) {
						if (foundPrevious == null) {
							foreach (CameraDevice device in cameraInfo.CameraDevices) {
								if (device.Description == toAssign.Description && !device.IsConnected) {
									foundPrevious = cameraInfo;
									break;
								}
							}
						}
						dlg.cameraInfos.Items.Add(cameraInfo);
					}
					step++;
					// When the match is one of the list items, selecting it raises
					// SelectedIndexChanged, which checks the reassign option before the dialog
					// opens.
					if (foundPrevious != null) {
						dlg.cameraInfos.BackColor = SystemColors.Window;
						dlg.cameraInfos.SelectedItem = foundPrevious;
					} else {
						dlg.cameraInfos.BackColor = SystemColors.Control;
						dlg.cameraInfos.SelectedIndex = -1;
					}
					step++;
					DialogResult res = dlg.ShowDialog();
					step++;
					// Cancel leaves the device unmonitored and assigns no camera.
					if (res == DialogResult.Cancel) {
						toAssign.CanMonitor = false;
						return res;
					}
					step++;
					// Reassigning always enables monitoring; otherwise monitoring follows the
					// setup option and is off when "don't monitor" was chosen.
					if (dlg.reassign.Checked) {
						assignTo = dlg.cameraInfos.SelectedItem as CameraInformation;
						toAssign.CanMonitor = true;
					} else {
						toAssign.CanMonitor = dlg.setupCamera.Checked;
					}
					step++;
					return res;
				}
			} catch (Exception ex) {
				Common.GlobalExceptionHandler.LogException(string.Format("Camera assignment failed at step {0}.", step), ex, false);
				return DialogResult.Abort;
			}
		}



		/// <summary>
		/// Scales the bitmap to the panel width, keeps its aspect ratio and centres it vertically;
		/// a 48x48 image in the 40x197 panel is drawn 40x40 at y = (197 - 40) / 2 = 78.
		/// </summary>
		private void iconPanel_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
			int w = iconPanel.Width;
			int h = w * _Camera.Height / _Camera.Width;
			e.Graphics.DrawImage(
				_Camera,
				new Rectangle((iconPanel.Width - w) / 2, (iconPanel.Height - h) / 2, w, h),
				0, 0, _Camera.Width, _Camera.Height,
				GraphicsUnit.Pixel);
		}




		private void cameraInfos_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e) {
			using (StringFormat BlackText = new StringFormat(StringFormat.GenericTypographic)) {
				using (Brush ForeColor = new SolidBrush(e.ForeColor)) {
					BlackText.LineAlignment = StringAlignment.Center;
					BlackText.Alignment = StringAlignment.Near;

					using (Brush BackColor = new SolidBrush(e.BackColor)) {
						e.Graphics.FillRectangle(BackColor, e.Bounds);
					}
					// An index of -1 is the closed box with nothing selected; a disabled box means
					// the list is empty.
					if (e.Index < 0) {
						if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled) {
							using (Brush DarkText = new SolidBrush(SystemColors.ControlDark)) {
								e.Graphics.DrawString(
									"No cameras configured",
									cameraInfos.Font, DarkText, e.Bounds, BlackText);
							}
						} else {
							e.Graphics.DrawString(
								"No camera selected",
								cameraInfos.Font, ForeColor, e.Bounds, BlackText);
						}
					} else {
						CameraInformation cameraInfo = cameraInfos.Items[e.Index] as CameraInformation;

						Bitmap icon = _Camera;
						// With the item height of 24 and a square icon, h = 20, w = 20 and space =
						// (24 - 2 - 20) / 2 = 1, so the name starts at s = 2 + 20 + 4 = 26 pixels.
						int h = e.Bounds.Height - 4;
						int w = h * icon.Width / icon.Height;
						int space = (e.Bounds.Height - 2 - h) / 2;
						e.Graphics.DrawImage(
							icon,
							new Rectangle(e.Bounds.X + space, e.Bounds.Top + space, w, h),
							0, 0, icon.Width, icon.Height,
							GraphicsUnit.Pixel);

						int s = 2 * space + w + 4;
						e.Graphics.DrawString(
							cameraInfo.Name,
							cameraInfos.Font, ForeColor,
							new RectangleF(e.Bounds.X + s, e.Bounds.Y, e.Bounds.Width - s, e.Bounds.Height),
							BlackText);
					}
				}
			}
		}

		/// <summary>
		/// Opening the list counts as choosing to reassign.
		/// </summary>
		private void cameraInfos_DropDown(object sender, System.EventArgs e) {
			cameraInfos.BackColor = SystemColors.Window;
			reassign.Checked = true;
		}

		/// <summary>
		/// OK is enabled when the setup or don't-monitor option is checked or a camera is selected in the list.
		/// </summary>
		private void UpdateOk() {
			ok.Enabled = (setupCamera.Checked || dontMonitor.Checked || cameraInfos.SelectedIndex >= 0);
		}

		private void reassign_CheckedChanged(object sender, System.EventArgs e) {
			cameraInfos.BackColor = SystemColors.Window;
			UpdateOk();
		}

		private void setupCamera_CheckedChanged(object sender, System.EventArgs e) {
			cameraInfos.BackColor = SystemColors.Control;
		}

		private void dontMonitor_CheckedChanged(object sender, System.EventArgs e) {
			cameraInfos.BackColor = SystemColors.Control;
			UpdateOk();
		}

		/// <summary>
		/// Picking any item also selects the reassign option.
		/// </summary>
		private void cameraInfos_SelectedIndexChanged(object sender, System.EventArgs e) {
			reassign.Checked = true;
			UpdateOk();
		}


	}
}
