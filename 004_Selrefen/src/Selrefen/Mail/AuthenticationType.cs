/*
 * The SMTP login methods a server offers in its EHLO reply; Mail picks the strongest it knows.
 */
using System;

namespace Selrefen.Mail
{
	[Flags]
	public enum AuthenticationType
	{
		None = 0,
		Plain = 1,
		Login = 2,
		CramMD5 = 4
	}
}
