/*
 * Names the ObjectCache subclass that holds the objects of a type; it is built with the type.
 */
using System;

namespace Selrefen.Objects
{
	[AttributeUsage(AttributeTargets.Class)]
	public class CacheTypeAttribute : Attribute
	{
		private Type _CacheType;

		public CacheTypeAttribute(Type cacheType)
		{
			_CacheType = cacheType;
		}

		public Type CacheType
		{
			get { return _CacheType; }
		}
	}
}
