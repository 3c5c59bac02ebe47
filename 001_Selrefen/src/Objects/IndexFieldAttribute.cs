/*
 * Marks a field that the type's ObjectCache indexes, with an ObjectIndex or with the given
 * ObjectIndex subclass (built with the object type and the field).
 */
using System;
using System.Reflection;

namespace Selrefen.Objects
{
	[AttributeUsage(AttributeTargets.Field)]
	public class IndexFieldAttribute : Attribute
	{
		private Type _IndexType;

		public IndexFieldAttribute() : this(typeof(ObjectIndex))
		{
		}

		public IndexFieldAttribute(Type indexType)
		{
			_IndexType = indexType;
		}

		internal ObjectIndex CreateIndex(Type objectType, FieldInfo field)
		{
			return (ObjectIndex)Activator.CreateInstance(_IndexType, new object[] { objectType, field });
		}
	}
}
