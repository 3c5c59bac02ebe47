/*
 * Shows a mail-compose form for a camera event, filled from the caller's values, and copies the
 * edited to, cc, subject and body back only when the result is OK. Send is enabled only while both
 * the to and cc boxes hold valid address lists. Each attachment row keeps its
 * CameraEventAttachment in Tag, so renaming a row changes that object in the caller's list,
 * whether the form is sent or cancelled.
 */
namespace Selrefen.Garrilin
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Selrefen.Images;
	using Selrefen.Controls;
	using Selrefen.Mail;

	public class SendMailForm : Selrefen.Controls.FormBase
	{
		private FastLabel fastLabel1;
		private TextBoxSample to;
		private TextBoxSample cc;
		private FastLabel fastLabel2;
		private FastLabel fastLabel3;
		private System.Windows.Forms.TextBox subject;
		private TextBoxSample body;
		private System.Windows.Forms.ListView attachments;
		private System.Windows.Forms.ImageList attachmentImages;
		private System.Windows.Forms.Button send;
		private System.Windows.Forms.Button cancel;
		private FastLabel attachmentLabel;
		private Selrefen.Controls.HelpManager help;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public SendMailForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			Icon = ImageManager.LoadIcon("Garrilin");
			attachmentImages.Images.Add(ImageManager.LoadImage("Camera-48"), Color.Transparent);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.fastLabel1 = new FastLabel();
			this.to = new TextBoxSample();
			this.cc = new TextBoxSample();
			this.fastLabel2 = new FastLabel();
			this.fastLabel3 = new FastLabel();
			this.subject = new System.Windows.Forms.TextBox();
			this.body = new TextBoxSample();
			this.attachmentLabel = new FastLabel();
			this.attachments = new System.Windows.Forms.ListView();
			this.attachmentImages = new System.Windows.Forms.ImageList(this.components);
			this.send = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// fastLabel1
			// 
			this.fastLabel1.AutoSize = true;
			this.fastLabel1.Location = new System.Drawing.Point(31, 9);
			this.fastLabel1.Name = "fastLabel1";
			this.fastLabel1.Size = new System.Drawing.Size(17, 17);
			this.fastLabel1.TabIndex = 0;
			this.fastLabel1.Text = "&To:";
			// 
			// to
			// 
			this.to.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.to.Location = new System.Drawing.Point(52, 8);
			this.to.Name = "to";
			this.to.SampleText = "Pat.Sample@mail.example; Sam.Sample@mail.example";
			this.to.Size = new System.Drawing.Size(555, 21);
			this.to.TabIndex = 1;
			this.to.Text = "";
			this.to.TextChanged += new System.EventHandler(this.to_TextChanged);
			// 
			// cc
			// 
			this.cc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cc.Location = new System.Drawing.Point(52, 37);
			this.cc.Name = "cc";
			this.cc.SampleText = "Alex.Sample@mail.example";
			this.cc.Size = new System.Drawing.Size(555, 21);
			this.cc.TabIndex = 3;
			this.cc.Text = "";
			this.cc.TextChanged += new System.EventHandler(this.cc_TextChanged);
			// 
			// fastLabel2
			// 
			this.fastLabel2.AutoSize = true;
			this.fastLabel2.Location = new System.Drawing.Point(30, 38);
			this.fastLabel2.Name = "fastLabel2";
			this.fastLabel2.Size = new System.Drawing.Size(18, 17);
			this.fastLabel2.TabIndex = 2;
			this.fastLabel2.Text = "&CC:";
			// 
			// fastLabel3
			// 
			this.fastLabel3.AutoSize = true;
			this.fastLabel3.Location = new System.Drawing.Point(8, 67);
			this.fastLabel3.Name = "fastLabel3";
			this.fastLabel3.Size = new System.Drawing.Size(40, 17);
			this.fastLabel3.TabIndex = 4;
			this.fastLabel3.Text = "&Subject:";
			// 
			// subject
			// 
			this.subject.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.subject.Location = new System.Drawing.Point(52, 66);
			this.subject.Name = "subject";
			this.subject.Size = new System.Drawing.Size(555, 21);
			this.subject.TabIndex = 5;
			this.subject.Text = "";
			// 
			// body
			// 
			this.body.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.body.Font = new System.Drawing.Font("Georgia", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.body.Location = new System.Drawing.Point(8, 95);
			this.body.Multiline = true;
			this.body.Name = "body";
			this.body.SampleText = "<Enter message here>";
			this.body.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.body.Size = new System.Drawing.Size(599, 256);
			this.body.TabIndex = 6;
			this.body.Text = "";
			this.body.Leave += new System.EventHandler(this.body_Leave);
			this.body.Enter += new System.EventHandler(this.body_Enter);
			// 
			// attachmentLabel
			// 
			this.attachmentLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.attachmentLabel.AutoSize = true;
			this.attachmentLabel.Location = new System.Drawing.Point(9, 353);
			this.attachmentLabel.Name = "attachmentLabel";
			this.attachmentLabel.Size = new System.Drawing.Size(65, 17);
			this.attachmentLabel.TabIndex = 7;
			this.attachmentLabel.Text = "Attachments:";
			// 
			// attachments
			// 
			this.attachments.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.attachments.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.attachments.LabelEdit = true;
			this.attachments.Location = new System.Drawing.Point(8, 372);
			this.attachments.Name = "attachments";
			this.attachments.Size = new System.Drawing.Size(599, 80);
			this.attachments.SmallImageList = this.attachmentImages;
			this.attachments.TabIndex = 8;
			this.attachments.TabStop = false;
			this.attachments.View = System.Windows.Forms.View.List;
			this.attachments.KeyDown += new System.Windows.Forms.KeyEventHandler(this.attachments_KeyDown);
			this.attachments.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.attachments_AfterLabelEdit);
			// 
			// attachmentImages
			// 
			this.attachmentImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.attachmentImages.ImageSize = new System.Drawing.Size(24, 24);
			this.attachmentImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// send
			// 
			this.send.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.send.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.send.Enabled = false;
			this.send.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.send.Location = new System.Drawing.Point(229, 460);
			this.send.Name = "send";
			this.send.TabIndex = 9;
			this.send.Text = "Send";
			// 
			// cancel
			// 
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(311, 460);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 10;
			this.cancel.Text = "Cancel";
			// 
			// SendMailForm
			// 
			this.AcceptButton = this.send;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(615, 491);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.send);
			this.Controls.Add(this.attachments);
			this.Controls.Add(this.attachmentLabel);
			this.Controls.Add(this.body);
			this.Controls.Add(this.fastLabel3);
			this.Controls.Add(this.subject);
			this.Controls.Add(this.fastLabel2);
			this.Controls.Add(this.cc);
			this.Controls.Add(this.to);
			this.Controls.Add(this.fastLabel1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.help.SetHelpUrl(this, "events.html#emailevent");
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SendMailForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Send email";
			this.Resize += new System.EventHandler(this.SendMailForm_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Centres the two buttons: with ClientSize.Width 615 and a 75-pixel send button, send.Left
		/// = 307 - 75 - 4 = 228 and cancel.Left = 228 + 75 + 8 = 311.
		/// </summary>
		private void SendMailForm_Resize(object sender, System.EventArgs e)
		{
			send.Left = ClientSize.Width/2 - send.Width - 4;
			cancel.Left = send.Right + 8;
		}

		public static DialogResult ShowDialog(ArrayList attachments, long totalSize, ref string toEmail, ref string ccEmail, ref string subject, ref string body)
		{
			using (SendMailForm dlg = new SendMailForm())
			{
				if (attachments == null || attachments.Count == 0)
				{
					dlg.attachmentLabel.Visible = false;
					dlg.attachments.Visible = false;
					// With no attachments, the body grows down to where the hidden list ended.
					dlg.body.Height = dlg.attachments.Bottom - dlg.body.Top;
				}
				else
				{
					dlg.attachments.Items.Clear();
					dlg.attachmentLabel.Text = 
						string.Format("Attachments: {0} {1} (select and type F2 to rename)", 
						Selrefen.Controls.ControlUtils.PluralText("{0} file{1},", attachments.Count), 
						Selrefen.Controls.ControlUtils.SizeText(totalSize));
					foreach (CameraEventAttachment attachment in attachments)
					{
						// Image index 0 is the camera icon added in the constructor.
						ListViewItem item = dlg.attachments.Items.Add(attachment.AttachmentName, 0);
						item.Tag = attachment;
					}
				}
				// Assigning these raises TextChanged when the text differs, which runs EnableSend
				// and sets Send's starting state.
				dlg.to.Text = toEmail;
				dlg.cc.Text = ccEmail;
				dlg.subject.Text = subject;
				dlg.body.Text = body;
				DialogResult outcome = dlg.ShowDialog();
				if (outcome == DialogResult.OK)
				{
					toEmail = dlg.to.Text;
					ccEmail = dlg.cc.Text;
					subject = dlg.subject.Text;
					body = dlg.body.Text;
				}
				return outcome;
			}
		}

		private void to_TextChanged(object sender, System.EventArgs e)
		{
			EnableSend();
		}

		private void cc_TextChanged(object sender, System.EventArgs e)
		{
			EnableSend();
		}

		private void EnableSend()
		{
			send.Enabled = Selrefen.Mail.Mail.IsValidAddressList(to.Text) && Selrefen.Mail.Mail.IsValidAddressList(cc.Text);
		}

		private void body_Enter(object sender, System.EventArgs e)
		{
			// Clearing AcceptButton lets Enter add a new line in the multiline body, not press
			// Send.
			AcceptButton = null;
		}

		private void body_Leave(object sender, System.EventArgs e)
		{
			AcceptButton = send;
		}

		private void attachments_AfterLabelEdit(object sender, System.Windows.Forms.LabelEditEventArgs e)
		{
			// A null label means the edit was cancelled, so the name stays as it was.
			if (e.Label == null)
				return;
			ListViewItem item = attachments.Items[e.Item];
			CameraEventAttachment attachment = (CameraEventAttachment) item.Tag;
			attachment.AttachmentName = e.Label;
		}

		private void attachments_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F2 && attachments.FocusedItem != null)
				attachments.FocusedItem.BeginEdit();
		}
	}
}
