using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Selrefen.Common;
using System.Collections;

namespace Selrefen.Controls
{
	/// <summary>
	/// Provides a mechanism for transparancy within container controls - that is, a child control should not be required to 
	/// be transparent.  If a container *is* required to be transparent for any children it may have, then the container's
	/// BackgroundMode should be set to BackgroundMode.Transparent.
	/// </summary>
	[Designer("System.Windows.Forms.Design.UserControlDocumentDesigner, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.ComponentModel.Design.IRootDesigner))]
	[Designer("System.Windows.Forms.Design.ParentControlDesigner, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	
	[Author(Authors.NateObnolia)]
	[CreationDate("10/24/2004")]
	public class ContainerControlBase : ScrollableControl, IApplyColorSettings
	{
		public ContainerControlBase() : 
			base()
		{
			SetStyle(ControlStyles.Selectable, false);
			TabStop = false;
		}

		[DefaultValue(false)]
		public new bool TabStop
		{
			get { return base.TabStop; }
			set { base.TabStop = value; }
		}

		private EventHandler _ParentBackgroundChanged;

		public event EventHandler ParentBackgroundChanged
		{
			add { _ParentBackgroundChanged = (EventHandler)System.Delegate.Combine(_ParentBackgroundChanged, value); }
			remove { _ParentBackgroundChanged = (EventHandler)System.Delegate.Remove(_ParentBackgroundChanged, value); }
		}

		protected virtual void OnParentBackgroundChanged(CancelEventArgs e)
		{
			if(_ParentBackgroundChanged != null)
				_ParentBackgroundChanged(this, e);
		}

		internal void NotifyParentBackgroundChanged()
		{
			CancelEventArgs ev = new CancelEventArgs();
			OnParentBackgroundChanged(ev);

			if(!ev.Cancel)
				Invalidate();
		}

		[DefaultValue(BackgroundMode.Transparent)]
		public BackgroundMode BackgroundMode
		{
			get { return _BackgroundMode; }
			set
			{
				if(value != _BackgroundMode)
				{
					_BackgroundMode = value;

					OnBackgroundModeChanged(System.EventArgs.Empty);
					NotifyBackgroundChanged();
				}
			}
		}

		private BackgroundMode _BackgroundMode;

		private EventHandler _BackgroundModeChanged;

		public event EventHandler BackgroundModeChanged
		{
			add { _BackgroundModeChanged = (EventHandler)System.Delegate.Combine(_BackgroundModeChanged, value); }
			remove { _BackgroundModeChanged = (EventHandler)System.Delegate.Remove(_BackgroundModeChanged, value); }
		}

		protected virtual void OnBackgroundModeChanged(EventArgs e)
		{
			if(_BackgroundModeChanged != null)
				_BackgroundModeChanged(this, e);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			if(_BackgroundMode != BackgroundMode.Opaque)
			{
				NotifyParentBackgroundChanged();
				NotifyBackgroundChanged();
			}

			base.OnLocationChanged (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			if(IsHandleCreated && _BackgroundMode != BackgroundMode.Opaque)
			{
				NotifyParentBackgroundChanged();
				NotifyBackgroundChanged();
			}

			base.OnSizeChanged (e);
		}

		/// <summary>
		/// Notifies the current control and it's children (to the extent) that a background update is occuring.  Any transparent
		/// components will need to be invalidated if the parent control's background image or color is changed.
		/// </summary>
		protected void NotifyBackgroundChanged()
		{
			Invalidate();

			Queue q = new Queue(Controls);

			while(q.Count > 0)
			{
				object o = q.Dequeue();

				ContainerControlBase cbase = o as ContainerControlBase;
				ControlBase cntrl = o as ControlBase;

				if(cbase != null || cntrl != null)
				{
					if(cbase != null)
					{
						if(cbase.BackgroundMode != BackgroundMode.Opaque)
						{
							cbase.NotifyParentBackgroundChanged();

							foreach(object t in cbase.Controls)
								q.Enqueue(t);
						}
					}
					else if(cntrl != null && !cntrl.Opaque)
						cntrl.NotifyParentBackgroundChanged();
				}
			}
		}

		protected virtual void OnPaintBackgroundForChild(PaintBackgroundEventArgs e)
		{
			if(_BackgroundMode == BackgroundMode.Opaque)
			{
				using(SolidBrush b = new SolidBrush(BackColor))
					e.Graphics.FillRectangle(b, e.DestinationRectangle);
			}
			else
				PaintParentBackground(e);
		}

		internal void PerformPaintBackgroundForChild(PaintBackgroundEventArgs e)
		{
			OnPaintBackgroundForChild(e);
		}

		/// <summary>
		/// Paints the background of the current control based on it's parent's colors or background images.  This method
		/// does not paint the background of the current control itself.
		/// </summary>
		protected void PaintParentBackground(PaintEventArgs e)
		{
			PaintParentBackground(this, e);
		}

		/// <summary>
		/// Paints the background of the current control based on it's parent's colors or background images.  This method
		/// does not paint the background of the current control itself.
		/// </summary>
		internal static void PaintParentBackground(Control sender, PaintEventArgs e)
		{
			Rectangle clip = e.ClipRectangle;

			if(clip.IsEmpty == true)
				clip = sender.ClientRectangle;

			if(clip.Width == 0 || clip.Height == 0)
				return;

			Control ctrl = sender.Parent;

			Color bc = sender.BackColor;

			Stack s = new Stack(10);

			bool fill = true;

			for(; ctrl != null; ctrl = ctrl.Parent)
			{
				ContainerControlBase cbase = ctrl as ContainerControlBase;

				if(cbase == null)
				{
					if(ctrl.BackColor.A == 255)
					{
						bc = ctrl.BackColor;
						break;
					}
				}
				else
				{
					if(cbase.BackgroundMode == BackgroundMode.NoPaint)
						continue;
					
					s.Push(cbase);

					if(cbase.BackgroundMode != BackgroundMode.Opaque)
						continue;
					
					fill = false;
					break;
				}
			}

			if(fill)
			{
				using(Brush b = new SolidBrush(bc))
					e.Graphics.FillRectangle(b, clip);
			}

			while(s.Count > 0)
			{
				ContainerControlBase c = (ContainerControlBase)s.Pop();

				Rectangle r = clip;

				Point o = c.PointToClient(sender.PointToScreen(Point.Empty));

				r.Offset(o);

				c.PerformPaintBackgroundForChild(new PaintBackgroundEventArgs(e.Graphics, r, clip, o));
			}
		}

		public virtual void ApplyColorSettings(ColorSettings c)
		{

		}
	}
}
