/*
 * Tests the source logs and the standard log against real files next to the program and a binary
 * value in the current user's registry. The constructor writes the expected control value, which
 * switches logging on, before each test. Dispose closes the standard log, deletes its file and any
 * source logs, and removes the value, so no test sees another test's output. Source log files are
 * found by their name pattern rather than by an exact name.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MELTAZA.Vienna.MelriRex.Common.Tests
{
	/// <summary>
	/// One class, so the standard log singleton and the registry value are never shared by two tests at once.
	/// </summary>
	public class LogFileTests : IDisposable
	{
		const string RegLocation = "Software\\EvvoDorAT\\MelriRex";
		static readonly byte[] LogVersion = {0x00,0xAA,0x55,0x44,0x11,0xEE,0x5A,0xA5};
		static readonly string StdLogPath = Application.StartupPath + "\\MelriRexLog.log";
		static readonly string NL = Environment.NewLine;

		public LogFileTests()
		{
			SetLogControl(LogVersion);
		}

		public void Dispose()
		{
			StdLogFile.LogFile.Close();
			File.Delete(StdLogPath);
			foreach(string f in SourceLogs("leg1").Concat(SourceLogs("off")))
			{
				File.Delete(f);
			}
			Registry.CurrentUser.CreateSubKey(RegLocation).DeleteValue("LogControl", false);
		}

		static void SetLogControl(byte[] value)
		{
			// CreateSubKey opens the key if it exists, so the same call works whether or not the
			// key exists yet.
			Registry.CurrentUser.CreateSubKey(RegLocation).SetValue("LogControl", value, RegistryValueKind.Binary);
		}

		static string[] SourceLogs(string source)
		{
			string prefix = Application.StartupPath + "\\MelriRexLog_";
			return Directory.GetFiles(Path.GetDirectoryName(StdLogPath))
				.Where(f => f.StartsWith(prefix) && f.EndsWith("_" + source + ".log")).ToArray();
		}

		static string ReadShared(string path)
		{
			// FileShare.ReadWrite lets the test read the file while the standard log still holds
			// it open for writing.
			using(StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				return reader.ReadToEnd();
			}
		}

		[Fact]
		public void SourceLogHoldsEachFormOfLogAsTimestampedText()
		{
			using(LogFile log = new LogFile("leg1"))
			{
				log.Log("alpha");
				log.Log("beta", false);
				log.Log("bytes", new byte[] {1, 2, 255});
				log.Log("matrix", new double[,] {{3, 9}, {4.7, 9}});
			}

			string[] files = SourceLogs("leg1");
			Assert.Single(files);
			// Matches one log prefix: any text ending in a digit, a comma, three digits and two
			// spaces.
			string stamp = @"[^\n]*\d,\d{3}:  ";
			// Logging "beta" with false adds no line break, so the next prefix follows it
			// directly. The expected matrix line keeps only the first column, with 4.7 shown as 4.
			Assert.Matches("^" + stamp + "alpha" + NL + stamp + "beta" + stamp + "bytes:   1   2 255 " + NL +
				stamp + "matrix:   3   4 " + NL + "$", File.ReadAllText(files[0]));
		}

		[Fact]
		public void LoggingStaysOffUnlessTheRegistryValueMatches()
		{
			byte[] changed = (byte[])LogVersion.Clone();
			// Changing one bit of the last byte gives a value of the right length with one wrong
			// byte. The list then covers a missing value, a value one byte short and a changed
			// value.
			changed[7] ^= 0x01;
			byte[][] values = {null, LogVersion.Take(7).ToArray(), changed};

			foreach(byte[] value in values)
			{
				if(value == null)
				{
					Registry.CurrentUser.CreateSubKey(RegLocation).DeleteValue("LogControl", false);
				}
				else
				{
					SetLogControl(value);
				}

				using(LogFile log = new LogFile("off"))
				{
					log.Log("nothing");
				}
				Assert.Empty(SourceLogs("off"));
			}
		}

		[Fact]
		public void StandardLogAppendsAcrossCloseAndDeleteRemovesIt()
		{
			StdLogFile.LogFile.Log("first line");
			StdLogFile.LogFile.Close();
			StdLogFile.LogFile.Log("second line");
			StdLogFile.LogFile.Close();

			string text = File.ReadAllText(StdLogPath);
			int first = text.IndexOf("first line" + NL);
			Assert.True(first >= 0);
			Assert.True(text.IndexOf("second line" + NL) > first);

			// Disposing the singleton closes it like Close does, and the next use still appends to
			// the same file.
			using(LogFile log = StdLogFile.LogFile)
			{
				log.Log("third line");
			}
			StdLogFile.LogFile.Log("fourth line");
			StdLogFile.LogFile.Close();
			text = File.ReadAllText(StdLogPath);
			Assert.Contains("third line" + NL, text);
			Assert.Contains("fourth line" + NL, text);

			StdLogFile.LogFile.Delete();
			Assert.False(File.Exists(StdLogPath));
		}

		[Fact]
		public void CloseKeepsTheNewestFiveMegabytes()
		{
			// 5300 lines of 500 characters together pass five megabytes, so Close must cut the
			// file down to 5242880 bytes while keeping the last line whole.
			string line = new string('\u00e4', 500);
			for(int i = 0; i < 5300; ++i)
			{
				StdLogFile.LogFile.Log(line);
			}
			StdLogFile.LogFile.Log("last line \u00e4");
			StdLogFile.LogFile.Close();

			Assert.Equal(5242880, new FileInfo(StdLogPath).Length);
			Assert.EndsWith(":  last line \u00e4" + NL, File.ReadAllText(StdLogPath));
		}

		[Fact]
		public void OnlyTheNonBlockingWaitLetsTheFlushTimerWrite()
		{
			StdLogFile.LogFile.Log("waiting line");

			DateTime start = DateTime.Now;
			// During a blocking wait the flush timer cannot write, so the line has not reached the
			// file yet.
			Misc.WaitBlocking(5500);
			Assert.True((DateTime.Now - start).TotalMilliseconds >= 5500);
			Assert.DoesNotContain("waiting line", ReadShared(StdLogPath));

			start = DateTime.Now;
			Misc.WaitNonBlocking(5500);
			Assert.True((DateTime.Now - start).TotalMilliseconds >= 5500);
			Assert.Contains("waiting line", ReadShared(StdLogPath));
		}

		[Fact]
		public void TimeStampReturnsTimeMillisecondsAndTextAndLogsIt()
		{
			DateTime before = DateTime.Now;
			string stamped = Misc.TimeStamp("stamped text");
			DateTime after = DateTime.Now;

			Match m = Regex.Match(stamped, "^(.+):(\\d{3}) - stamped text$");
			Assert.True(m.Success, stamped);
			Assert.Contains(m.Groups[1].Value, new[] {before.ToString("T"), after.ToString("T")});

			StdLogFile.LogFile.Close();
			Assert.Contains(":  " + stamped + NL, File.ReadAllText(StdLogPath));
		}
	}
}
