/*
 * Asks a validator about a text being entered. The handler sets Cancel to refuse the text and
 * HintMessage to tell the user why; State is whatever the asking dialog was given to pass on.
 */
using System.ComponentModel;

namespace Selrefen.Controls {
	public class TextChangingEventArgs : CancelEventArgs {
		private string _Text;
		private object _State;
		private string _HintMessage;

		public TextChangingEventArgs(string text, object state) {
			_Text = text;
			_State = state;
		}

		public string Text {
			get { return _Text; }
		}

		public object State {
			get { return _State; }
		}

		public string HintMessage {
			get { return _HintMessage; }
			set { _HintMessage = value; }
		}
	}
}
