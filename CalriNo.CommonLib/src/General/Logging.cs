using System;
using System.Text;
using System.IO;
using System.Collections;

namespace CalriNo.CommonLib.General
{
    /// <summary>
    /// Process-wide logger reached through Instance; one StreamWriter, opened lazily and shared by
    /// all threads under thisLock.
    /// </summary>
    public class Logging : IDisposable
    {
        protected Logging()
        {
            m_strLogFile = "BaseLog.txt";
        }

        public static Logging Instance
        {
            get
            {
                return instanceLogging;
            }
        }

        /// <summary>
        /// Message levels passed to Log; higher numbers are more verbose.
        /// </summary>
        public class Levels
        {
            public const int InfoLevel = 2;
            public const int BroadcastLevel = 4;
        }

        public class ErrorLevels
        {
            public const int Error = 0;
        }

        #region Variables
        private int m_iLoggingLevel;
        private bool m_bLogConsole;
        private string m_strLogFile;
        private StreamWriter m_oLog;

        private object thisLock = new object();		// For thread synchronization
		#endregion

		#region Get/Set methods
		public string LogFile
        {
            get
            {
                return m_strLogFile;
            }
            set
            {
                m_strLogFile = value;
            }
        }

        public int LoggingLevel
        {
            get
            {
                return m_iLoggingLevel;
            }
            set
            {
                m_iLoggingLevel = value;
            }
        }

        public bool LogConsole
        {
            set
            {
                m_bLogConsole = value;
            }

            // The getter always reports false whatever was set; internal checks read m_bLogConsole
            // directly, so console output still follows the setter.
            get
            {
                return false;
            }
        }
        #endregion

        static Logging()
        {
        }

        /// <summary>
        /// Static initialisation with the empty static constructor makes the single instance
        /// created once, on first use of the type.
        /// </summary>
        private static readonly Logging instanceLogging = new Logging();

        #region Methods
        /// <summary>
        /// Dispose all system resources
        /// </summary>
        public virtual void Dispose()
        {
            // Taking the lock keeps Log from writing to the stream while it is being closed; the
            // next Log reopens the file.
            lock (thisLock)
            {
                // Dispose of our stream object if we've created one
                if (m_oLog != null)
                {
                    m_oLog.Flush();
                    m_oLog.Close();
                    m_oLog = null;
                }
            }
        }

        /// <summary>
        /// Forces message to the log file to flush
        /// </summary>
        public void ForceLog()
        {
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="piLevel">Logging Level for this message to be processed</param>
        /// <param name="pstrMessage">Message that will be logged, uses {x} insert codes for parameters</param>
        /// <param name="piParameter1"></param>
        /// <param name="piParameter2"></param>
        /// <param name="piParameter3"></param>
        public void Log(int piLevel, string pstrMessage, int piParameter1, int piParameter2, int piParameter3)
        {
			string strMessage = String.Format(pstrMessage, piParameter1, piParameter2, piParameter3);
			Log(piLevel, strMessage);
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="piLevel">Logging Level for this message to be processed</param>
        /// <param name="pstrMessage">Message that will be logged, uses {x} insert codes for parameters</param>
        /// <param name="piParameter1"></param>
        /// <param name="piParameter2"></param>
        public void Log(int piLevel, string pstrMessage, int piParameter1, int piParameter2)
        {
			string strMessage = String.Format(pstrMessage, piParameter1, piParameter2);
			Log(piLevel, strMessage);
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="piLevel">Logging Level for this message to be processed</param>
        /// <param name="pstrMessage">Message that will be logged</param>
        public void Log(int piLevel, string pstrMessage)
        {
            // Messages pass only when their level is at or below LoggingLevel, so higher numbers
            // are more verbose. Nothing is done when there is neither a file nor console output.
            if (piLevel <= LoggingLevel && ((m_strLogFile.Length > 0) || (m_bLogConsole)))
            {
                try
                {
                    if (m_strLogFile.Length > 0)
                    {
                        lock (thisLock)
                        {
                            if (m_oLog == null)
                            {
                                // Opened in append mode so earlier runs are kept; AutoFlush writes
                                // every line through at once, which is why ForceLog has nothing to
                                // do.
                                m_oLog = new StreamWriter(m_strLogFile, true);
                                m_oLog.AutoFlush = true;
                            }
                            string[] astr = {
                                DateTime.Now.ToString(),
                                ":", AppDomain.GetCurrentThreadId().ToString(),
                                " ", pstrMessage
                            };
                            // Line format: local time, ':', thread id, a space, then the message.
                            m_oLog.WriteLine(String.Concat(astr));
                        }
                    }
                    if (m_bLogConsole)
                    {
                        string[] astr = {
                                DateTime.Now.ToString(),
                                ":", AppDomain.GetCurrentThreadId().ToString(),
                                " ", pstrMessage
                            };
                        Console.WriteLine(String.Concat(astr));
                    }
                }
                catch (Exception Ex)
                {
                    // On any write failure the stream is closed and dropped, so the next call
                    // tries to open the file again instead of reusing a broken writer.
                    Dispose();
                    if (m_bLogConsole)
                    {
                        if (m_strLogFile.Length > 0)
                        {
                            Console.WriteLine("Attempting to log to " + m_strLogFile + " failed. Exception thrown.");
                        }
                        Console.WriteLine("Logging.Log - Exception 0x03d " + Ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="pstrMessage">Message that will be logged</param>
        public void Log(string pstrMessage)
        {
            // Overloads without a level log at level 1.
            Log(1, pstrMessage);
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="piLevel">Logging Level for this message to be processed</param>
        /// <param name="pstrMessage">Message that will be logged, uses {x} insert codes for parameters</param>
        /// <param name="piParameter1"></param>
        /// <param name="piParameter2"></param>
        /// <param name="piParameter3"></param>
        /// <param name="piParameter4"></param>
        public void Log(int piLevel, string pstrMessage, int piParameter1, int piParameter2, int piParameter3, int piParameter4)
        {
            // then create object array from the above 4 values.
			object[] args = new object[] { piParameter1, piParameter2, piParameter3, piParameter4 };
			string strMessage = String.Format(pstrMessage, args);
			Log(piLevel, strMessage);
        }

        public void Log(int piLevel, string pstrMessage, uint piParameter1, uint piParameter2, uint piParameter3, uint piParameter4)
        {
			object[] args = new object[] { piParameter1, piParameter2, piParameter3, piParameter4 };
			Log(piLevel, String.Format(pstrMessage, args));
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="pstrMessage">Message that will be logged, uses {x} insert codes for parameters</param>
        /// <param name="piParameter1"></param>
        /// <param name="piParameter2"></param>
        /// <param name="piParameter3"></param>
        /// <param name="piParameter4"></param>
        public void Log(string pstrMessage, int piParameter1, int piParameter2, int piParameter3, int piParameter4)
        {
            Log(1, pstrMessage, piParameter1, piParameter2, piParameter3, piParameter4);
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="pstrMessage">Message that will be logged, uses {x} insert codes for parameters</param>
        /// <param name="piParameter1"></param>
        public void Log(string pstrMessage, int piParameter1)
        {
            Log(1, pstrMessage, piParameter1);
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="pstrMessage">Message that will be logged, uses {x} insert codes for parameters</param>
        /// <param name="piParameter1"></param>
        /// <param name="piParameter2"></param>
        /// <param name="piParameter3"></param>
        public void Log(string pstrMessage, int piParameter1, int piParameter2, int piParameter3)
        {
            Log(1, pstrMessage, piParameter1, piParameter2, piParameter3);
        }

        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="pstrMessage">Message that will be logged, uses {x} insert codes for parameters</param>
        /// <param name="piParameter1"></param>
        /// <param name="piParameter2"></param>
        public void Log(string pstrMessage, int piParameter1, int piParameter2)
        {
            Log(1, pstrMessage, piParameter1, piParameter2);
        }


        /// <summary>
        /// Output Log Messages to file and/or console
        /// </summary>
        /// <param name="pstrMessage">Message that will be logged, uses {x} insert codes for parameters</param>
        /// <param name="piParameter1"></param>
        public void Log(int piLevel, string pstrMessage, int piParameter1)
        {
            // Just call regular format method
            // Message contain will have to use 0 for the parameter number
			string strMessage = String.Format(pstrMessage, piParameter1);
			Log(piLevel, strMessage);
        }
        #endregion

        #region Byte Logging
        /// <summary>
        /// Bytes per dump line; DisplayString must hold exactly this many placeholders.
        /// </summary>
        private const int DisplayByteSize = 16;
        private const string DisplayString = "{0:x2} {1:x2} {2:x2} {3:x2} {4:x2} {5:x2} {6:x2} {7:x2} {8:x2} {9:x2} {10:x2} {11:x2} {12:x2} {13:x2} {14:x2} {15:x2}";

        /// <summary>
        /// Outputs byte data to the log file/console similar to the normal logging methods
        /// </summary>
        /// <param name="piLevel">The logging level needed to output this log message on</param>
        /// <param name="pbyteData">The data to be logged</param>
        /// <param name="piStart">Begin position in the byte array</param>
        /// <param name="piLength">Number of bytes to log</param>
        public void LogBytes(int piLevel, byte[] pbyteData, int piStart, int piLength)
        {
            if (piLevel <= LoggingLevel)
            {
                if ((m_strLogFile.Length == 0) && (!m_bLogConsole))
                {
                    return;
                }

                lock (thisLock)
                try
                {
                    // The file is opened here only for level 0 calls; at other levels bytes go to
                    // the file only if Log already opened it. Like Log, this method holds thisLock
                    // while it uses the writer.
                    if ((m_strLogFile.Length > 0) && (m_oLog == null) && (piLevel == 0))
                    {
                        m_oLog = new StreamWriter(m_strLogFile, true);
                        m_oLog.AutoFlush = true;
                    }

                    int iByteCount = 0;
                    StringBuilder sb = new StringBuilder(piLength);
                    if ((m_oLog != null) && (piLevel == 0))
                    {
                        // Dump all of the buffer into the output file or console
                        string[] astr = {
                            DateTime.Now.ToString(),
                            ":", AppDomain.GetCurrentThreadId().ToString(),
                            " Data size 0x03d ", piLength.ToString(), ":"
                        };
                        m_oLog.WriteLine(String.Concat(astr));
                    }
                    if (m_bLogConsole)
                    {
                        string[] astr = {
                            DateTime.Now.ToString(),
                            ":", AppDomain.GetCurrentThreadId().ToString(),
                            " Data size 0x03d ", piLength.ToString(), ":"
                        };
                        Console.WriteLine(String.Concat(astr));
                    }
                    object[] array = new object[DisplayByteSize];
                    // Walks the range in 16-byte steps. Example: 40 bytes give two full lines and
                    // a final line of 8.
                    for (int i = piStart; i < piStart + piLength;)
                    {
                        // Strict less-than sends a range ending exactly on a line boundary to the
                        // partial branch, which still prints all remaining bytes.
                        if (i + DisplayByteSize < piStart + piLength)
                        {
                            for (int j = 0; j < DisplayByteSize; j++)
                            {
                                array[j] = pbyteData[i + j];
                            }
                            sb.Append(String.Format("                " + DisplayString + ((m_oLog != null) ? m_oLog.NewLine : "\r\n"), array));
                        }
                        else
                        {
                            // The last line builds its own format string of just the remaining
                            // count of placeholders.
                            array = new object[piStart + piLength - i];

                            // Add the first part of the line
                            string str = "{0:x2}";
                            array[0] = pbyteData[i];
                            for (int j = i + 1; j < piStart + piLength; j++)
                            {
                                str += " {" + (j - i).ToString() + ":x2}";
                                array[j - i] = pbyteData[j];
                            }
                            sb.Append(String.Format("                " + str + ((m_oLog != null) ? m_oLog.NewLine : "\r\n"), array));
                        }

                        // Each hex line is about three characters per byte, so for any non-empty
                        // range this is reached after the first line and output is written line by
                        // line.
                        if (sb.Length >= piLength)
                        {
                            if (m_oLog != null)
                            {
                                m_oLog.Write(sb.ToString());
                            }
                            if (m_bLogConsole)
                            {
                                Console.Write(sb.ToString());
                            }
                            sb = new StringBuilder(piLength);
                        }

                        i += DisplayByteSize;
                    }
                    if (sb.Length > 0)
                    {
                        if (m_oLog != null)
                        {
                            m_oLog.Write(sb.ToString());
                        }
                        if (m_bLogConsole)
                        {
                            Console.Write(sb.ToString());
                        }
                    }
                    if (iByteCount != 0)
                    {
                        if (m_oLog != null)
                        {
                            m_oLog.WriteLine();
                        }
                        if (m_bLogConsole)
                        {
                            Console.WriteLine();
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (m_bLogConsole)
                    {
                        if (m_strLogFile.Length > 0)
                        {
                            Console.WriteLine("Attempting to log to " + m_strLogFile + " failed. Exception thrown.");
                        }
                        Console.WriteLine("Logging.LogBytes - Exception 0x03d " + Ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Outputs byte data to the log file/console similar to the normal logging methods
        /// </summary>
        /// <param name="pbyteData">The data to be logged</param>
        /// <param name="piStart">Begin position in the byte array</param>
        /// <param name="piLength">Number of bytes to log</param>
        public void LogBytes(byte[] pbyteData, int piStart, int piLength)
        {
            LogBytes(1, pbyteData, piStart, piLength);
        }
        #endregion

        #region Support for Temp Logging
        ArrayList stringArray = new System.Collections.ArrayList();

        /// <summary>
        /// Stores entries in memory only; they are never written to the file or console.
        /// </summary>
        public void LogTemp(string opCode, int intValue)
        {
            lock (thisLock)
                stringArray.Add(opCode + ":  " + intValue.ToString());
        }

        public void LogTemp(int piLevel, string opCode, int intValue)
        {
            if (piLevel <= LoggingLevel)
            {
                LogTemp(opCode, intValue);
            }
        }

        #endregion
    }
}
