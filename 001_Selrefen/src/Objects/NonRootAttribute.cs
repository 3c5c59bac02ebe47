/*
 * Marks a type whose objects live only inside their owner's collection: they are not saved on
 * their own, carry no key in the file and get a new key each time they are loaded.
 */
using System;

namespace Selrefen.Objects
{
	[AttributeUsage(AttributeTargets.Class)]
	public class NonRootAttribute : Attribute
	{
		public static bool IsRoot(Type t)
		{
			return !t.IsDefined(typeof(NonRootAttribute), true);
		}
	}
}
