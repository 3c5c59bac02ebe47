/*
 * A page of a Wizard. The wizard sets itself as the page's owner when the page is added (the
 * pages read it back as Wizard), hands its State to every page, and steps through the pages:
 * a page may refuse to be left (CanPageHide) or entered (CanPageLoad). Activate runs the page's
 * OnPageLoad and shows it; Deactivate runs OnPageHide and hides it. Image, Title and Description
 * make up the wizard's header while the page is active.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Selrefen.Controls.Wizards {
	public class Page : UserControl {
		private Wizard _Wizard;
		private object _State;
		private Image _Image;
		private string _Title;
		private string _Description;

		/// <summary>
		/// The wizard that holds this page, or null while the page is in none.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Wizard Wizard {
			get { return _Wizard; }
		}

		/// <summary>
		/// The same owner as Wizard, under the name the wizard sets it by.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Wizard ParentWizard {
			get { return _Wizard; }
			set { _Wizard = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object State {
			get { return _State; }
			set { _State = value; }
		}

		public event EventHandler StateChanged;

		public void RaiseStateChanged() {
			if (StateChanged != null)
				StateChanged(this, EventArgs.Empty);
		}

		[DefaultValue(null)]
		public Image Image {
			get { return _Image; }
			set {
				if (value != _Image) {
					_Image = value;
					HeaderChanged();
				}
			}
		}

		[DefaultValue(null)]
		public string Title {
			get { return _Title; }
			set {
				if (value != _Title) {
					_Title = value;
					HeaderChanged();
				}
			}
		}

		[DefaultValue(null)]
		public string Description {
			get { return _Description; }
			set {
				if (value != _Description) {
					_Description = value;
					HeaderChanged();
				}
			}
		}

		private void HeaderChanged() {
			if (_Wizard != null)
				_Wizard.HeaderChanged(this);
		}

		/// <summary>
		/// Asked before the wizard leaves this page; false keeps the page active.
		/// </summary>
		public virtual bool CanPageHide() {
			return true;
		}

		/// <summary>
		/// Asked before the wizard enters this page; false keeps the previous page active.
		/// </summary>
		public virtual bool CanPageLoad() {
			return true;
		}

		internal void Activate() {
			OnPageLoad();
			Visible = true;
		}

		internal void Deactivate() {
			OnPageHide();
			Visible = false;
		}

		/// <summary>
		/// Runs as the page becomes the active page, before it is shown.
		/// </summary>
		protected virtual void OnPageLoad() {
		}

		/// <summary>
		/// Runs as the page stops being the active page, before it is hidden.
		/// </summary>
		protected virtual void OnPageHide() {
		}
	}
}
