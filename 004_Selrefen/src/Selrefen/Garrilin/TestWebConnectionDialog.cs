/*
 * Probes a camera address by sending HTTP requests one after another, first without a stream
 * format and then with each WebCameraType value, and stops at the first format whose reply is not
 * HTML. The private constructor builds the format list and starts the chain. AsyncNextFormat
 * advances the shared _FormatIndex and queues StartNextFormat, which issues the request. Its
 * callback, EndNextFormat, either ends the dialog or calls AsyncNextFormat again. The static
 * ShowDialog returns the DialogResult and copies out _Format and _Exception.
 */
namespace Selrefen.Garrilin
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Selrefen.Images;
	using Selrefen.Controls;

	public class TestWebConnectionDialog : FormBase
	{
		private GelSlider gelSlider1;
		private FastLabel fastLabel1;
		/// <summary>
		/// Drives the back-and-forth progress animation every 30 ms while probes run.
		/// </summary>
		private System.Windows.Forms.Timer slideit;
		private GelButton cancel;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private string _Address;
		private string _Username;
		private string _Password;
		private ArrayList _Formats;
		private ObjectData.WebCameraType _TestingFormat;
		private ObjectData.WebCameraType _Format;
		private Exception _Exception;
		private Selrefen.Common.AsyncInvoker _Invoker;
		private bool _Cancelling;
		private System.Net.HttpWebRequest _CurrentTest;

		public TestWebConnectionDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.gelSlider1 = new GelSlider();
			this.fastLabel1 = new FastLabel();
			this.cancel = new GelButton();
			this.slideit = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// gelSlider1
			// 
			this.gelSlider1.GelBackColor = System.Drawing.Color.Beige;
			this.gelSlider1.GelColor = System.Drawing.Color.LightGreen;
			this.gelSlider1.Location = new System.Drawing.Point(8, 28);
			this.gelSlider1.Maximum = ((long)(100));
			this.gelSlider1.Minimum = ((long)(0));
			this.gelSlider1.Name = "gelSlider1";
			this.gelSlider1.ReadOnly = true;
			this.gelSlider1.SecondaryColor = System.Drawing.Color.Empty;
			this.gelSlider1.SecondaryValue = ((double)(0));
			this.gelSlider1.Size = new System.Drawing.Size(389, 17);
			this.gelSlider1.TabIndex = 1;
			this.gelSlider1.TabStop = false;
			this.gelSlider1.Value = ((long)(0));
			// 
			// fastLabel1
			// 
			this.fastLabel1.AutoSize = true;
			this.fastLabel1.Location = new System.Drawing.Point(8, 8);
			this.fastLabel1.Name = "fastLabel1";
			this.fastLabel1.Size = new System.Drawing.Size(102, 17);
			this.fastLabel1.TabIndex = 0;
			this.fastLabel1.Text = "Testing connection...";
			// 
			// cancel
			// 
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
			this.cancel.Location = new System.Drawing.Point(165, 53);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(75, 23);
			this.cancel.TabIndex = 2;
			this.cancel.Text = "Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// slideit
			// 
			this.slideit.Enabled = true;
			this.slideit.Interval = 30;
			this.slideit.Tick += new System.EventHandler(this.slideit_Tick);
			// 
			// TestWebConnectionDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(405, 84);
			this.ControlBox = false;
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.fastLabel1);
			this.Controls.Add(this.gelSlider1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TestWebConnectionDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Testing connection...";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Step added to the slider on each tick, either +1 or -1, flipped at the ends.
		/// </summary>
		int addend = 1;

		private void slideit_Tick(object sender, System.EventArgs e)
		{
			long pos = gelSlider1.Value;
			pos += addend;
			// At 100 the next step gives 101, so pos is clamped to 100 and addend becomes -1; at 0
			// it flips back to +1.
			if (pos > gelSlider1.Maximum) 
			{
				pos = gelSlider1.Maximum;
				addend = -1;
			}
			else if (pos < gelSlider1.Minimum) 
			{
				pos = gelSlider1.Minimum;
				addend = +1;
			}
			gelSlider1.Value = pos;
			gelSlider1.Update();
		}

		/// <summary>
		/// Starts at -2 so the first increment lands on -1, the probe with no format.
		/// </summary>
		int _FormatIndex = -2;

		private TestWebConnectionDialog(string address, string username, string password)
			:this()
		{
			_Address = address;
			_Username = username;
			_Password = password;
			// Every enum value except Invalid, in enum order, is tried in turn.
			_Formats = new System.Collections.ArrayList(Enum.GetValues(typeof(ObjectData.WebCameraType)));
			_Formats.Remove(ObjectData.WebCameraType.Invalid);
			_FormatIndex = -2;
			_Invoker = new Selrefen.Common.AsyncInvoker();
			fastLabel1.Text = string.Format("Testing connection to {0}...", address);
			AsyncNextFormat();
		}

		public static DialogResult ShowDialog(
			string address, 
			string username, 
			string password, 
			out ObjectData.WebCameraType cameraType,
			out Exception exception)
		{
			using (TestWebConnectionDialog dialog = new TestWebConnectionDialog(address, username, password))
			{
				try
				{
					// The finally block copies the results out even if ShowDialog throws, so both
					// out parameters are always assigned.
					return dialog.ShowDialog();
				}
				finally
				{
					exception = dialog._Exception;
					cameraType = dialog._Format;
				}
			}
		}

		private void AsyncNextFormat()
		{
			_FormatIndex++;
			if (_FormatIndex < _Formats.Count)
			{
				_Invoker.AsyncInvoke(new MethodInvoker(StartNextFormat), new object[0]);
			}
			else
			{
				// All formats have been tried without an image reply, so the dialog ends with
				// Abort and _Exception left unset.
				DialogResult = DialogResult.Abort;
			}
		}

		private void StartNextFormat()
		{
			// Once cancel is pressed, a queued probe does nothing.
			if (_Cancelling) return;

			// Index -1 sends a plain request to the address; its reply never ends the search, but
			// a connect failure here stops it early.
			if (_FormatIndex < 0)
			{
				_TestingFormat = ObjectData.WebCameraType.Invalid;
				_CurrentTest = ObjectData.CameraDevice.FormulateRequest(_Address, _Username, _Password);
			}
			else
			{
				_TestingFormat = (ObjectData.WebCameraType) _Formats[_FormatIndex];
				_CurrentTest = ObjectData.CameraDevice.FormulateRequest(_Address, _Username, _Password, _TestingFormat);
			}
			// EndNextFormat runs as the completion callback of this request, not on the form's own
			// event handlers.
			_CurrentTest.BeginGetResponse(new AsyncCallback(EndNextFormat), _CurrentTest);
		}

		private void ReleaseResponse(IAsyncResult result)
		{
			try
			{
				((System.Net.HttpWebRequest)result.AsyncState).EndGetResponse(result).Close();
			}
			catch
			{}
		}
		
		private void EndNextFormat(IAsyncResult result)
		{
			if (_Cancelling)
			{
				ReleaseResponse(result);
				return;
			}
			if (InvokeRequired)
			{
				try
				{
					BeginInvoke(new AsyncCallback(EndNextFormat), new object[] { result });
				}
				catch (InvalidOperationException)
				{
					ReleaseResponse(result);
				}
				return;
			}

			try
			{
				using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)_CurrentTest.EndGetResponse(result))				
				{
					// An HTML reply means this format did not return image data, so the next
					// format is tried.
					if (Selrefen.Common.Utils.Contains(response.ContentType, "html", true))
					{
						_Format = ObjectData.WebCameraType.Invalid;
						AsyncNextFormat();
						return;
					}
				}
				_Format = _TestingFormat;
				// A non-HTML reply to the plain request still moves on to the real formats, and
				// only a named format can end with OK.
				if (_TestingFormat == ObjectData.WebCameraType.Invalid)
				{
					AsyncNextFormat();
				}
				else
				{
					DialogResult = DialogResult.OK;
				}
			}
			catch (System.Net.WebException excp)
			{
				// A connect failure means no later format could work, so the search stops and
				// keeps the exception; other web errors just reject this format.
				if (excp.Status == System.Net.WebExceptionStatus.ConnectFailure)
				{
					_Format = ObjectData.WebCameraType.Invalid;
					_Exception = excp;
					DialogResult = DialogResult.Abort;
				}
				else
				{
					_Format = ObjectData.WebCameraType.Invalid;
					AsyncNextFormat();
				}
			}
			catch (Exception excp)
			{
				_Format = ObjectData.WebCameraType.Invalid;
				_Exception = excp;
				DialogResult = DialogResult.Abort;
			}
		}

		private void cancel_Click(object sender, System.EventArgs e)
		{
			// Set first so that callbacks from the aborted request return without changing
			// DialogResult.
			_Cancelling = true;
			if (_CurrentTest != null)
			{
				try
				{
					_CurrentTest.Abort();
					_CurrentTest = null;
				}
				catch
				{}
			}
			DialogResult = DialogResult.Cancel;
		}
	}
}
