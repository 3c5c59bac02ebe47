/*
 * Base for the library's owner-drawn controls: it replaces WinForms painting with its own WM_PAINT
 * handling, which can double-buffer through GDI and swallows paint exceptions. WndProc routes
 * WM_PAINT to HandlePaint, which calls the subclass's OnPaint through PaintAndCatchExceptions. A
 * transparent control inside a ContainerControlBase raises ParentBackgroundChanged and repaints
 * when it moves or resizes. Subclasses draw the parent's background themselves through
 * PaintParentBackground and override ApplyColorSettings to take a color scheme.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
	[
		CreationDate("10/24/2004"),
		Author(Authors.LorraRel),
		
		//
		//	register as a root designer
		//
		Designer( "System.Windows.Forms.Design.UserControlDocumentDesigner, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.ComponentModel.Design.IRootDesigner) ),

		//
		//	register the control designer
		//
		Designer( "System.Windows.Forms.Design.ControlDesigner, System.Design, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")
	] 
	public class ControlBase : System.Windows.Forms.Control, IApplyColorSettings
	{
		protected ControlBase()
		{
			Size = new Size( 100, 100 );
		}

		#region ParentBackgroundChanged
		private EventHandler _ParentBackgroundChanged;

		public event EventHandler ParentBackgroundChanged
		{
			add { _ParentBackgroundChanged += value; }
			remove { _ParentBackgroundChanged -= value; }
		}

		protected virtual void OnParentBackgroundChanged( CancelEventArgs e )
		{
			if ( _ParentBackgroundChanged != null )
			{
				_ParentBackgroundChanged( this, e );
			}
		}

		internal void NotifyParentBackgroundChanged()
		{
			// Handlers can set Cancel to suppress the repaint that otherwise follows.
			CancelEventArgs e = new CancelEventArgs();
			OnParentBackgroundChanged( e );
			if ( !e.Cancel )
			{
				Invalidate();
			}
		}
		#endregion

		#region Opaque
		/// <summary>
		/// While false the control counts as transparent, so moves and resizes inside a
		/// ContainerControlBase call NotifyParentBackgroundChanged.
		/// </summary>
		private bool _Opaque = false;

		[DefaultValue(false)]
		public bool Opaque
		{
			get { return _Opaque; }
			set
			{
				// Assigning the current value raises no OpaqueChanged.
				if ( value == _Opaque )
				{
					return;
				}

				_Opaque = value;
				OnOpaqueChanged( EventArgs.Empty );
			}

		}

		private EventHandler _OpaqueChanged;

		public event EventHandler OpaqueChanged
		{
			add { _OpaqueChanged += value; }
			remove { _OpaqueChanged -= value; }
		}

		protected virtual void OnOpaqueChanged( EventArgs e )
		{
			if ( _OpaqueChanged != null )
			{
				_OpaqueChanged( this, e );
			}
		}
		#endregion

		protected bool InContainerControlBase
		{
			get { return Parent is ContainerControlBase; }
		}

		#region Position/size

		protected override void OnLocationChanged(EventArgs e)
		{
			// inval since we're transparent and our position has 
			// changed
			if ( !_Opaque && InContainerControlBase )
			{
				NotifyParentBackgroundChanged();
			}

			base.OnLocationChanged (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// inval since we're transparent and our position has 
			// changed
			if ( !_Opaque && InContainerControlBase )
			{
				NotifyParentBackgroundChanged();
			}

			base.OnSizeChanged (e);
		}
		#endregion

		#region painting

		/// <summary>
		/// We paint this control's parent background to our own surface.
		/// </summary>
		protected void PaintParentBackground( PaintEventArgs e )
		{
			// Delegates to the static helper on ContainerControlBase, passing this control as the
			// one being painted.
			ContainerControlBase.PaintParentBackground( this, e );
		}


		#endregion

		public virtual void ApplyColorSettings(ColorSettings c)
		{
		}

		#region Better WM_PAINT that double-buffers and catches exceptions

		/// <summary>
		/// Counts this instance's paint exceptions and drives the throttling in LogPaintException.
		/// </summary>
		private int _PaintExceptionCount;

		/// <summary>
		/// Handles exceptions in paint which would otherwise kill the app
		/// </summary>
		private void PaintAndCatchExceptions( PaintEventArgs e )
		{
			try
			{
				OnPaint( e );
			}
			catch ( Exception ex )
			{
				LogPaintException( ex );
			}
		}

		private void LogPaintException( Exception ex )
		{
			_PaintExceptionCount++;
			// Exceptions 1 to 4 are each logged, the 5th logs a notice that logging stops, and
			// from the 6th on nothing is logged. Painting is still attempted each time.
			if ( _PaintExceptionCount == 5 )
			{
				GlobalExceptionHandler.LogException( 
					string.Format(@"Too many errors in paint for {0}. No more exceptions will be logged for this instance.", this.GetType().Name),
					ex, false
					);
			}
			else if ( _PaintExceptionCount < 5 )
			{
				GlobalExceptionHandler.LogException( 
					string.Format(@"Error in paint for {0}", this.GetType().Name),
					ex, false
					);
			}
		}

		protected virtual void HandlePaint( Message m )
		{
			try
			{
				Win32.PAINTSTRUCT m_paint = new Win32.PAINTSTRUCT();
				IntPtr hdc;
				Rectangle rect;
				bool resume = false;
				// A zero WParam is an ordinary paint: BeginPaint supplies the DC and the invalid
				// rectangle and is matched by EndPaint below. A non-zero WParam is a DC supplied
				// by the caller, and the whole client area is painted.
				if (m.WParam == IntPtr.Zero) 
				{
					hdc = Win32.Api.BeginPaint(Handle, out m_paint);
					rect = (Rectangle)m_paint.rcPaint;
					resume = true;
				}
				else 
				{
					hdc = m.WParam;
					rect = ClientRectangle;
				}

					
					
				// An empty invalid area skips drawing, but EndPaint still runs.
				if ( rect.Width > 0 && rect.Height > 0 )					
				{													 
					Rectangle printTarget = ClientRectangle;

					if ( this.GetStyle( ControlStyles.DoubleBuffer ))
					{
						// The off-screen bitmap covers the whole client area, so invalid-rectangle
						// coordinates work unchanged for both drawing and the BitBlt.
						using (Bitmap i = new Bitmap (printTarget.Width, printTarget.Height ))
						{
							IntPtr m_hDC = Win32.Api.CreateCompatibleDC(hdc);
							try 
							{
								IntPtr hbitmap = i.GetHbitmap();
								try 
								{
									// The DC's previous object is kept so it can be selected back
									// before the bitmap and the DC are deleted. The nested finally
									// blocks release resources in reverse order of creation.
									IntPtr m_dib   = Win32.Api.SelectObject(m_hDC, hbitmap);
									try 
									{
										using (Graphics g = Graphics.FromHdc(m_hDC))
										{
											g.SetClip( rect );
											using (PaintEventArgs pe = new PaintEventArgs(g, rect))
											{
												PaintAndCatchExceptions( pe );
											}
										}
										// Copies only the invalid rectangle from the memory DC to
										// the target DC.
										Win32.Api.BitBlt(hdc, rect.X, rect.Y, rect.Width, rect.Height, m_hDC, rect.X, rect.Y, Win32.BitBltOperation.SRCCOPY);
									}
									finally 
									{
										Win32.Api.SelectObject (m_hDC, m_dib);
									}
								}
								finally 
								{
									Win32.Api.DeleteObject( hbitmap);
								}
							}
							finally 
							{
								Win32.Api.DeleteDC(m_hDC);
							}
						}  
					}
					else 
					{
						using (Graphics g = Graphics.FromHdc(hdc))
						{
							g.SetClip( rect );
							using (PaintEventArgs pe = new PaintEventArgs(g, rect))
							{
								PaintAndCatchExceptions( pe );
							}
						}
					}
				}

				if (resume) 
				{
					Win32.Api.EndPaint(Handle, ref m_paint);
				}
			}
			catch ( Exception ex )
			{
				LogPaintException( ex );
			}
		}



		protected override void WndProc( ref Message m )
		{
			switch ( (Win32.Message) m.Msg )
			{
				case Win32.Message.WM_PAINT:
					// WM_PAINT carries no device context; Mono leaves the previous message's WParam in it.
					HandlePaint( Message.Create( m.HWnd, m.Msg, IntPtr.Zero, m.LParam ) );
					m.Result = IntPtr.Zero;
					break;
				case Win32.Message.WM_ERASEBKGND:
					// A non-zero result tells Windows the background is already erased, so no
					// separate erase runs. Each control paints its whole background in OnPaint.
					m.Result = (IntPtr) 1;   				
					break;
				default:
					base.WndProc( ref m );
					break;
			}
		}

		#endregion
	}
}
