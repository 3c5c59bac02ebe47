/*
 * Carries no data, so its type alone marks a request for the list of cell phone providers.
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
	public class CellProviderRequestMessage: SerializableObject
	{
		public CellProviderRequestMessage()
		{

		}


	}
}
