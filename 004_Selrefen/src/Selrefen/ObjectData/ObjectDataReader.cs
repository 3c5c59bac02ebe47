/*
 * Holds two small shared types: an attribute that records a data source name on a class, and event
 * arguments that report how far event loading has progressed.
 */
namespace Selrefen.ObjectData {
	using System;
	using System.Windows.Forms;
	using System.Resources;
	using System.Drawing.Imaging;


	using Selrefen.Common;

	////////////////////////////////////////////////////////////////////////////////////

	[AttributeUsage(AttributeTargets.Class)]
	public class TypeAffinityAttribute : Attribute {
		private string _DataSource;

		public TypeAffinityAttribute(string dataSource) {
			this._DataSource = dataSource;
		}

		public string DataSource {
			get {
				return this._DataSource;
			}
		}
	}

	////////////////////////////////////////////////////////////////////////////////////

	public class EventLoadEventArgs : EventArgs {
		private int _Total;
		private int _Progress;

		public EventLoadEventArgs(int total, int progress) {
			this._Total = total;
			this._Progress = progress;
		}

		public int Total {
			get {
				return this._Total;
			}
		}
		
		public int Progress {
			get {
				return this._Progress;
			}
		}

		/// <summary>
		/// Gives integer percentage progress: Progress 50 of Total 200 gives 5000 / 200 = 25, with
		/// the remainder dropped, and a Total of zero makes the division throw.
		/// </summary>
		public int ScaledProgress {
			get {
				return this._Progress * 100 / this._Total;
			}
		}

	}

	////////////////////////////////////////////////////////////////////////////////////

} //end of root namespace
