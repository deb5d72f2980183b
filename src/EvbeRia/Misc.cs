using System;

namespace MELTAZA.Vienna.MelriRex.Common
{
	/// <summary>
	/// Contains generally required helper methods of the MelriRex.
	/// </summary>
	public class Misc
	{
		/// <summary>
		/// Wait for a specified amount of milliseconds. The thread can run in blocking or non-blocking mode.
		/// </summary>
		/// <param name="waitTime">Amount of time to wait in milliseconds.</param>
		/// <param name="blocking">False, if the thread should allow other threads to work while waiting else true.</param>
		public static void Wait(int waitTime, bool blocking)
		{
			DateTime startTime = DateTime.Now;
			DateTime endTime = startTime.AddMilliseconds(waitTime);

			// Busy loop: it returns at once for zero or negative times and otherwise keeps the
			// thread occupied until the end time.
			while(DateTime.Now < endTime)
			{
				if(blocking == false)
				{
					// Pumping messages keeps the window responsive while waiting but can run other
					// event handlers re-entrantly.
					System.Windows.Forms.Application.DoEvents();
				}
			}			
		}

		/// <summary>
		/// Wait for a specified amount of milliseconds. The thread will allow other threads to work while waiting.
		/// </summary>
		/// <param name="waitTime">Amount of time to wait in milliseconds.</param>
		public static void WaitNonBlocking(int waitTime)
		{
			Wait(waitTime,false);
		}

		/// <summary>
		/// Wait for a specified amount of milliseconds. The thread blocks while waiting.
		/// </summary>
		/// <param name="waitTime">Amount of time to wait in milliseconds.</param>
		public static void WaitBlocking(int waitTime)
		{
			Wait(waitTime,true);
		}

		/// <summary>
		/// Returns the current point in time and the provided text.
		/// </summary>
		/// <param name="text">Text to display together with the point in time.</param>
		/// <returns>String containing the time and the provided text.</returns>
		public static string TimeStamp(string text)
		{
			DateTime now = DateTime.Now;

			// Gives e.g. "14:03:27:045 - text". The same string is also written to the standard
			// log.
			string timestampText = now.ToString("T") + ":" + now.Millisecond.ToString("d3") + " - " + text;
			
			StdLogFile.LogFile.Log(timestampText);

			return timestampText;
		}
	}
}
