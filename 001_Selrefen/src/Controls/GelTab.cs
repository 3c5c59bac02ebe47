/*
 * A page of GelTabs. The owning GelTabs calls Showing when the page becomes the active tab and
 * Hiding when it stops being active, sorts its pages by GelTabIndex on EndInit, and draws each
 * page's tab from its Text, Image (or ImageList and ImageIndex), alignments and BackColor. Changes
 * to those are passed back to the owner so the tab is drawn again. The page paints its own
 * BackColor, which is also the background its child controls draw over.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Selrefen.Controls
{
	public class GelTab : ContainerControlBase, IComparable
	{
		private int _GelTabIndex;
		private Image _Image;
		private ImageList _ImageList;
		private int _ImageIndex = -1;
		private ContentAlignment _ImageAlign = ContentAlignment.MiddleCenter;
		private ContentAlignment _TextAlign = ContentAlignment.BottomCenter;

		public GelTab()
		{
			BackgroundMode = BackgroundMode.Opaque;
		}

		private GelTabs Owner
		{
			get { return Parent as GelTabs; }
		}

		/// <summary>
		/// Runs when the page becomes the active tab, just before it is shown.
		/// </summary>
		protected internal virtual void Showing()
		{
		}

		/// <summary>
		/// Runs when the page stops being the active tab, just before it is hidden.
		/// </summary>
		protected internal virtual void Hiding()
		{
		}

		/// <summary>
		/// The place the page asks for among the tabs; GelTabs sorts by it.
		/// </summary>
		[DefaultValue(0)]
		public int GelTabIndex
		{
			get { return _GelTabIndex; }
			set { _GelTabIndex = value; }
		}

		/// <summary>
		/// The position the tab is drawn at: its place in the owner's tabs.
		/// </summary>
		[Browsable(false)]
		public int ActualIndex
		{
			get
			{
				GelTabs owner = Owner;
				return owner == null ? _GelTabIndex : owner.Tabs.IndexOf(this);
			}
		}

		[DefaultValue(null)]
		public Image Image
		{
			get { return _Image; }
			set
			{
				if (value != _Image)
				{
					_Image = value;
					TabChanged();
				}
			}
		}

		[DefaultValue(null)]
		public ImageList ImageList
		{
			get { return _ImageList; }
			set
			{
				if (value != _ImageList)
				{
					_ImageList = value;
					TabChanged();
				}
			}
		}

		[DefaultValue(-1)]
		public int ImageIndex
		{
			get { return _ImageIndex; }
			set
			{
				if (value != _ImageIndex)
				{
					_ImageIndex = value;
					TabChanged();
				}
			}
		}

		[DefaultValue(ContentAlignment.MiddleCenter)]
		public ContentAlignment ImageAlign
		{
			get { return _ImageAlign; }
			set
			{
				if (value != _ImageAlign)
				{
					_ImageAlign = value;
					TabChanged();
				}
			}
		}

		[DefaultValue(ContentAlignment.BottomCenter)]
		public ContentAlignment TextAlign
		{
			get { return _TextAlign; }
			set
			{
				if (value != _TextAlign)
				{
					_TextAlign = value;
					TabChanged();
				}
			}
		}

		private void TabChanged()
		{
			GelTabs owner = Owner;
			if (owner != null)
				owner.RedrawTabs();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			GelTabs owner = Owner;
			if (owner != null)
			{
				owner.RecalcTabSizes(null);
				owner.RedrawTabs();
			}
			base.OnTextChanged(e);
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			GelTabs owner = Owner;
			if (owner != null)
				owner.TabColorChanged(this);
			base.OnBackColorChanged(e);
		}

		public int CompareTo(object obj)
		{
			return _GelTabIndex.CompareTo(((GelTab)obj)._GelTabIndex);
		}
	}
}
