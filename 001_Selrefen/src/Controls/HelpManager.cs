/*
 * Connects controls to topics of the program's help file. SetHelpUrl gives a control its topic, a
 * page of the help file ("events.html") or an anchor ("#contactlist") that is joined to the page of
 * the nearest container with one. F1 on a control, or a Help button through HelpClickRequested,
 * shows the topic of the focused control, or of the closest container that has one.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Selrefen.Common;

namespace Selrefen.Controls
{
	public class HelpManager : Component
	{
		private static string _HelpFile;
		private static Hashtable _Topics = new Hashtable();

		public HelpManager()
		{
		}

		public HelpManager(IContainer container) : this()
		{
			container.Add(this);
		}

		/// <summary>
		/// The help file, by itself taken from the program's folder.
		/// </summary>
		public static string HelpFile
		{
			get { return _HelpFile; }
			set { _HelpFile = value; }
		}

		public void SetHelpUrl(Control control, string topicUrl)
		{
			if (!_Topics.Contains(control))
			{
				control.HelpRequested += new HelpEventHandler(OnHelpRequested);
				control.Disposed += new EventHandler(OnControlDisposed);
			}
			_Topics[control] = topicUrl;
		}

		/// <summary>
		/// The topic for a control: its own, or its containers', with an anchor joined to the
		/// nearest page.
		/// </summary>
		internal static string TopicFor(Control control)
		{
			string anchor = null;
			for (; control != null; control = control.Parent)
			{
				string topic = (string)_Topics[control];
				if (Utils.IsEmpty(topic))
					continue;
				int hash = topic.IndexOf('#');
				if (hash == 0)
				{
					if (anchor == null)
						anchor = topic;
					continue;
				}
				if (anchor == null)
					return topic;
				return (hash > 0 ? topic.Substring(0, hash) : topic) + anchor;
			}
			return null;
		}

		public static void ShowTopic(Form owner, string topicId)
		{
			if (Utils.IsEmpty(_HelpFile))
				return;
			string file = Path.IsPathRooted(_HelpFile) ? _HelpFile : Path.Combine(Application.StartupPath, _HelpFile);
			if (Utils.IsEmpty(topicId))
				Help.ShowHelp(owner, file);
			else
				Help.ShowHelp(owner, file, HelpNavigator.Topic, topicId);
		}

		/// <summary>
		/// Shows the help for whatever has the focus in the active form.
		/// </summary>
		public static void HelpClickRequested()
		{
			Form form = Form.ActiveForm;
			Control control = form;
			while (control is ContainerControl && ((ContainerControl)control).ActiveControl != null)
				control = ((ContainerControl)control).ActiveControl;
			ShowTopic(form, TopicFor(control));
		}

		private static void OnHelpRequested(object sender, HelpEventArgs e)
		{
			Control control = (Control)sender;
			ShowTopic(control.FindForm(), TopicFor(control));
			e.Handled = true;
		}

		private static void OnControlDisposed(object sender, EventArgs e)
		{
			_Topics.Remove(sender);
		}
	}
}
