/*
 * Carries no data, so its type alone marks a request for contact information.
 */
using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Notifications
{
	[Serializable]
	[Author(Authors.LorraRel)]
	[CreationDate("1/7/2005")]
	[NonCached]
	public class ContactInfoRequestMessage: SerializableObject
	{
		public ContactInfoRequestMessage()
		{
		}

	
	}
}
