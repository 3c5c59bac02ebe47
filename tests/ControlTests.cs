using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Selrefen.Controls;
using Selrefen.Controls.Wizards;
using Xunit;

namespace Garrilin.Tests
{
	public class ControlTests
	{
		internal static T Find<T>(Control root, Func<T, bool> match) where T : Control
		{
			foreach (Control c in root.Controls)
			{
				T found = c as T;
				if (found != null && match(found))
					return found;
				found = Find(c, match);
				if (found != null)
					return found;
			}
			return null;
		}

		static Form NewForm(Control content)
		{
			Form form = new Form();
			form.StartPosition = FormStartPosition.Manual;
			form.Location = new Point(10, 10);
			form.ClientSize = new Size(400, 300);
			content.Dock = DockStyle.Fill;
			form.Controls.Add(content);
			form.Show();
			ControlPaintTests.Pump(200);
			return form;
		}

		class LoggedTab : GelTab
		{
			public ArrayList Log;

			protected override void Showing()
			{
				Log.Add("show " + Text);
			}

			protected override void Hiding()
			{
				Log.Add("hide " + Text);
			}
		}

		[Fact]
		public void GelTabsSortsItsPagesAtEndInitAndSwitchesHidingTheOldPageAndShowingTheNew()
		{
			ArrayList log = new ArrayList();
			GelTabs tabs = new GelTabs();
			// As the main forms build their tabs: the active index is set first, then pages come in any order.
			tabs.BeginInit();
			tabs.ActiveTabIndex = 1;
			LoggedTab[] pages = new LoggedTab[3];
			for (int i = 2; i >= 0; i--)
			{
				pages[i] = new LoggedTab();
				pages[i].Log = log;
				pages[i].Text = "Page" + i;
				pages[i].GelTabIndex = i;
				tabs.Tabs.Add(pages[i]);
			}
			Assert.Empty(log);
			tabs.EndInit();
			using (Form form = NewForm(tabs))
			{
				Assert.Same(pages[0], tabs.Tabs[0]);
				Assert.Same(pages[1], tabs.ActiveTab);
				Assert.Equal(new object[] { "show Page1" }, log.ToArray());

				int changed = 0;
				tabs.ActiveTabChanged += delegate { changed++; };
				log.Clear();
				tabs.ActiveTab = pages[2];
				Assert.Equal(new object[] { "hide Page1", "show Page2" }, log.ToArray());
				Assert.Equal(2, tabs.ActiveTabIndex);
				Assert.True(pages[2].Visible);
				Assert.False(pages[1].Visible);
				Assert.Equal(1, changed);

				log.Clear();
				tabs.ActiveTabIndex = 0;
				Assert.Equal(new object[] { "hide Page2", "show Page0" }, log.ToArray());
			}
		}

		static CustomListView NewList(params string[] rows)
		{
			CustomListView list = new CustomListView();
			list.Columns.Add("Name");
			list.Columns.Add("Size");
			foreach (string row in rows)
			{
				string[] cells = row.Split(' ');
				ListItem item = new ListItem();
				item.Text = cells[0];
				if (cells.Length > 1)
					item.SubItems.Add(cells[1]);
				list.Items.Add(item);
			}
			return list;
		}

		static string Order(CustomListView list)
		{
			string[] texts = new string[list.Items.Count];
			for (int i = 0; i < texts.Length; i++)
				texts[i] = list.Items[i].Text;
			return string.Join(",", texts);
		}

		[Fact]
		public void ListViewSortsByTheItemCompareRuleAndTheFocusedRowFollowsIt()
		{
			CustomListView list = NewList("b 10", "a 9", "c 100");
			// Sizes compare as numbers, not as text (where "100" < "9").
			list.ItemCompare += delegate(object s, ListItemCompareEventArgs e)
			{
				if (e.Column == 1)
					e.CompareResult = int.Parse(e.Item1.SubItems[1].Text).CompareTo(int.Parse(e.Item2.SubItems[1].Text));
			};
			using (Form form = NewForm(list))
			{
				list.SelectedIndex = 1;
				Assert.Equal("a", list.FocusedItem.Text);

				list.Columns[1].Sort = SortOrder.Ascending;
				Assert.Equal("a,b,c", Order(list));
				Assert.Equal(0, list.SelectedIndex);
				Assert.Same(list.FocusedItem, list.SelectedItems[0]);

				list.Columns[1].Sort = SortOrder.Descending;
				Assert.Equal("c,b,a", Order(list));
				Assert.Equal(2, list.SelectedIndex);

				// A new row goes to its place in the order; the first column sorts by text.
				ListItem d = new ListItem();
				d.Text = "d";
				d.SubItems.Add("50");
				list.Items.Add(d);
				Assert.Equal("c,d,b,a", Order(list));
				Assert.Equal("a", list.FocusedItem.Text);

				list.Columns[0].Sort = SortOrder.Ascending;
				Assert.Equal(SortOrder.None, list.Columns[1].Sort);
				Assert.Equal("a,b,c,d", Order(list));
			}
		}

		[Fact]
		public void ListViewKeepsTheSelectionOnItsRowWhenRowsAreInsertedAndRemoved()
		{
			CustomListView list = NewList("a", "b", "c", "d");
			using (Form form = NewForm(list))
			{
				int changes = 0;
				list.SelectedIndexChanged += delegate { changes++; };
				list.SelectedIndex = 2;
				ListItem c = list.Items[2];

				ListItem first = new ListItem();
				first.Text = "new";
				list.Items.Insert(0, first);
				Assert.Same(c, list.FocusedItem);
				Assert.Equal(3, list.SelectedIndex);

				list.Items.Remove(list.Items[0]);
				Assert.Same(c, list.FocusedItem);
				Assert.Equal(2, list.SelectedIndex);

				// The focused row goes: the row that takes its place is selected.
				changes = 0;
				list.Items.Remove(c);
				Assert.Equal("d", list.FocusedItem.Text);
				Assert.True(list.FocusedItem.Selected);
				Assert.Equal(1, list.SelectedItems.Count);
				Assert.False(c.Selected);
				Assert.True(changes > 0);

				// The last row goes: the new last row is selected.
				list.Items.Remove(list.FocusedItem);
				Assert.Equal("b", list.FocusedItem.Text);
				Assert.Equal(1, list.SelectedIndex);
				Assert.Equal(1, list.SelectedItems.Count);
			}
		}

		[Fact]
		public void ListViewTakesRowsInsertedThroughItsListInterfaceOrPutInPlaceOfAnother()
		{
			CustomListView list = NewList("a", "b", "c", "d");
			using (Form form = NewForm(list))
			{
				ListItem y = new ListItem();
				y.Text = "y";
				((IList)list.Items).Insert(2, y);
				// With no sort column, a resort keeps every row in its place.
				list.Items.BeginUpdate();
				list.Items.EndUpdate();
				Assert.Equal("a,b,y,c,d", Order(list));

				ListItem z = new ListItem();
				z.Text = "z";
				list.Items[1] = z;
				z.Selected = true;
				Assert.Equal("a,z,y,c,d", Order(list));
				Assert.Same(z, list.SelectedItems[0]);
			}
		}

		[Fact]
		public void ListViewMovesTheFocusToAnotherSelectedRowWhenTheFocusedOneIsRemoved()
		{
			CustomListView list = NewList("a", "b", "c", "d");
			list.MultiSelect = true;
			using (Form form = NewForm(list))
			{
				list.SelectedIndex = 0;
				list.Items[3].Selected = true;
				list.SelectedIndex = 3;
				Assert.Equal(2, list.SelectedItems.Count);

				list.Items.Remove(list.Items[3]);
				Assert.Equal("a", list.FocusedItem.Text);
				Assert.Equal(1, list.SelectedItems.Count);
				Assert.True(list.Items[0].Selected);
				Assert.False(list.Items[1].Selected);
			}
		}

		class LoggedPage : Page
		{
			public ArrayList Log;
			public bool MayHide = true;
			public bool MayLoad = true;

			public override bool CanPageHide()
			{
				return MayHide;
			}

			public override bool CanPageLoad()
			{
				return MayLoad;
			}

			protected override void OnPageLoad()
			{
				Log.Add("load " + Name);
			}

			protected override void OnPageHide()
			{
				Log.Add("hide " + Name);
			}
		}

		[Fact]
		public void WizardStepsForwardAndBackAndAPageThatRefusesStopsTheStep()
		{
			ArrayList log = new ArrayList();
			Wizard wizard = new Wizard();
			LoggedPage[] pages = new LoggedPage[3];
			for (int i = 0; i < 3; i++)
			{
				pages[i] = new LoggedPage();
				pages[i].Log = log;
				pages[i].Name = "P" + i;
				wizard.Pages.Add(pages[i]);
			}
			int finished = 0;
			wizard.Finish += delegate { finished++; };
			using (Form form = NewForm(wizard))
			{
				Button next = Find<Button>(wizard, b => b.Text == "&Next >");
				Button back = Find<Button>(wizard, b => b.Text == "< &Back");
				Assert.Same(pages[0], wizard.ActivePage);
				Assert.Same(wizard, pages[0].Wizard);
				Assert.False(back.Enabled);

				log.Clear();
				next.PerformClick();
				Assert.Same(pages[1], wizard.ActivePage);
				Assert.Equal(new object[] { "load P1", "hide P0" }, log.ToArray());
				Assert.True(pages[1].Visible);
				Assert.False(pages[0].Visible);

				back.PerformClick();
				Assert.Same(pages[0], wizard.ActivePage);
				next.PerformClick();

				log.Clear();
				pages[1].MayHide = false;
				next.PerformClick();
				Assert.Same(pages[1], wizard.ActivePage);
				back.PerformClick();
				Assert.Same(pages[1], wizard.ActivePage);
				Assert.Empty(log);

				pages[1].MayHide = true;
				pages[2].MayLoad = false;
				next.PerformClick();
				Assert.Same(pages[1], wizard.ActivePage);
				Assert.Empty(log);

				pages[2].MayLoad = true;
				next.PerformClick();
				Assert.Same(pages[2], wizard.ActivePage);
				Assert.Equal("&Finish", next.Text);
				Assert.Equal(0, finished);
				next.PerformClick();
				Assert.Equal(1, finished);
				Assert.Same(pages[2], wizard.ActivePage);

				// A page leaves through the collection or through its panel.
				wizard.Pages.Remove(pages[0]);
				pages[1].Parent.Controls.Remove(pages[1]);
				Assert.Equal(1, wizard.Pages.Count);
				Assert.Null(pages[0].Parent);
				Assert.Null(pages[1].Wizard);
			}
		}
	}
}
