/*
 * Shows a short hint beside a control while the mouse rests on it. A null or empty hint removes
 * the control's hint.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Selrefen.Controls
{
	public class HintManager : Component
	{
		private ToolTip _Tips;

		public HintManager()
		{
			_Tips = new ToolTip();
			_Tips.ShowAlways = true;
		}

		public HintManager(IContainer container) : this()
		{
			container.Add(this);
		}

		public void SetHint(Control control, string hint)
		{
			_Tips.SetToolTip(control, hint);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_Tips.Dispose();
			base.Dispose(disposing);
		}
	}
}
