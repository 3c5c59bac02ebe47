/*
 * Shows a modal About box. InitializeComponent builds the layout from nested docked panels, and
 * the constructor then loads the banner and logo bitmaps into the two image boxes. The static
 * ShowAbout method creates a fresh instance, fills in the version, install date and registration
 * labels, shows it modally and disposes it when it closes.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Selrefen.Controls;
using Selrefen.Images;

namespace Selrefen.Garrilin
{
    public class AboutDialog : FormBase
    {
        private FastPanel fastPanel1;
		private FastLabel product;
		private Label version;
		private FastPanel fastPanel2;
		private GelButton ok;
		private FastPanel fastPanel3;
		private Label releaseDate;
		private FastPanel fastPanel4;
		private FastPanel fastPanel5;
		private FastPanel fastPanel6;
		private FastLabel fastLabel2;
		private FastPanel fastPanel7;
		private FastPanel fastPanel8;
		private FastLabel fastLabel5;
		private FastPanel fastPanel9;
		private FastLabel fastLabel7;
		private FastLabel name;
		private FastLabel email;
		private FastLabel license;
		private FastPanel fastPanel10;
		private FastPanel fastPanel11;
		private LinkLabel selrefenLink;
		private FastImageBox garrilin;
		private FastImageBox logo;
		private FastPanel fastPanel12;
		private FastPanel fastPanel13;
        private HintManager tips;
        private HelpManager help;
        private IContainer components;

        static string VersionFormat = "Version: {0}.{1}.{2}{3}";

        private Bitmap _Logo;
        private Bitmap _Company;


        public AboutDialog()
        {
            InitializeComponent();

            // Must run after InitializeComponent, which sets both image boxes' Image to null and
            // would otherwise replace these bitmaps.
            _Logo = ImageManager.LoadImage("GarrilinBanner");
            _Company = ImageManager.LoadImage("SelrefenLogo");

            logo.Image = _Company;
            garrilin.Image = _Logo;
        }

        protected override void Dispose(bool disposing)
        {
            // The components container owns the hint and help managers, so disposing it releases
            // them.
            if (disposing && components != null) 
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.garrilin = new FastImageBox();
            this.fastPanel1 = new FastPanel();
            this.fastPanel10 = new FastPanel();
            this.fastPanel7 = new FastPanel();
            this.name = new FastLabel();
            this.fastLabel2 = new FastLabel();
            this.fastPanel8 = new FastPanel();
            this.email = new FastLabel();
            this.fastLabel5 = new FastLabel();
            this.fastPanel9 = new FastPanel();
            this.license = new FastLabel();
            this.fastLabel7 = new FastLabel();
            this.fastPanel12 = new FastPanel();
            this.fastPanel13 = new FastPanel();
            this.fastPanel11 = new FastPanel();
            this.logo = new FastImageBox();
            this.fastPanel6 = new FastPanel();
            this.ok = new GelButton();
            this.fastPanel4 = new FastPanel();
            this.fastPanel5 = new FastPanel();
            this.fastPanel2 = new FastPanel();
            this.fastPanel3 = new FastPanel();
            this.selrefenLink = new System.Windows.Forms.LinkLabel();
            this.releaseDate = new Label();
            this.version = new Label();
            this.product = new FastLabel();
            this.tips = new Selrefen.Controls.HintManager(this.components);
            this.help = new Selrefen.Controls.HelpManager(this.components);
            this.fastPanel1.SuspendLayout();
            this.fastPanel10.SuspendLayout();
            this.fastPanel7.SuspendLayout();
            this.fastPanel8.SuspendLayout();
            this.fastPanel9.SuspendLayout();
            this.fastPanel12.SuspendLayout();
            this.fastPanel11.SuspendLayout();
            this.fastPanel6.SuspendLayout();
            this.fastPanel4.SuspendLayout();
            this.fastPanel2.SuspendLayout();
            this.fastPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // garrilin
            // 
            this.garrilin.Cursor = System.Windows.Forms.Cursors.Hand;
            this.garrilin.Dock = System.Windows.Forms.DockStyle.Left;
            this.help.SetHelpUrl(this.garrilin, "release.html");
            this.tips.SetHint(this.garrilin, "Click to visit the Garrilin website");
            this.garrilin.Image = null;
            this.garrilin.ImageSize = new System.Drawing.Size(0, 0);
            this.garrilin.Location = new System.Drawing.Point(0, 0);
            this.garrilin.Name = "garrilin";
            this.garrilin.Size = new System.Drawing.Size(173, 84);
            // 
            // fastPanel1
            // 
            this.fastPanel1.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
            this.fastPanel1.Controls.Add(this.fastPanel10);
            this.fastPanel1.Controls.Add(this.fastPanel12);
            this.fastPanel1.Controls.Add(this.fastPanel11);
            this.fastPanel1.Controls.Add(this.fastPanel6);
            this.fastPanel1.Controls.Add(this.fastPanel4);
            this.fastPanel1.Controls.Add(this.fastPanel2);
            this.fastPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fastPanel1.FirstColor = System.Drawing.Color.FromArgb(((byte)(192)), ((byte)(255)), ((byte)(192)));
            this.fastPanel1.Location = new System.Drawing.Point(0, 0);
            this.fastPanel1.Name = "fastPanel1";
            this.fastPanel1.Padding = new System.Windows.Forms.Padding(16, 16, 16, 8);
            this.fastPanel1.SecondColor = System.Drawing.Color.White;
            this.fastPanel1.Size = new System.Drawing.Size(394, 282);
            this.fastPanel1.TabIndex = 0;
            // 
            // fastPanel10
            // 
            this.fastPanel10.Controls.Add(this.fastPanel7);
            this.fastPanel10.Controls.Add(this.fastPanel8);
            this.fastPanel10.Controls.Add(this.fastPanel9);
            this.fastPanel10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fastPanel10.Location = new System.Drawing.Point(16, 190);
            this.fastPanel10.Name = "fastPanel10";
            this.fastPanel10.Size = new System.Drawing.Size(362, 54);
            this.fastPanel10.TabIndex = 4;
            // 
            // fastPanel7
            // 
            this.fastPanel7.Controls.Add(this.name);
            this.fastPanel7.Controls.Add(this.fastLabel2);
            this.fastPanel7.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.fastPanel7, "registration.html");
            this.fastPanel7.Location = new System.Drawing.Point(0, 34);
            this.fastPanel7.Name = "fastPanel7";
            this.fastPanel7.Size = new System.Drawing.Size(362, 17);
            this.fastPanel7.TabIndex = 2;
            // 
            // name
            // 
            this.name.Dock = System.Windows.Forms.DockStyle.Fill;
            this.name.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.name.Location = new System.Drawing.Point(84, 0);
            this.name.Name = "name";
            this.name.Size = new System.Drawing.Size(278, 17);
            this.name.TabIndex = 1;
            this.name.Text = "Unregistered";
            // 
            // fastLabel2
            // 
            this.fastLabel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastLabel2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fastLabel2.Location = new System.Drawing.Point(0, 0);
            this.fastLabel2.Name = "fastLabel2";
            this.fastLabel2.Size = new System.Drawing.Size(84, 17);
            this.fastLabel2.TabIndex = 0;
            this.fastLabel2.Text = "Registered to: ";
            // 
            // fastPanel8
            // 
            this.fastPanel8.Controls.Add(this.email);
            this.fastPanel8.Controls.Add(this.fastLabel5);
            this.fastPanel8.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.fastPanel8, "registration.html");
            this.fastPanel8.Location = new System.Drawing.Point(0, 17);
            this.fastPanel8.Name = "fastPanel8";
            this.fastPanel8.Size = new System.Drawing.Size(362, 17);
            this.fastPanel8.TabIndex = 1;
            // 
            // email
            // 
            this.email.Dock = System.Windows.Forms.DockStyle.Fill;
            this.email.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.email.Location = new System.Drawing.Point(84, 0);
            this.email.Name = "email";
            this.email.Size = new System.Drawing.Size(278, 17);
            this.email.TabIndex = 1;
            this.email.Text = "Unregistered";
            // 
            // fastLabel5
            // 
            this.fastLabel5.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastLabel5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fastLabel5.Location = new System.Drawing.Point(0, 0);
            this.fastLabel5.Name = "fastLabel5";
            this.fastLabel5.Size = new System.Drawing.Size(84, 17);
            this.fastLabel5.TabIndex = 0;
            this.fastLabel5.Text = "Email: ";
            // 
            // fastPanel9
            // 
            this.fastPanel9.Controls.Add(this.license);
            this.fastPanel9.Controls.Add(this.fastLabel7);
            this.fastPanel9.Dock = System.Windows.Forms.DockStyle.Top;
            this.help.SetHelpUrl(this.fastPanel9, "registration.html");
            this.fastPanel9.Location = new System.Drawing.Point(0, 0);
            this.fastPanel9.Name = "fastPanel9";
            this.fastPanel9.Size = new System.Drawing.Size(362, 17);
            this.fastPanel9.TabIndex = 0;
            // 
            // license
            // 
            this.license.Dock = System.Windows.Forms.DockStyle.Fill;
            this.license.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.license.Location = new System.Drawing.Point(84, 0);
            this.license.Name = "license";
            this.license.Size = new System.Drawing.Size(278, 17);
            this.license.TabIndex = 1;
            this.license.Text = "Unregistered";
            // 
            // fastLabel7
            // 
            this.fastLabel7.Dock = System.Windows.Forms.DockStyle.Left;
            this.fastLabel7.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.fastLabel7.Location = new System.Drawing.Point(0, 0);
            this.fastLabel7.Name = "fastLabel7";
            this.fastLabel7.Size = new System.Drawing.Size(84, 17);
            this.fastLabel7.TabIndex = 0;
            this.fastLabel7.Text = "License Key: ";
            // 
            // fastPanel12
            // 
            this.fastPanel12.Controls.Add(this.fastPanel13);
            this.fastPanel12.Dock = System.Windows.Forms.DockStyle.Top;
            this.fastPanel12.Location = new System.Drawing.Point(16, 170);
            this.fastPanel12.Name = "fastPanel12";
            this.fastPanel12.Padding = new System.Windows.Forms.Padding(0, 8, 0, 8);
            this.fastPanel12.Size = new System.Drawing.Size(362, 20);
            this.fastPanel12.TabIndex = 3;
            // 
            // fastPanel13
            // 
            this.fastPanel13.BackColor = System.Drawing.Color.LightGreen;
            this.fastPanel13.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
            this.fastPanel13.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.fastPanel13.Location = new System.Drawing.Point(0, 8);
            this.fastPanel13.Name = "fastPanel13";
            this.fastPanel13.Size = new System.Drawing.Size(362, 4);
            this.fastPanel13.TabIndex = 0;
            this.fastPanel13.UseBackColor = true;
            // 
            // fastPanel11
            // 
            this.fastPanel11.Controls.Add(this.logo);
            this.fastPanel11.Dock = System.Windows.Forms.DockStyle.Top;
            this.fastPanel11.Location = new System.Drawing.Point(16, 120);
            this.fastPanel11.Name = "fastPanel11";
            this.fastPanel11.Size = new System.Drawing.Size(362, 50);
            this.fastPanel11.TabIndex = 2;
            // 
            // logo
            // 
            this.logo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.logo.Dock = System.Windows.Forms.DockStyle.Left;
            this.tips.SetHint(this.logo, "Click to visit the Selrefen website");
            this.logo.Image = null;
            this.logo.ImageSize = new System.Drawing.Size(0, 0);
            this.logo.Location = new System.Drawing.Point(0, 0);
            this.logo.Name = "logo";
            this.logo.Size = new System.Drawing.Size(181, 50);
            // 
            // fastPanel6
            // 
            this.fastPanel6.Controls.Add(this.ok);
            this.fastPanel6.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.fastPanel6.Location = new System.Drawing.Point(16, 244);
            this.fastPanel6.Name = "fastPanel6";
            this.fastPanel6.Padding = new System.Windows.Forms.Padding(0, 8, 0, 8);
            this.fastPanel6.Size = new System.Drawing.Size(362, 30);
            this.fastPanel6.TabIndex = 5;
            // 
            // ok
            // 
            this.ok.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.ok.Location = new System.Drawing.Point(145, 7);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 0;
            this.ok.Text = "OK";
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // fastPanel4
            // 
            this.fastPanel4.Controls.Add(this.fastPanel5);
            this.fastPanel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.fastPanel4.Location = new System.Drawing.Point(16, 100);
            this.fastPanel4.Name = "fastPanel4";
            this.fastPanel4.Padding = new System.Windows.Forms.Padding(0, 8, 0, 8);
            this.fastPanel4.Size = new System.Drawing.Size(362, 20);
            this.fastPanel4.TabIndex = 1;
            // 
            // fastPanel5
            // 
            this.fastPanel5.BackColor = System.Drawing.Color.LightGreen;
            this.fastPanel5.BackgroundMode = Selrefen.Controls.BackgroundMode.Gradient;
            this.fastPanel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.fastPanel5.Location = new System.Drawing.Point(0, 8);
            this.fastPanel5.Name = "fastPanel5";
            this.fastPanel5.Size = new System.Drawing.Size(362, 4);
            this.fastPanel5.TabIndex = 0;
            this.fastPanel5.UseBackColor = true;
            // 
            // fastPanel2
            // 
            this.fastPanel2.Controls.Add(this.fastPanel3);
            this.fastPanel2.Controls.Add(this.garrilin);
            this.fastPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.fastPanel2.Location = new System.Drawing.Point(16, 16);
            this.fastPanel2.Name = "fastPanel2";
            this.fastPanel2.Size = new System.Drawing.Size(362, 84);
            this.fastPanel2.TabIndex = 0;
            // 
            // fastPanel3
            // 
            this.fastPanel3.Controls.Add(this.selrefenLink);
            this.fastPanel3.Controls.Add(this.releaseDate);
            this.fastPanel3.Controls.Add(this.version);
            this.fastPanel3.Controls.Add(this.product);
            this.fastPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fastPanel3.Location = new System.Drawing.Point(173, 0);
            this.fastPanel3.Name = "fastPanel3";
            this.fastPanel3.Padding = new System.Windows.Forms.Padding(8, 0, 0, 0);
            this.fastPanel3.Size = new System.Drawing.Size(189, 84);
            this.fastPanel3.TabIndex = 3;
            // 
            // selrefenLink
            // 
            this.selrefenLink.AutoSize = true;
            this.selrefenLink.BackColor = System.Drawing.Color.Transparent;
            this.selrefenLink.Dock = System.Windows.Forms.DockStyle.Top;
            this.selrefenLink.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tips.SetHint(this.selrefenLink, "Click to visit the Selrefen website");
            this.selrefenLink.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
            this.selrefenLink.Location = new System.Drawing.Point(8, 52);
            this.selrefenLink.Name = "selrefenLink";
            this.selrefenLink.Size = new System.Drawing.Size(184, 13);
            this.selrefenLink.TabIndex = 3;
            this.selrefenLink.Text = "Copyright ©2004-12 Selrefen, LLC";
            this.selrefenLink.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // releaseDate
            // 
            this.releaseDate.AutoSize = true;
            this.releaseDate.BackColor = System.Drawing.Color.Transparent;
            this.releaseDate.Dock = System.Windows.Forms.DockStyle.Top;
            this.releaseDate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.help.SetHelpUrl(this.releaseDate, "release.html");
            this.releaseDate.Location = new System.Drawing.Point(8, 39);
            this.releaseDate.Name = "releaseDate";
            this.releaseDate.Size = new System.Drawing.Size(141, 13);
            this.releaseDate.TabIndex = 2;
            this.releaseDate.Text = "Installed on: 4/15/2005";
            this.releaseDate.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // version
            // 
            this.version.AutoSize = true;
            this.version.BackColor = System.Drawing.Color.Transparent;
            this.version.Dock = System.Windows.Forms.DockStyle.Top;
            this.version.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.help.SetHelpUrl(this.version, "release.html");
            this.version.Location = new System.Drawing.Point(8, 26);
            this.version.Name = "version";
            this.version.Size = new System.Drawing.Size(82, 13);
            this.version.TabIndex = 1;
            this.version.Text = "Version: 1.0.0";
            this.version.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // product
            // 
            this.product.Dock = System.Windows.Forms.DockStyle.Top;
            this.product.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.help.SetHelpUrl(this.product, "release.html");
            this.product.Location = new System.Drawing.Point(8, 0);
            this.product.Name = "product";
            this.product.Size = new System.Drawing.Size(181, 26);
            this.product.TabIndex = 0;
            this.product.Text = "Garrilin™";
            // 
            // AboutDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(394, 282);
            this.Controls.Add(this.fastPanel1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.help.SetHelpUrl(this, "toolbar.html#about");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "About Garrilin";
            this.fastPanel1.ResumeLayout(false);
            this.fastPanel10.ResumeLayout(false);
            this.fastPanel7.ResumeLayout(false);
            this.fastPanel8.ResumeLayout(false);
            this.fastPanel9.ResumeLayout(false);
            this.fastPanel12.ResumeLayout(false);
            this.fastPanel11.ResumeLayout(false);
            this.fastPanel6.ResumeLayout(false);
            this.fastPanel4.ResumeLayout(false);
            this.fastPanel2.ResumeLayout(false);
            this.fastPanel3.ResumeLayout(false);
            this.fastPanel3.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

		private void ok_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult on a modal form closes it and makes ShowDialog return OK.
			this.DialogResult = DialogResult.OK;
		}

        private void license_Click(object sender, System.EventArgs e)
        {
            string userName,email,regKey;
            if (RegistrationDialog.Execute() == DialogResult.OK && RegistrationDialog.GetRegistrationInfo(out userName, out email, out regKey))
            {
                this.name.Text = userName;
                this.email.Text = email;
                this.license.Text = regKey;
                this.license.Click -= new EventHandler(license_Click);
            }
        }

        /// <summary>
        /// Displays this dialog
        /// </summary>
        public static void ShowAbout()
        {
            using(AboutDialog about = new AboutDialog())
            {
                Version v = Preferences.GarrilinVersion;
                about.version.Text = string.Format(VersionFormat, v.Major, v.Minor, v.Build, "", v.Revision);

                string installPath = Preferences.GarrilinExePath;
                FileInfo exe = new FileInfo(installPath);
                if (exe != null)
                {
                    // Uses only the date part of the program file's last write time, formatted as
                    // the current culture's short date.
                    about.releaseDate.Text = string.Format("Installed on: {0}", exe.LastWriteTime.Date.ToShortDateString());
                }

                string userName,email,regKey;
                // When this returns false, the three labels keep the designer text "Unregistered".
                if (RegistrationDialog.GetRegistrationInfo(out userName, out email, out regKey))
                {
                    about.name.Text = userName;
                    about.email.Text = email;
                    about.license.Text = regKey;
                }
                else
                {
                    about.tips.SetHint(about.license, "Click to register Garrilin");
                    about.license.Click += new EventHandler(about.license_Click);
                }

                about.ShowDialog();
            }
        }
    }
}
