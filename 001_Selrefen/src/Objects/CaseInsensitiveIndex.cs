/*
 * An index on a string field that finds its objects whatever the case of the value.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Selrefen.Objects
{
	public class CaseInsensitiveIndex : ObjectIndex
	{
		public CaseInsensitiveIndex(Type objectType, FieldInfo field) : base(objectType, field)
		{
		}

		protected override object TranslateValue(object value)
		{
			string s = value as string;

			if(s != null)
				return s.ToLower(CultureInfo.InvariantCulture);

			return base.TranslateValue(value);
		}
	}
}
