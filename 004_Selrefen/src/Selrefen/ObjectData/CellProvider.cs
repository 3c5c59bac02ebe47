/*
 * A cellular carrier: its name and the e-mail address format that reaches a phone by text
 * message, {0} standing for the phone number's digits (e.g. "{0}@sms.example.com").
 */
using System;

using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	[TypeAffinity("Users")]
	public class CellProvider : SerializableObject
	{
		private string _Name;
		private string _AddressFormat;

		protected CellProvider()
		{
		}

		public CellProvider(string name, string addressFormat)
		{
			_Name = name;
			_AddressFormat = addressFormat;
			Activate();
		}

		public string Name
		{
			get { return _Name; }
			set
			{
				if (value != _Name)
				{
					_Name = value;
					MarkDirty();
				}
			}
		}

		public string AddressFormat
		{
			get { return _AddressFormat; }
			set
			{
				if (value != _AddressFormat)
				{
					_AddressFormat = value;
					MarkDirty();
				}
			}
		}

		protected override int Compare(SerializableObject obj)
		{
			return String.Compare(_Name, ((CellProvider)obj)._Name, true);
		}

		public override string ToString()
		{
			return _Name;
		}
	}
}
