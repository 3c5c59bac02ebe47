/*
 * The mail accounts set up in the user's mail program, read from where Windows mail programs keep them
 * (HKEY_CURRENT_USER\Software\Microsoft\Internet Account Manager\Accounts). Where there is no such key,
 * there are no accounts.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Selrefen.Common;

namespace Selrefen.Interop
{
	public class EmailAccountSettings
	{
		const string AccountsKey = "Software\\Microsoft\\Internet Account Manager\\Accounts";

		string _EmailAddress;

		private EmailAccountSettings(string emailAddress)
		{
			_EmailAddress = emailAddress;
		}

		/// <summary>
		/// The sending address of the account.
		/// </summary>
		public string EmailAddress
		{
			get { return _EmailAddress; }
		}

		/// <summary>
		/// Returns every mail account that has a sending address.
		/// </summary>
		public static IEnumerable FindAll()
		{
			ArrayList accounts = new ArrayList();
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AccountsKey, false))
			{
				if (key == null)
					return accounts;
				foreach (string name in key.GetSubKeyNames())
					using (RegistryKey account = key.OpenSubKey(name, false))
					{
						string address = account.GetValue("SMTP Email Address") as string;
						if (!Utils.IsEmpty(address))
							accounts.Add(new EmailAccountSettings(address));
					}
			}
			return accounts;
		}
	}
}
