/*
 * Marks classes whose instances carry extra data beyond their XML form, and uses reflection to
 * call each instance's own SaveAdditional or LoadAdditional method with a stream.
 */
using System;
using System.Reflection;
using System.IO;

using Selrefen.Common;

namespace Selrefen.Sockets
{
	[CreationDate( "7/20/2004" )]
	[AttributeUsage( AttributeTargets.Class )]
	[Author( Authors.LorraRel )]
	public class AdditionalDataAttribute : Attribute
	{
		public AdditionalDataAttribute()
		{
		}

		/// <summary>
		/// Passing true for inherit means a subclass of a marked class also counts as marked.
		/// </summary>
		public static bool Exists( Type t )
		{
            object[] attribs=t.GetCustomAttributes(typeof(AdditionalDataAttribute), true);
            return (attribs!=null && attribs.Length>0);
		}

		public static void SaveAdditional( Stream s, object data )
		{
			Type t = data.GetType();
			// The runtime type must supply an instance method named SaveAdditional that accepts
			// the stream as its single argument.
			MethodInfo m = t.GetMethod(
				"SaveAdditional",
				BindingFlags.Instance |
				BindingFlags.Public |
				BindingFlags.NonPublic |
				BindingFlags.FlattenHierarchy );

			m.Invoke( data, new object[]{ s } );
		}

		public static void LoadAdditional( Stream s, object data )
		{
			Type t = data.GetType();
			MethodInfo m = t.GetMethod( 
				"LoadAdditional",
				BindingFlags.Instance |
				BindingFlags.Public |
				BindingFlags.NonPublic |
				BindingFlags.FlattenHierarchy );

			m.Invoke( data, new object[]{ s } );
		}
	}
}
