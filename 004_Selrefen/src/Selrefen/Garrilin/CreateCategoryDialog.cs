/*
 * Shows a modal dialog that asks for a category name and a picture. Built-in pictures carry a
 * suggested name, and user-added pictures are stored in preferences. Each name change is sent to
 * ValidateText subscribers, whose answer enables OK and sets the hint. Picking a picture fills in
 * its suggested name only until the name has been typed or supplied. The static ShowDialog sets up
 * this state in order and returns the name and file only on OK.
 */
namespace Selrefen.Garrilin 
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Selrefen.Common;
	using Selrefen.Controls;

	/// <summary>
	/// Dialog for creating or editing a category and choosing its picture.
	/// </summary>
	public class CreateCategoryDialog : FormBase
	{
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Label label2;
		private TextBoxSample category;
		private Selrefen.Controls.HintManager hints;
		private Selrefen.Controls.ImageSelector imageSelector1;
		private System.Windows.Forms.Label nameLabel;
		private Selrefen.Controls.HelpManager help;
        /// <summary>Required designer variable.</summary>
		private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// Class constructor
        /// </summary>
		public CreateCategoryDialog()
		{
            // Required for Windows Form Designer support
			InitializeComponent();
			
			// adding images
			AddResourceImage("Garrilin-48",null);
			// The tag text becomes the suggested category name when this picture is selected, so
			// picking Dog on an untouched name fills in "Pets".
			AddResourceImage("Dog","Pets");
			AddResourceImage("Cat","Pets");
			AddResourceImage("Doorbell","Guests");
			AddResourceImage("Balloon","Parties");
			AddResourceImage("Baby","Nursery");
			AddResourceImage("SchoolBus","School");
			AddResourceImage("Burglar","Suspicious");
			AddResourceImage("CoffeeCup","Break Time");
			AddResourceImage("Car","Cars");
			AddResourceImage("Checkmark","Expected");
			AddResourceImage("CashRegister","Sales");
			AddResourceImage("Pedestrian","People");
			AddResourceImage("SprayCan","Vandalism");
			AddResourceImage("Bird","Nature");
			AddResourceImage("Package","Delivery");

			// User-added pictures are appended by file name after the built-in ones, so index 0 is
			// always the built-in default picture.
			foreach (string s in Preferences.PreferencesMain.CategoryImages) {
				this.imageSelector1.Items.Add(s);
			}
		}
		
		private void AddResourceImage(string resourceName, string text) {
			ImageItem item = ImageItem.FromResource(resourceName);
			item.Tag = text;
			this.imageSelector1.Items.Add(item);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null)
					components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cancel = new System.Windows.Forms.Button();
			this.ok = new System.Windows.Forms.Button();
			this.nameLabel = new System.Windows.Forms.Label();
			this.category = new Selrefen.Controls.TextBoxSample();
			this.label2 = new System.Windows.Forms.Label();
			this.hints = new Selrefen.Controls.HintManager(this.components);
			this.imageSelector1 = new Selrefen.Controls.ImageSelector();
			this.help = new Selrefen.Controls.HelpManager(this.components);
			this.SuspendLayout();
			// 
			// cancel
			// 
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(125, 125);
			this.cancel.Name = "cancel";
			this.cancel.TabIndex = 5;
			this.cancel.Text = "Cancel";
			// 
			// ok
			// 
			this.ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point(43, 125);
			this.ok.Name = "ok";
			this.ok.TabIndex = 4;
			this.ok.Text = "OK";
			// 
			// nameLabel
			// 
			this.nameLabel.AutoSize = true;
			this.nameLabel.Location = new System.Drawing.Point(8, 8);
			this.nameLabel.Name = "nameLabel";
			this.nameLabel.Size = new System.Drawing.Size(153, 17);
			this.nameLabel.TabIndex = 0;
			this.nameLabel.Text = "Create a new category called:";
			// 
			// category
			// 
			this.category.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.hints.SetHint(this.category, "Enter a category name here");
			this.category.Location = new System.Drawing.Point(8, 25);
			this.category.Name = "category";
			this.category.SampleText = "My Category";
			this.category.Size = new System.Drawing.Size(227, 21);
			this.category.TabIndex = 1;
			this.category.Text = "";
			this.category.TextChanged += new System.EventHandler(this.category_TextChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(8, 53);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(169, 17);
			this.label2.TabIndex = 2;
			this.label2.Text = "Use this picture for the category:";
			// 
			// imageSelector1
			// 
			this.imageSelector1.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.imageSelector1.Location = new System.Drawing.Point(65, 70);
			this.imageSelector1.Name = "imageSelector1";
			this.imageSelector1.Size = new System.Drawing.Size(90, 48);
			this.imageSelector1.TabIndex = 3;
			this.imageSelector1.ImageRemoved += new Selrefen.Controls.ImageItemEventHandler(this.imageSelector1_ImageRemoved);
			this.imageSelector1.SelectedChanged += new System.EventHandler(this.imageSelector1_SelectedChanged);
			this.imageSelector1.ImageAdded += new Selrefen.Controls.ImageItemEventHandler(this.imageSelector1_ImageAdded);
			// 
			// CreateCategoryDialog
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(243, 156);
			this.Controls.Add(this.imageSelector1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.category);
			this.Controls.Add(this.nameLabel);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.ok);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.HelpButton = true;
			this.help.SetHelpUrl(this, "mcategory.html#categorycreate");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateCategoryDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Create New Category";
			this.ResumeLayout(false);
		}
		#endregion


		/// <summary>
		/// True while code, not the user, sets the name text, so that change is not counted as an
		/// edit.
		/// </summary>
		private bool _UpdatingText = false;
		/// <summary>
		/// Once true, picture selection no longer overwrites the name with the picture's
		/// suggestion.
		/// </summary>
		private bool _TextChanged;
		public static DialogResult ShowDialog(ref string categoryName,
											  ref string imageFileName,
											  TextChangingEventHandler onValidateText,
											  bool creating,
											  object state) 
		{
			using (CreateCategoryDialog dlg = new CreateCategoryDialog()) {
				dlg._State = state;
				dlg._UpdatingText = true;
				if (creating == false) {
					dlg.nameLabel.Text = "Category name:";
					dlg.Text = "Edit Category";	
					dlg.ActiveControl = dlg.imageSelector1;
				}
				// The text is set before the handler is attached, so this change is validated only
				// by the explicit call two lines below.
				dlg.category.Text = categoryName;
				dlg.ValidateText += onValidateText;
				dlg.category_TextChanged(dlg.category,EventArgs.Empty);
				dlg._UpdatingText = false;
				// A supplied name counts as chosen, so the picture selection that follows keeps
				// it.
				dlg._TextChanged = !Utils.IsEmpty(categoryName);

				if (imageFileName != "") {
					// An unknown file is added, selected and saved to preferences, and a known one
					// is simply selected.
					int count = dlg.imageSelector1.Items.IndexOf(imageFileName);
					if (count < 0) {
						ImageItem item = new ImageItem(imageFileName);
						dlg.imageSelector1.Items.Add(item);
						dlg.imageSelector1.Selected = item;
						Preferences.PreferencesMain.CategoryImages.Add(imageFileName);
					} else {
						dlg.imageSelector1.Select(imageFileName);
					}
				} else {
					// With no file given, the built-in first picture is used; its tag is null.
					dlg.imageSelector1.Selected = dlg.imageSelector1.Items[0];
				}

				DialogResult res = dlg.ShowDialog();
				// The ref arguments are left unchanged unless the user confirms with OK.
				if (res == DialogResult.OK) {
					categoryName = dlg.category.Text;
					imageFileName = dlg.imageSelector1.Selected.FileName;;
				}
				
				return res;
			}
		}
		
		private object _State = null;
		
		/// <summary>
		/// Handlers may set Cancel to disable OK and set HintMessage to change the name field's
		/// hint.
		/// </summary>
		public event TextChangingEventHandler ValidateText;

		protected virtual void OnValidateText(TextChangingEventArgs e) {
			if (ValidateText != null) ValidateText(this,e);
		}
		
		


		private void category_TextChanged(object sender, System.EventArgs e) {
			TextChangingEventArgs args = new TextChangingEventArgs(category.Text, _State);
			OnValidateText(args);
			// Validation runs on every change, so OK follows the latest verdict, for example
			// turning off when a handler rejects a duplicate name.
			this.ok.Enabled = !args.Cancel;
			this.hints.SetHint(this.category, args.HintMessage);
			if (_UpdatingText == false) {
				_TextChanged = true;
			}

		}

		private void imageSelector1_ImageAdded(object sender, Selrefen.Controls.ImageItemEventArgs e) {
			// Keeps the stored picture list in step with pictures the user adds or removes.
			Preferences.PreferencesMain.CategoryImages.Add(e.Item.FileName);
		}

		private void imageSelector1_ImageRemoved(object sender, Selrefen.Controls.ImageItemEventArgs e) {
			Preferences.PreferencesMain.CategoryImages.Remove(e.Item.FileName);
		}

		private void imageSelector1_SelectedChanged(object sender, System.EventArgs e) {
			ImageItem item = imageSelector1.Selected;
			if (item == null) return;
			string tag = (string)item.Tag;
			if (_TextChanged == false) {
				_UpdatingText = true;
				// _UpdatingText is raised around this assignment so the suggested text does not
				// freeze later suggestions: typing "Fido" then picking Cat keeps "Fido".
				category.Text = tag;
				_UpdatingText = false;
			}
		}

	}
}
