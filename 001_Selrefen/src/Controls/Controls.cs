/*
 * Presents a fixed-size sound picker with a "None" entry, the sorted sounds that SoundManager
 * reports, and custom .wav files the user adds through a file dialog. SoundItemCollection copies
 * each add, remove and clear onto the inner GelSelector's items, so the two lists stay in the same
 * order. Each selection change re-checks whether Remove and Play are enabled and then raises
 * SelectedChanged. Adding and removing raise SoundAdded and SoundRemoved, and CanRemoveSound
 * listeners can veto removal. The event-argument classes carry the affected item, or paint
 * geometry.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Selrefen.Common;
using Selrefen.Images;
using Selrefen.Sounds;

namespace Selrefen.Controls
{
	[Author(Authors.LorraRel), CreationDate("1/23/2005")]
	[DefaultEvent("SelectedChanged")]
	public class SoundSelector : FastPanel
	{
		Bitmap _Sound;
		Bitmap _NoSound;
		private GelButton newSound;
		private GelButton removeSound;
		private GelButton play;
		private GelSelector selector;
		private System.Windows.Forms.OpenFileDialog openSound;
		private System.Windows.Forms.ToolTip tips;
		private System.ComponentModel.IContainer components;

		public SoundSelector()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_Sound = ImageManager.LoadImage("Megaphone");
			_NoSound = ImageManager.LoadImage("MegaphoneX");

			this.newSound.Image = ImageManager.LoadImage("Plus12");
			this.removeSound.Image = ImageManager.LoadImage("WhiteX-12");
			
			// This must come after InitializeComponent and the image loads. The collection's
			// constructor adds to selector.Items, reads both megaphone images and sets Selected
			// through the selector.
			_Items = new SoundItemCollection(this);

			// Every built-in entry sits below this index, so only custom sounds added later can be
			// removed. For example, "None" plus three system sounds gives 4, and the first custom
			// sound lands at index 4.
			_MinRemoveIndex = _Items.Count;
			// Recording the size switches on the size lock in SetBoundsCore. Until this line
			// _InitialSize is Empty, so the designer's 229x48 is applied normally.
			_InitialSize = this.Size;

			// The handler is hooked after the collection has already selected "None", so that
			// first selection does not run selector_SelectedChanged.
			selector.SelectedChanged += new System.EventHandler(this.selector_SelectedChanged);
		}

		internal Bitmap NoSoundImage
		{
			get { return _NoSound; }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Bitmap DefaultSoundImage
		{
			get	{ return _Sound; }
		}

		#region Dispose

		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion Dispose

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.newSound = new GelButton();
            this.removeSound = new GelButton();
            this.play = new GelButton();
            this.selector = new GelSelector();
            this.openSound = new System.Windows.Forms.OpenFileDialog();
            this.tips = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // newSound
            // 
            this.newSound.FloatImage = false;
            this.newSound.Location = new System.Drawing.Point(0, 4);
            this.newSound.Name = "newSound";
            this.newSound.Size = new System.Drawing.Size(18, 18);
            this.newSound.TabIndex = 0;
            this.tips.SetToolTip(this.newSound, "Add a custom sound for events");
            this.newSound.Click += new System.EventHandler(this.newSound_Click);
            // 
            // removeSound
            // 
            this.removeSound.BaseColor = System.Drawing.Color.Crimson;
            this.removeSound.Enabled = false;
            this.removeSound.FloatImage = false;
            this.removeSound.Location = new System.Drawing.Point(0, 26);
            this.removeSound.Name = "removeSound";
            this.removeSound.Size = new System.Drawing.Size(18, 18);
            this.removeSound.TabIndex = 1;
            this.tips.SetToolTip(this.removeSound, "Remove the selected sound from the list");
            this.removeSound.Click += new System.EventHandler(this.removeSound_Click);
            // 
            // play
            // 
            this.play.Location = new System.Drawing.Point(179, 0);
            this.play.Name = "play";
            this.play.Size = new System.Drawing.Size(50, 48);
            this.play.TabIndex = 3;
            this.play.Text = "Play";
            this.tips.SetToolTip(this.play, "Play the selected sound");
            this.play.Click += new System.EventHandler(this.play_Click);
            // 
            // selector
            // 
            this.selector.BaseColor = System.Drawing.Color.Beige;
            this.selector.Location = new System.Drawing.Point(22, 0);
            this.selector.Name = "selector";
            this.selector.RoundRadius = 7;
            this.selector.Selected = null;
            this.selector.SelectedIndex = -1;
            this.selector.Size = new System.Drawing.Size(153, 48);
            this.selector.TabIndex = 2;
            this.tips.SetToolTip(this.selector, "Click the arrows to select a sound");
            // 
            // openSound
            // 
            this.openSound.DefaultExt = "wav";
            this.openSound.Filter = "Sound Files (*.wav)|*.wav";
            this.openSound.Title = "Select Custom Sound";
            // 
            // tips
            // 
            this.tips.ShowAlways = true;
            // 
            // SoundSelector
            // 
            this.Controls.Add(this.newSound);
            this.Controls.Add(this.removeSound);
            this.Controls.Add(this.play);
            this.Controls.Add(this.selector);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "SoundSelector";
            this.Size = new System.Drawing.Size(229, 48);
            this.ResumeLayout(false);
        }
		#endregion Component Designer generated code

		#region Layout

		/// <summary>
		/// Once a positive size is recorded, callers can still move the control but every width and
		/// height request is replaced by the recorded size.
		/// </summary>
		protected override void SetBoundsCore( int x, int y, int width, int height, BoundsSpecified specified )
		{
			if ( _InitialSize.Width > 0 && _InitialSize.Height > 0 )
			{
				base.SetBoundsCore( x, y, _InitialSize.Width, _InitialSize.Height, specified );
				return;
			}

			base.SetBoundsCore( x, y, width, height, specified );
		}

		/// <summary>
		/// The stored size is scaled before the base call so the locked size follows DPI or font
		/// scaling. For example, dx = 1.25 turns a width of 229 into 286.25, which rounds to 286.
		/// </summary>
		protected override void ScaleCore( float dx, float dy )
		{
			_InitialSize.Width = (int) Math.Round( dx * _InitialSize.Width );
			_InitialSize.Height = (int) Math.Round( dy * _InitialSize.Height );

			base.ScaleCore(dx, dy);
		}

		#endregion Layout

		#region Items

		public SoundItemCollection Items
		{
			get { return _Items; }
		}

        #endregion Items

        #region Click Handlers

        private void play_Click( object sender, EventArgs e )
		{
			SoundManager.PlaySound( this.Selected.FileName );
		}

		/// <summary>
		/// The initial directory is set only while it is empty. The duplicate check compares paths
		/// ignoring case and selects the existing entry instead, so SoundAdded is not raised. A new
		/// file such as "ding.wav" is shown as "ding" with the default megaphone image.
		/// </summary>
		private void newSound_Click( object sender, EventArgs e )
		{
			if ( String.IsNullOrEmpty( openSound.InitialDirectory ) )
				openSound.InitialDirectory = Environment.GetFolderPath( Environment.SpecialFolder.MyMusic );

			if ( openSound.ShowDialog() != DialogResult.OK )
				return;

			foreach ( SoundItem item in selector.Items )
			{
				if ( String.Compare( item.FileName, openSound.FileName, true ) == 0 )
				{
					this.Selected = item;
					return;
				}
			}

			string fileName = openSound.FileName;
			SoundItem newItem = new SoundItem( Path.GetFileNameWithoutExtension(fileName), _Sound, fileName );

			_Items.Add( newItem );
			// Selecting through the selector updates the button states and raises SelectedChanged
			// before SoundAdded fires.
			selector.Selected = newItem;

			OnSoundAdded( newItem );
		}

		/// <summary>
		/// This relies on the Remove button being enabled only for removable entries. Even so, the
		/// collection ignores any attempt to remove "None".
		/// </summary>
		private void removeSound_Click( object sender, EventArgs e )
		{
			SoundItem toRemove = this.Selected;

			_Items.Remove( toRemove );

			OnSoundRemoved( toRemove );
		}

		private void selector_SelectedChanged(object sender, System.EventArgs e)
		{
			bool enabled = ( selector.Selected != null );
			// CanRemove is evaluated here, on each selection change, not when Remove is clicked. A
			// veto therefore only disables the button.
			removeSound.Enabled = ( enabled && selector.SelectedIndex >= _MinRemoveIndex && CanRemove( this.Selected ) );
			play.Enabled = ( enabled && selector.Selected != _Items.NoSound );

			OnSelectedChanged();
		}

		#endregion Click Handlers

		#region Interface

		internal protected GelItemCollection InnerItems
		{
			get { return selector.Items; }
		}

		/// <summary>
		/// The match uses exact, case-sensitive equality, unlike the case-insensitive check in
		/// newSound_Click. When Utils.IsEmpty is true for the argument or no FileName matches,
		/// "None" is selected.
		/// </summary>
		public void Select( string sound )
		{
			if ( !Utils.IsEmpty( sound ) )
			{
				foreach ( SoundItem item in _Items )
				{
					if ( item.FileName == sound )
					{
						this.Selected = item;
						return;
					}
				}
			}

			this.Selected = _Items.NoSound;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SoundItem Selected
		{
			// The cast assumes every selector entry is a SoundItem.
			get	{ return (SoundItem) selector.Selected;	}
			set	{ selector.Selected = value; }
		}

		#endregion Interface

		#region Events

		#region SelectedChanged

		public event EventHandler SelectedChanged;

		protected virtual void OnSelectedChanged()
		{
			if ( SelectedChanged != null )
				SelectedChanged( this, EventArgs.Empty );
		}

		#endregion SelectedChanged

		#region SoundAdded

		public event SoundItemEventHandler SoundAdded;

		protected virtual void OnSoundAdded( SoundItem item )
		{
			if ( SoundAdded != null )
				SoundAdded( this, new SoundItemEventArgs(item) );
		}

		#endregion SoundAdded

		#region SoundRemoved

		public event SoundItemEventHandler SoundRemoved;

		protected virtual void OnSoundRemoved( SoundItem item )
		{
			if ( SoundRemoved != null )
				SoundRemoved( this, new SoundItemEventArgs(item) );
		}

		#endregion SoundRemoved

		#region CanRemoveSound

		public event SoundItemCancelEventHandler CanRemoveSound;

		/// <summary>
		/// All handlers share one SoundItemCancelEventArgs, so the Cancel value left after the last
		/// handler decides the result. With no subscribers, removal is allowed.
		/// </summary>
		protected bool CanRemove( SoundItem item )
		{
			if ( CanRemoveSound != null )
			{
				SoundItemCancelEventArgs e = new SoundItemCancelEventArgs( item );
				CanRemoveSound( this, e );
				return !e.Cancel;
			}

			return true;
		}

		#endregion CanRemoveSound

		#endregion Events

		#region Fields

		private Size _InitialSize = Size.Empty;
		private SoundItemCollection _Items;
		private int _MinRemoveIndex;

		#endregion Fields
	}

	#region SoundItemCollection

	/// <summary>
	/// Entries are kept in InnerList and mirrored into the owner's selector in the same order, so
	/// an index means the same item in both lists.
	/// </summary>
	public class SoundItemCollection : CollectionBase
	{
		public SoundItemCollection( SoundSelector owner )
		{
			_Owner = owner;
			// "None" has a null file name, and Select, Remove and the Play button's state treat it
			// specially.
			_NoSound = new SoundItem( "None", _Owner.NoSoundImage, null );

			Populate();

			_Owner.Selected = _NoSound;
		}

		public SoundItem NoSound
		{
			get { return _NoSound; }
		}

		private void Populate()
		{
			Add( _NoSound );

			// The display text is the second-to-last segment when the name is split on '.'. For
			// example, "Sounds.Ding.wav" gives "Ding".
			ArrayList sorted = new ArrayList( SoundManager.AllSounds() );
			sorted.Sort();

			foreach ( string s in sorted )
			{
				string[] parts = s.Split( Type.Delimiter );

				Add( parts[parts.Length - 2], _Owner.DefaultSoundImage, s );
			}
		}

		public SoundItem Add( string text, Image image, string fileName )
		{
			SoundItem item = new SoundItem( text, image, fileName );
			Add( item );

			return item;
		}

		public int Add( SoundItem item )
		{
			int index = this.InnerList.Add( item );
			_Owner.InnerItems.Add( item );
			
			return index;
		}

		public void Remove( SoundItem item )
		{
			// "None" can never be removed, so the list always keeps a fallback entry.
			if ( item == _NoSound )
				return;

			_Owner.InnerItems.Remove( item );
			this.InnerList.Remove( item );
		}

		public SoundItem this[int index]
		{
			get { return (SoundItem) this.InnerList[index]; }
		}

		public int IndexOf( SoundItem item )
		{
			return this.InnerList.IndexOf( item );
		}

		public bool Contains( SoundItem item )
		{
			return this.InnerList.Contains( item );
		}

		/// <summary>
		/// The selector is emptied before the base clears InnerList, which keeps the two lists
		/// matched.
		/// </summary>
		protected override void OnClear()
		{
			_Owner.InnerItems.Clear();

			base.OnClear ();
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete ();

			// After a clear, "None" and the system sounds are added back, so a clear drops only
			// the custom sounds.
			Populate();
		}

		#region Fields

		private SoundSelector _Owner;
		private SoundItem _NoSound;

		#endregion Fields
	}

	#endregion SoundItemCollection

	#region SoundItem

	/// <summary>
	/// FileName holds the sound's path, which is passed to SoundManager.PlaySound. It is null for
	/// the "None" entry.
	/// </summary>
	public class SoundItem : GelItem
	{
		public SoundItem( string text, Image image, string fileName ) :
			base(text, image)
		{
			_FileName = fileName;
		}

		public string FileName
		{
			get { return _FileName; }
			set { _FileName = value; }
		}

		#region Fields

		private string _FileName;

		#endregion Fields
	}

	#endregion SoundItem

	#region SoundItemEvents

	/// <summary>
	/// Carries the item that was added or removed for SoundAdded and SoundRemoved.
	/// </summary>
	public class SoundItemEventArgs : EventArgs
	{
		public SoundItemEventArgs( SoundItem item )
		{
			_Item = item;
		}

		public SoundItem Item
		{
			get { return _Item; }
		}

		#region Fields

		private SoundItem _Item;

		#endregion Fields
	}

	/// <summary>
	/// Handlers set Cancel to stop the item's Remove button from being enabled.
	/// </summary>
	public class SoundItemCancelEventArgs : CancelEventArgs
	{
		public SoundItemCancelEventArgs( SoundItem item ) : base()
		{
			_Item = item;
		}

		public SoundItem Item
		{
			get { return _Item; }
		}

		#region Fields

		private SoundItem _Item;

		#endregion Fields
	}
	#endregion SoundItemEvents

	/// <summary>
	/// Provides data for the PaintBackground event.
	/// </summary>
	public class PaintBackgroundEventArgs : PaintEventArgs
	{
		/// <summary>
		/// Graphics and the clip rectangle go to PaintEventArgs, while the destination rectangle
		/// and offset are kept alongside them for background painting.
		/// </summary>
		public PaintBackgroundEventArgs( Graphics g, Rectangle clipRect, Rectangle destRect, Point offset ) :
			base( g, clipRect )
		{
			_DestinationRectangle = destRect;
			_Offset = offset;
		}

		public Rectangle DestinationRectangle
		{
			get { return _DestinationRectangle; }
		}

		public Point Offset
		{
			get { return _Offset; }
		}

		#region Fields

		private Rectangle _DestinationRectangle;
		private Point _Offset;

		#endregion Fields
	}
}
