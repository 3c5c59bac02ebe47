/*
 * Design-time picker behind the wizard designer's "Add Page..." verb: lists the page classes of
 * the loaded assemblies and returns the ones the user ticks (none when cancelled).
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace Selrefen.Controls.Wizards {
	internal class PageBrowser {
		private PageBrowser() {
		}

		public static Type[] Execute() {
			using (Form form = new Form())
			using (CheckedListBox list = new CheckedListBox())
			using (Button ok = new Button())
			using (Button cancel = new Button()) {
				form.Text = "Add Pages";
				form.ClientSize = new System.Drawing.Size(320, 300);
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.MinimizeBox = form.MaximizeBox = false;
				list.SetBounds(8, 8, 304, 252);
				list.CheckOnClick = true;
				list.Sorted = true;
				ok.SetBounds(156, 268, 75, 23);
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				cancel.SetBounds(237, 268, 75, 23);
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				form.Controls.AddRange(new Control[] { list, ok, cancel });
				form.AcceptButton = ok;
				form.CancelButton = cancel;

				Hashtable byName = new Hashtable();
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
					Type[] types;
					try {
						types = assembly.GetTypes();
					} catch (ReflectionTypeLoadException ex) {
						types = ex.Types;
					}
					foreach (Type type in types) {
						if (type != null && type.IsSubclassOf(typeof(Page)) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) {
							byName[type.FullName] = type;
							list.Items.Add(type.FullName);
						}
					}
				}

				ArrayList result = new ArrayList();
				if (form.ShowDialog() == DialogResult.OK) {
					foreach (string name in list.CheckedItems)
						result.Add(byName[name]);
				}
				return (Type[])result.ToArray(typeof(Type));
			}
		}
	}
}
