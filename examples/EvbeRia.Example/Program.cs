using System;

namespace MELTAZA.Vienna.MelriRex.Common.Example
{
	/// <summary>
	/// Shows how a MelriRex program uses the common library: a per-source log, the standard log and the helpers.
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Logs the connection settings and each line of text for the source named first, and prints each line time-stamped.
		/// </summary>
		/// <param name="args">Source name, then any number of lines of text.</param>
		/// <returns>0 when done, 1 without arguments.</returns>
		public static int Main(string[] args)
		{
			// Without a source name there is no log to name, so it returns 1 before any file is
			// created.
			if(args.Length == 0)
			{
				Console.WriteLine("usage: EvbeRia.Example <source> [text ...]");
				return 1;
			}

			ConnectionType type = ConnectionType.Bluetooth;
			ConnectionMethod method = ConnectionMethod.Automatic;
			BaudeRates rate = BaudeRates.Baud_115200;

			LogFile log = new LogFile(args[0]);
			// Each setting is logged both by its enum name and by its integer value.
			log.Log(string.Format("Connection: {0} ({1}), {2} ({3}), {4} ({5})",
				type, (int)type, method, (int)method, rate, (int)rate));

			for(int i=1; i<args.Length; ++i)
			{
				log.Log(args[i]);
				Console.WriteLine(Misc.TimeStamp(args[i]));
			}

			// Give the flush timer of the standard log the time to tick once
			Misc.WaitNonBlocking(5500);

			// Both logs are closed before exit, so their pending lines reach the files.
			log.Close();
			StdLogFile.LogFile.Close();
			return 0;
		}
	}
}
