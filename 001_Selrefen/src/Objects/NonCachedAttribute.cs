/*
 * Marks a type whose objects are not kept in its ObjectCache (messages that only pass through).
 */
using System;

namespace Selrefen.Objects
{
	[AttributeUsage(AttributeTargets.Class)]
	public class NonCachedAttribute : Attribute
	{
		public static bool IsCached(Type t)
		{
			return !t.IsDefined(typeof(NonCachedAttribute), true);
		}
	}
}
