/*
 * The base of the programs' forms. Every form raises the static FormShowing event as it is first
 * shown, so the program can apply its colour settings to it; ApplyColorSettings gives the form's
 * own colours, and a form with more to colour overrides it.
 */
using System;
using System.Windows.Forms;

namespace Selrefen.Controls
{
	public class FormBase : Form, IApplyColorSettings
	{
		/// <summary>
		/// Raised with the form as sender, before the form is first shown.
		/// </summary>
		public static event EventHandler FormShowing;

		protected override void OnLoad(EventArgs e)
		{
			if (FormShowing != null)
				FormShowing(this, EventArgs.Empty);
			base.OnLoad(e);
		}

		public virtual void ApplyColorSettings(ColorSettings c)
		{
			ForeColor = c.NormalTextColor;
		}
	}
}
