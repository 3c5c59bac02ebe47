/*
 * Reports whether a password change was accepted as one flag that is set at construction and
 * read-only afterward. It carries no reason for a refusal.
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
	public class ChangePasswordResponseMessage: SerializableObject
	{
		private bool _Accepted;

		protected ChangePasswordResponseMessage()
		{

		}



		public ChangePasswordResponseMessage(bool accepted)
		{
			_Accepted = accepted;
		}

		public bool Accepted
		{
			get
			{
				return _Accepted;
			}
		}
		
	}

}
