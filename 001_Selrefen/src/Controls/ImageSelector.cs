/*
 * Lets the user pick a picture with the arrows of a GelSelector, add a picture file with the plus
 * button and remove an added picture with the red button; the program's own pictures cannot be
 * removed. Adding and removing raise ImageAdded and ImageRemoved so the owner can keep its list of
 * picture files.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Images;

namespace Selrefen.Controls
{
	[DefaultEvent("SelectedChanged")]
	public class ImageSelector : FastPanel
	{
		private GelButton newImage;
		private GelButton removeImage;
		private GelSelector selector;
		private System.Windows.Forms.OpenFileDialog openImage;
		private System.Windows.Forms.ToolTip tips;
		private System.ComponentModel.IContainer components;

		private ImageItemCollection _Items;

		public ImageSelector()
		{
			InitializeComponent();

			this.newImage.Image = ImageManager.LoadImage("Plus12");
			this.removeImage.Image = ImageManager.LoadImage("WhiteX-12");

			_Items = new ImageItemCollection(this);

			selector.SelectedChanged += new System.EventHandler(this.selector_SelectedChanged);
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.newImage = new GelButton();
			this.removeImage = new GelButton();
			this.selector = new GelSelector();
			this.openImage = new System.Windows.Forms.OpenFileDialog();
			this.tips = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// newImage
			// 
			this.newImage.FloatImage = false;
			this.newImage.Location = new System.Drawing.Point(0, 4);
			this.newImage.Name = "newImage";
			this.newImage.Size = new System.Drawing.Size(18, 18);
			this.newImage.TabIndex = 0;
			this.tips.SetToolTip(this.newImage, "Add a picture from a file");
			this.newImage.Click += new System.EventHandler(this.newImage_Click);
			// 
			// removeImage
			// 
			this.removeImage.BaseColor = System.Drawing.Color.Crimson;
			this.removeImage.Enabled = false;
			this.removeImage.FloatImage = false;
			this.removeImage.Location = new System.Drawing.Point(0, 26);
			this.removeImage.Name = "removeImage";
			this.removeImage.Size = new System.Drawing.Size(18, 18);
			this.removeImage.TabIndex = 1;
			this.tips.SetToolTip(this.removeImage, "Remove the selected picture from the list");
			this.removeImage.Click += new System.EventHandler(this.removeImage_Click);
			// 
			// selector
			// 
			this.selector.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
				| System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.selector.BaseColor = System.Drawing.Color.Beige;
			this.selector.Location = new System.Drawing.Point(22, 0);
			this.selector.Name = "selector";
			this.selector.RoundRadius = 7;
			this.selector.Size = new System.Drawing.Size(68, 48);
			this.selector.TabIndex = 2;
			this.tips.SetToolTip(this.selector, "Click the arrows to select a picture");
			// 
			// openImage
			// 
			this.openImage.Filter = "Pictures (*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.ico)|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.ico";
			this.openImage.Title = "Select Picture";
			// 
			// tips
			// 
			this.tips.ShowAlways = true;
			// 
			// ImageSelector
			// 
			this.Controls.Add(this.newImage);
			this.Controls.Add(this.removeImage);
			this.Controls.Add(this.selector);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "ImageSelector";
			this.Size = new System.Drawing.Size(90, 48);
			this.ResumeLayout(false);
		}

		#region Items

		public ImageItemCollection Items
		{
			get { return _Items; }
		}

		internal GelItemCollection InnerItems
		{
			get { return selector.Items; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ImageItem Selected
		{
			get { return (ImageItem) selector.Selected; }
			set { selector.Selected = value; }
		}

		/// <summary>
		/// Selects the picture with this name or path; an unknown one leaves the selection as it is.
		/// </summary>
		public void Select( string fileName )
		{
			int index = _Items.IndexOf( fileName );
			if ( index >= 0 )
				this.Selected = _Items[index];
		}

		#endregion Items

		#region Click Handlers

		private void newImage_Click( object sender, EventArgs e )
		{
			if ( String.IsNullOrEmpty( openImage.InitialDirectory ) )
				openImage.InitialDirectory = Environment.GetFolderPath( Environment.SpecialFolder.MyPictures );

			if ( openImage.ShowDialog() != DialogResult.OK )
				return;

			int index = _Items.IndexOf( openImage.FileName );
			if ( index >= 0 )
			{
				this.Selected = _Items[index];
				return;
			}

			ImageItem item = new ImageItem( openImage.FileName );
			_Items.Add( item );
			this.Selected = item;

			OnImageAdded( item );
		}

		private void removeImage_Click( object sender, EventArgs e )
		{
			ImageItem item = this.Selected;
			if ( item == null || item.IsResource )
				return;

			_Items.Remove( item );

			OnImageRemoved( item );
		}

		private void selector_SelectedChanged( object sender, EventArgs e )
		{
			removeImage.Enabled = ( this.Selected != null && !this.Selected.IsResource );

			OnSelectedChanged();
		}

		#endregion Click Handlers

		#region Events

		public event EventHandler SelectedChanged;

		protected virtual void OnSelectedChanged()
		{
			if ( SelectedChanged != null )
				SelectedChanged( this, EventArgs.Empty );
		}

		public event ImageItemEventHandler ImageAdded;

		protected virtual void OnImageAdded( ImageItem item )
		{
			if ( ImageAdded != null )
				ImageAdded( this, new ImageItemEventArgs( item ) );
		}

		public event ImageItemEventHandler ImageRemoved;

		protected virtual void OnImageRemoved( ImageItem item )
		{
			if ( ImageRemoved != null )
				ImageRemoved( this, new ImageItemEventArgs( item ) );
		}

		#endregion Events
	}

	public class ImageItemCollection : CollectionBase
	{
		private ImageSelector _Owner;

		internal ImageItemCollection( ImageSelector owner )
		{
			_Owner = owner;
		}

		public ImageItem Add( string fileName )
		{
			ImageItem item = new ImageItem( fileName );
			Add( item );
			return item;
		}

		public int Add( ImageItem item )
		{
			int index = this.InnerList.IndexOf( item );
			if ( index >= 0 )
				return index;

			index = this.InnerList.Add( item );
			_Owner.InnerItems.Add( item );
			return index;
		}

		public void Remove( ImageItem item )
		{
			_Owner.InnerItems.Remove( item );
			this.InnerList.Remove( item );
		}

		public ImageItem this[int index]
		{
			get { return (ImageItem) this.InnerList[index]; }
		}

		/// <summary>
		/// The place of the picture with this name or path, ignoring case; -1 when there is none.
		/// </summary>
		public int IndexOf( string fileName )
		{
			for ( int i = 0; i < this.InnerList.Count; i++ )
			{
				if ( String.Compare( this[i].FileName, fileName, true ) == 0 )
					return i;
			}
			return -1;
		}

		protected override void OnClear()
		{
			_Owner.InnerItems.Clear();

			base.OnClear();
		}
	}
}
