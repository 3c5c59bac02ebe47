/*
 * Measures the time since Start.
 */
using System;
using System.Diagnostics;

namespace Selrefen.Common
{
	public class PerformanceTimer
	{
		private Stopwatch _Watch = new Stopwatch();

		/// <summary>
		/// Starts timing from zero.
		/// </summary>
		public void Start()
		{
			_Watch.Reset();
			_Watch.Start();
		}

		public TimeSpan Elapsed
		{
			get { return _Watch.Elapsed; }
		}
	}
}
