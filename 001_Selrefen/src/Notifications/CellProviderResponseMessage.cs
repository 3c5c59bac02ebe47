/*
 * Returns cell phone providers as one semicolon-separated string, and Providers splits it into an
 * array when read.
 */
using System;
using Selrefen.Common;
using Selrefen.Objects;
namespace Selrefen.Notifications
{
	[Serializable]
	[Author(Authors.LorraRel)]
	[CreationDate("4/14/2005")]
	[NonCached]
	public class CellProviderResponseMessage: SerializableObject
	{
		private string _ProviderInfo;

		protected CellProviderResponseMessage()
		{

		}

		public CellProviderResponseMessage(string providerInfo)
		{
			_ProviderInfo = providerInfo;
		}

		public string ProviderInfo
		{
			get
			{
				return _ProviderInfo;
			}
		}

		public string [] Providers
		{
			get
			{
				// Splits again on every read, so "A;B" gives {"A", "B"}. A null string throws
				// NullReferenceException.
				return _ProviderInfo.Split(';');
			}
		}

		
	}
}
