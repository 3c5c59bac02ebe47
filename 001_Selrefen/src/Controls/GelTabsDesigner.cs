/*
 * Design-time support for GelTabs: only GelTab pages may be dropped into it, as GelTabs itself
 * accepts no other child control.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Selrefen.Controls
{
	public class GelTabsDesigner : ParentControlDesigner
	{
		public override bool CanParent(Control control)
		{
			return control is GelTab;
		}
	}
}
