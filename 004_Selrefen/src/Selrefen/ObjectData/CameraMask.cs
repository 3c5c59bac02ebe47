/*
 * Defines a rectangular mask on a camera, with a style, and the collection that holds a camera's
 * masks. A mask adds itself to its camera's MaskItems when it is created and removes itself when
 * deleted. Its camera reference is not serialized, so the collection sets it again on every loaded
 * mask once results are set.
 */
using System;
using System.Drawing;

using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	[Author( Authors.RobertRossney ), CreationDate("12/3/2004"), NonRoot]
	[TypeAffinity( "Cameras" )]
	public class CameraMask : SerializableObject
	{
		/// <summary>
		/// Excluded from serialization, and internal so that CameraMaskCollection can restore it
		/// after loading.
		/// </summary>
		[NonSerialized]
		internal CameraInformation _Camera;

		private CameraMaskStyle _Style;
		private int _MaskAreaLeft = 0;
		private int _MaskAreaTop = 0;
		private int _MaskAreaRight = 0;
		private int _MaskAreaBottom = 0;


		protected CameraMask()
		{
		}

		/// <summary>
		/// Registers with the camera before Activate. The area's X and Y are the same values as its
		/// Left and Top.
		/// </summary>
		public CameraMask( CameraInformation camera, CameraMaskStyle style, Rectangle area )
		{
			_Camera = camera;
			_Camera.MaskItems.Add(this);

			_Style = style;
			_MaskAreaLeft = area.X;
			_MaskAreaTop = area.Y;
			_MaskAreaRight = area.Right;
			_MaskAreaBottom = area.Bottom;

			Activate();
		}

		public CameraInformation Camera
		{
			get { return _Camera; }
		}

		public CameraMaskStyle Style
		{
			get { return _Style; }
			set
			{
				if (value != _Style)
				{
					_Style = value;
					MarkDirty();
				}
			}
		}

		protected override void OnDelete()
		{
			_Camera.MaskItems.Remove( this );

			base.OnDelete();
		}

		public Rectangle MaskArea
		{
			get { return Rectangle.FromLTRB( _MaskAreaLeft, _MaskAreaTop, _MaskAreaRight, _MaskAreaBottom ); }
			set
			{
				if (value != MaskArea)
				{
					_MaskAreaLeft = value.Left;
					_MaskAreaTop = value.Top;
					_MaskAreaRight = value.Right;
					_MaskAreaBottom = value.Bottom;
                    
					MarkDirty();
				}
			}
		}
	}

	public class CameraMaskCollection : SerializableObjectCollection
	{
		public CameraMaskCollection( CameraInformation camera ) : base( camera, typeof(CameraMask) )
		{
		}

		/// <summary>
		/// Needed because the camera reference is not stored; without it, loaded masks would have a
		/// null Camera and OnDelete would fail.
		/// </summary>
		protected override void OnSetResults()
		{
			// Reset the Camera properties -- we know the actual object
			// that our owner refers to is a CameraInformation...

			CameraInformation cam = (CameraInformation)Owner;
			foreach( CameraMask maskItem in InnerList )
				maskItem._Camera = cam;
		}
	}
}
