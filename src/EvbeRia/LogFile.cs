using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace MELTAZA.Vienna.MelriRex.Common
{
	public class LogFile: IDisposable
	{
		String regLocation = "Software\\EvvoDorAT\\MelriRex";
		private const string FILE_NAME = "MelriRexLog_";
		private const string VISTA_FILE_LOCATION = "C:\\ProgramData\\MelriRex";
		private const string VISTA_DEFAULT_DRIVE = "C:\\";
		protected TextWriter writer=null;
		protected FileStream stream=null;

		protected string filename;

		public LogFile(string source)
		{
			lock(this)
			{
				try
				{
					// Activate logging?
					if(IsLoggingActivated)
					{
						DateTime now = DateTime.Now;
						// The name holds the creation time and the source, e.g.
						// "MelriRexLog_09_05_07_Comm.log". Create overwrites a file with the same
						// second and source.
						filename = GetLogFilePath() +
							"\\" + FILE_NAME +
							string.Format("{0:d2}_{1:d2}_{2:d2}",now.Hour,now.Minute,now.Second) +
							"_" +
							source +
							".log";

						stream = new FileStream(filename,FileMode.Create);
						writer = new StreamWriter(stream);
					}
					else
					{
						stream = null;
						writer=null;
					}
				}
				catch( System.UnauthorizedAccessException )
				{
					stream = null;
					writer=null;
				}
				catch( System.IO.IOException )
				{
					stream = null;
					writer=null;
				}
			}
		}

		protected LogFile()
		{
		}

		/// <summary>
		/// This property indicates if logging is activated on the current system.
		/// </summary>
		protected bool IsLoggingActivated
		{
			get
			{
				// Return code
				bool retVal = false;
				
				// Version for Logging is hard code in application
				byte[] logVersion = {0x00,0xAA,0x55,0x44,0x11,0xEE,0x5A,0xA5};



				// Get Logging Reg Key
				RegistryKey regKey = Registry.CurrentUser.CreateSubKey(regLocation);
				// Logging is on only when LogControl holds exactly the same bytes as logVersion,
				// in the same order. A missing value or any other length leaves it off.
				// CreateSubKey creates the key if it is absent.
				byte[] regVal = (byte[]) regKey.GetValue("LogControl");

				// If Reg entry exists, check if it is equal to the logging version hard coded in the app
				if(regVal != null)
				{
					if(regVal.Length == logVersion.Length)
					{
						bool  logFlag = true;
						for(int i=0; i<regVal.Length; ++i)
						{
							if(regVal[i] != logVersion[i])
							{
								logFlag = false;
								break;
							}
						}

						if(logFlag == true)
						{
							retVal = true;
						}
					}
				}

				return retVal;
			}
		}

		/// <summary>
		/// Writes the text to the logfile.
		/// </summary>
		/// <param name="text">Text to write in the logfile.</param>
		/// <param name="crlf"><c>true</c> if a new line shall be generated after the text</param>
		/// <param name="live">currently unused</param>
		public void Log(string text, bool crlf, bool live)
		{
			lock(this)
			{
				if(writer!=null)
				{
					// Format message
					DateTime now = DateTime.Now;
					// Gives e.g. "14:03:27,045:  text" with the culture's long time pattern.
					string message = string.Format("{0:T},{1}:  {2}",now,now.Millisecond.ToString("d3"),text);

					if(crlf)
					{
						writer.WriteLine(message);
					}
					else
					{
						writer.Write(message);
					}
				}
			};
		}

		public void Log(string text)
		{
			Log(text,true,true);
		}

		public void Log(string text,bool crlf)
		{
			Log(text,crlf,true);
		}

		public void Log(string text, byte [] data)
		{
			string str = text + ": ";
			for(int i=0; i< data.Length;++i)
			{
				// Each byte is right-aligned to width 3 and followed by a space, e.g. 7 becomes "
				// 7 ".
				str += string.Format("{0,3} ",data[i]);
			}
			Log(str,true,true);
		}

		public void Log(string text, double [,] data)
		{
			byte[] b = new byte[data.GetLength(0)];
			for(int i=0; i < data.GetLength(0); ++i)
			{
				// Only the first column of each row is logged, with each value cast to byte.
				b[i] = (byte)data[i,0];
			}
			Log(text,b);
		}

		public virtual void Close()
		{
			lock(this)
			{
				if(writer!=null)
				{
					writer.Close();
					writer=null;
				}
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Close();
		}

		#endregion

		protected bool IsOsVistaOrLater()
		{
			Boolean retVal = false;
			// Major version 6 or higher means Vista or later.
			if(Environment.OSVersion.Version.Major >= 6)
				retVal = true;
			return retVal;
		}

		protected string GetLogFilePath()
		{
			string logPath;						// return value of private data path

			// Check OS Version
			if(this.IsOsVistaOrLater())			// "normal" for Vista (and with UAC restrictions maybe Win7)
			{
				DirectoryInfo di = new DirectoryInfo(VISTA_DEFAULT_DRIVE);			// check for C:
				if(di.Exists)																// if there, check for Vista Logging file location
				{
					di = new DirectoryInfo(VISTA_FILE_LOCATION);					// set Path for Logging file location
					if(!di.Exists)																 // if not existing, create directory
					{
						di.Create();

					}
					logPath = VISTA_FILE_LOCATION;											// Set return value
				}
				else																		   // if VISTA_DEFAULT_DRIVE does not exist take own application start path for logging
				{
					logPath = Application.StartupPath;
				}
			}
			else																	// OS is < Windows Vista
			{
				logPath = Application.StartupPath;								// set own application start path as logging location
			}

			// get location of "ApplicationData"
			string appDataPath = Application.UserAppDataPath;

			return logPath;
		}
	}

	
	public class StdLogFile : LogFile
	{
		private const string STD_FILE_NAME = "MelriRexLog.log";
		private const int STD_LOG_FILE_SIZE_BYTES = 5242880;			// 5MByte

		private System.Windows.Forms.Timer flushTimer;

		static StdLogFile stdLogFile=null;

		private StdLogFile(string fname)
		{
			try
			{
				// Only for normal Logfile
				// Activate logging?
				if(IsLoggingActivated)
				{
					// Set standard logging location
					filename = GetLogFilePath() +
						"\\" + STD_FILE_NAME;				
					// Append keeps the entries of earlier runs in the one standard file, so its
					// size is trimmed on Close.
					stream = new FileStream(filename,FileMode.Append);		
					writer = new StreamWriter(stream);

					// A Windows Forms timer ticks on the thread running the message loop, so
					// flushes only happen while messages are pumped.
					flushTimer = new System.Windows.Forms.Timer();
					flushTimer.Interval = 5000;
					flushTimer.Tick += new EventHandler(flushTimer_Tick);
					flushTimer.Enabled=true;
				}
				else
				{
					stream = null;
					writer=null;
				}
			}
			catch( System.UnauthorizedAccessException )
			{
				stream = null;
				writer=null;
			}
			catch( System.IO.IOException )
			{
				stream = null;
				writer=null;
			}
		}

		private void flushTimer_Tick(object sender, EventArgs e)
		{
			// Close clears the shared instance, so a tick after closing does nothing.
			if(stdLogFile != null)
			{
				stdLogFile.Flush();
			}
		}


		public static StdLogFile LogFile
		{
			get{ return GetStdLogFile(); }
		}

		public static StdLogFile GetStdLogFile()
		{
			if(stdLogFile!=null)
				return stdLogFile;
			
			stdLogFile = new StdLogFile(STD_FILE_NAME);

			return stdLogFile;
		}

		public override void Close()
		{
			lock(this)
			{
				// The writer must release the file before LimitFileSize reopens and rewrites it.
				base.Close();
				LimitFileSize(filename);
				// Clearing the shared instance makes the next GetStdLogFile call create a new one,
				// which reopens the file in append mode.
				stdLogFile=null;
			}
		}

		public void Delete()
		{
			lock(this)
			{
				if(filename==null)
					return;

				// Closing first releases the file before it is deleted.
				Close();
				FileInfo fi = new FileInfo(filename);
				if(fi!=null)
				{
					fi.Delete();
				}
			}
		}

		#region IDisposable Members

		public new void Dispose()
		{
			Close();
		}

		#endregion

		/// <summary>
		/// As Windows is very restrictive when writing files in system folders the standard logfile needs to be kept as small as possible.
		/// This method checks for the size of the log file and deletes the oldest entries beyond the maximum size.
		/// </summary>
		/// <param name="fname">File whose size shall be limited.</param>
		protected void LimitFileSize(String fname)
		{
			if(fname == null)
			{
				return;
			}

			FileInfo fi = new FileInfo(filename);

			if(fi.Length > STD_LOG_FILE_SIZE_BYTES)
			{
				Stream inputFile = new FileStream(filename,FileMode.Open);
				TextReader reader = new StreamReader(inputFile);
				byte[] textFile = System.Text.Encoding.UTF8.GetBytes(reader.ReadToEnd());
				inputFile.Close();
				inputFile=null;
				inputFile = new FileStream(filename,FileMode.Create);
				inputFile.Write(textFile,textFile.Length - STD_LOG_FILE_SIZE_BYTES, STD_LOG_FILE_SIZE_BYTES);
				inputFile.Close();
			}
		}

		/// <summary>
		/// Flushes the currently open logfile to disk.
		/// </summary>
		protected void Flush()
		{
			lock(this)
			{
				if(writer!=null)
				{
					writer.Flush();
				}
			}
		}

	}
}
