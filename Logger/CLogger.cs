using System;
using System.IO;
using System.Text;

namespace Logger
{
    /// <remarks>
    /// Class CLogger
    /// Provides one function for files to log statements.
    /// </remarks>
    public class CLogger
    {
        private const int DEFAULT_MAX_LOG_SIZE_MB = 20;     // default log file max size.

        private StreamWriter m_swLogFile;                   // the output file.
        private string m_sLogFileName;                      // file name of the log file to open for appending.
        private string m_sPath;                             // path to store the log file in case log size maxed.
        private string m_sAbsolutePath;                     // absolute path to the log file.
        private int m_iMaxFileSizeMB;                       // max file size of the log file.
        private StringBuilder m_sbMsg = new StringBuilder();// used for create the output line.
        private bool m_bWrapErrorRecoveryAttemptedOnce;     // used to prevent recursive-induced crash
        private bool m_bLogErrorRecoveryAttemptedOnce;      // used to prevent recursive-induced crash

        public CLogger()
        {
            m_bWrapErrorRecoveryAttemptedOnce = false;
            m_bLogErrorRecoveryAttemptedOnce = false;
        }

        /// <remarks>
        /// Function: Initialize
        /// Purpose: Open the log file using the default log max size.
        /// Parameters:
        ///		sPath: path to existing folder that holds the log file.
        /// Parameters:
        ///		sLogFileName: path to open for appending the log output.
        /// </remarks>
        public void Initialize(string sPath, string sLogFileName)
        {
            Initialize(sPath, sLogFileName, DEFAULT_MAX_LOG_SIZE_MB);
        }

        /// <remarks>
        /// Function: Initialize
        /// Purpose: Allow instantiator to overwrite the default log max size.
        /// Parameters:
        ///		sPath: path to existing folder that holds the log file.
        /// Parameters:
        ///		sLogFileName: path to open for appending the log output.
        /// Parameters:
        ///		iMaxFileSizeMB: the maximum file size of the log file; if exceeded, then the
        ///		                log file is emptied and logging starts over.
        /// </remarks>
        public void Initialize(string sPath, string sLogFileName, int iMaxFileSizeMB)
        {
            m_sPath = sPath;
            m_sLogFileName = sLogFileName;
            m_iMaxFileSizeMB = iMaxFileSizeMB;
            m_sAbsolutePath = m_sPath + "\\" + m_sLogFileName;
            m_swLogFile = new StreamWriter(m_sAbsolutePath, true);
        }

        /// <remarks>
        /// Function: Terminate
        /// Purpose: Perform actions like file close.
        /// Parameters: none
        /// </remarks>	
        public void Terminate()
        {
            if (m_swLogFile != null)
            {
                m_swLogFile.Dispose();
            }
        }

        /// <remarks>
        /// Function: WrapLogFileOnMaxSize
        /// Purpose: Private method to check for the write file stream length
        ///		and empty the existing file if max length reached.
        /// Parameters: none
        /// Notes:	close write file stream, truncate the file,
        ///			then create a new write file stream.
        ///         error recovery is only done once to avoid recursion.
        /// </remarks>
        private void WrapLogFileOnMaxSize()
        {
            if (m_swLogFile.BaseStream.Length >= (long)m_iMaxFileSizeMB * (1024 * 1024))
            {
                try
                {
                    m_swLogFile.Dispose();

                    FileStream fs = new FileStream(m_sAbsolutePath, 
                        FileMode.Create, 
                        FileAccess.Write);

                    if (null != fs)
                    {
                        fs.Dispose();
                        m_swLogFile = new StreamWriter(m_sAbsolutePath, true);
                    }
                }
                catch
                {
                    if (false == m_bWrapErrorRecoveryAttemptedOnce)
                    {
                        m_bWrapErrorRecoveryAttemptedOnce = true;
                        RepairFile();
                    }
                    else
                        throw;
                }
            }
        }

        /// <remarks>
        /// Function: RepairFile
        /// Purpose: Avoid StreamWriter objects from piling up, but
        /// 	still preserve the existing log file.
        /// Parameters: none
        /// </remarks>
        private void RepairFile()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}\\{1}_{2}", m_sPath, DateTime.Now.ToString("yyyyMMddHHmmsss"), 
                m_sLogFileName);

            if (m_swLogFile != null)
            {
                m_swLogFile.Dispose();
                File.Move(m_sAbsolutePath, sb.ToString());
                m_swLogFile = new StreamWriter(m_sAbsolutePath, true);
            }		
        }

        /// <remarks>
        /// Function: LogInformation
        /// Purpose: Log passed message as information.
        /// Parameters:
        ///		sMessage: string to log
        /// </remarks>
        public void LogInformation(string sMessage)
        {
            lock(m_sbMsg)
            {
                LogMessage(LogSeverity.INFORMATION, sMessage);
            }
        }

        /// <remarks>
        /// Function: LogInformation
        /// Purpose: Log passed message as information.
        /// Parameters:
        /// 	sMessage: string to log
        ///		sType: extra context info
        /// </remarks>
        public void LogInformation(string sMessage, LogType sType)
        {
            lock(m_sbMsg)
            {
                LogMessage(LogSeverity.INFORMATION, sType, sMessage);
            }		
        }

        /// <remarks>
        /// Function: LogInformation
        /// Purpose: Log passed message as information.
        /// Parameters:
        /// 	sClass: string, class calling this method
        ///		sMethod: string, method calling this method
        ///		sMessage: string to log
        /// </remarks>
        public void LogInformation(string sClass, string sMethod, string sMessage)
        {
            lock(m_sbMsg)
            {
                m_sbMsg.Remove(0, m_sbMsg.Length);
                m_sbMsg.AppendFormat("{0}:{1}:{2}",
                    sClass, sMethod, sMessage);
                LogMessage(LogSeverity.INFORMATION, m_sbMsg.ToString());
            }
        }

        /// <remarks>
        /// Function: LogInformation
        /// Purpose: Log passed message as information.
        /// Parameters:
        /// 	iErrorCode: number associated with sMessage
        ///		sMessage: string to log
        /// </remarks>
        public void LogInformation(int iErrorCode, string sMessage)
        {
            lock(m_sbMsg)
            {
                m_sbMsg.Remove(0, m_sbMsg.Length);
                m_sbMsg.AppendFormat("{0}:{1}",
                    iErrorCode.ToString(), sMessage);
                LogMessage(LogSeverity.INFORMATION, m_sbMsg.ToString());
            }			
        }

        /// <remarks>
        /// Function: LogWarning
        /// Purpose: Log passed message as warning.
        /// Parameters:
        ///		sMessage: string to log
        /// </remarks>
        public void LogWarning(string sMessage)
        {
            lock(m_sbMsg)
            {
                LogMessage(LogSeverity.WARNING, sMessage);
            }
        }

        /// <remarks>
        /// Function: LogWarning
        /// Purpose: Log passed message as warning.
        /// Parameters:
        /// 	sMessage: string to log
        ///		sType: extra context info
        /// </remarks>
        public void LogWarning(string sMessage, LogType sType)
        {
            lock(m_sbMsg)
            {
                LogMessage(LogSeverity.WARNING, sType, sMessage);
            }		
        }

        /// <remarks>
        /// Function: LogWarning
        /// Purpose: Log passed message as warning.
        /// Parameters:
        /// 	sClass: string, class calling this method
        ///		sMethod: string, method calling this method
        ///		sMessage: string to log
        /// </remarks>
        public void LogWarning(string sClass, string sMethod, string sMessage)
        {
            lock(m_sbMsg)
            {
                m_sbMsg.Remove(0, m_sbMsg.Length);
                m_sbMsg.AppendFormat("{0}:{1}:{2}",
                    sClass, sMethod, sMessage);
                LogMessage(LogSeverity.WARNING, m_sbMsg.ToString());
            }
        }

        /// <remarks>
        /// Function: LogWarning
        /// Purpose: Log passed message as warning.
        /// Parameters:
        /// 	iErrorCode: number associated with sMessage
        ///		sMessage: string to log
        /// </remarks>
        public void LogWarning(int iErrorCode, string sMessage)
        {
            lock(m_sbMsg)
            {
                m_sbMsg.Remove(0, m_sbMsg.Length);
                m_sbMsg.AppendFormat("{0}:{1}",
                    iErrorCode.ToString(), sMessage);
                LogMessage(LogSeverity.WARNING, m_sbMsg.ToString());
            }			
        }

        /// <remarks>
        /// Function: LogError
        /// Purpose: Log passed message as error.
        /// Parameters:
        /// 	sMessage: string to log
        /// </remarks>
        public void LogError(string sMessage)
        {
            lock(m_sbMsg)
            {
                LogMessage(LogSeverity.ERROR, sMessage);
            }
        }

        /// <remarks>
        /// Function: LogError
        /// Purpose: Log passed message as error.
        /// Parameters:
        /// 	sMessage: string to log
        ///		sType: extra context info
        /// </remarks>
        public void LogError(string sMessage, LogType sType)
        {
            lock(m_sbMsg)
            {
                LogMessage(LogSeverity.ERROR, sType, sMessage);
            }		
        }

        /// <remarks>
        /// Function: LogError
        /// Purpose: Log passed message as error.
        /// Parameters:
        /// 	sClass: string, class calling this method
        ///		sMethod: string, method calling this method
        ///		sMessage: string to log
        /// </remarks>
        public void LogError(string sClass, string sMethod, string sMessage)
        {
            lock(m_sbMsg)
            {
                m_sbMsg.Remove(0, m_sbMsg.Length);
                m_sbMsg.AppendFormat("{0}:{1}:{2}",
                    sClass, sMethod, sMessage);
                LogMessage(LogSeverity.ERROR, m_sbMsg.ToString());
            }
        }

        /// <remarks>
        /// Function: LogError
        /// Purpose: Log passed message as error.
        /// Parameters:
        /// 	iErrorCode: number associated with sMessage
        ///		sMessage: string to log
        /// </remarks>
        public void LogError(int iErrorCode, string sMessage)
        {
            lock(m_sbMsg)
            {
                m_sbMsg.Remove(0, m_sbMsg.Length);
                m_sbMsg.AppendFormat("{0}:{1}",
                    iErrorCode.ToString(), sMessage);
                LogMessage(LogSeverity.ERROR, m_sbMsg.ToString());
            }			
        }

        /// <remarks>
        /// Function: LogIt
        /// Purpose: Log passed message level of passed severity.
        /// Parameters:
        ///		sLog: enum designating log severity of the event
        /// Parameters:
        ///		sMessage: string, string to log
        /// </remarks>
        public void LogIt(LogSeverity sLog, string sMessage)
        {
            lock(m_sbMsg)
            {
                LogMessage(sLog, sMessage);
            }
        }

        /// <remarks>
        /// Function: LogIt
        /// Purpose: Log passed message level of passed severity.
        /// Parameters:
        /// 	sLog: enum designating log severity of the event
        ///		sType: extra context info
        /// Parameters:
        ///		sMessage: string, string to log
        /// </remarks>
        public void LogIt(LogSeverity sLog, LogType sType, string sMessage)
        {
            lock(m_sbMsg)
            {
                LogMessage(sLog, sType, sMessage);
            }
        }

        /// <summary>
        /// Function: LogIt
        /// Purpose: Log passed message level of passed severity.
        /// Parameters:
        /// 	sLog: enum designating log severity of the event
        ///		sType: extra context info
        ///		tType: type of test performed
        /// Parameters:
        ///		sMessage: string, string to log
        /// </summary>
        public void LogIt(LogSeverity sLog, LogType sType, TestType tType, string sMessage)
        {
            lock(m_sbMsg)
            {
                LogMessage(sLog, sType, tType, sMessage);
            }		
        }
        
        /// <remarks>
        /// Function: LogMessage
        /// Purpose: Log passed message level of passed severity.
        /// Parameters:
        ///		logSeverity: enum designating log severity of the event
        /// 	logType: extra context info
        ///		testType: type of test performed
        ///		sMessage: string, string to log
        /// </remarks>
        private void LogMessage(LogSeverity logSeverity, LogType logType, TestType testType, string sMessage)
        {
            string sLogType = "";

            switch(logSeverity)
            {
                case LogSeverity.ERROR:
                    sLogType = "Error";
                    break;
                case LogSeverity.INFORMATION:
                    sLogType = "Information";
                    break;
                case LogSeverity.WARNING:
                    sLogType = "Warning";
                    break;
                case LogSeverity.FAILURE:
                    sLogType = "Failure";
                    break;
            }

            string sType = "";

            switch(logType)
            {
                case LogType.CONNECTIVITY:
                    sType = "Connectivity";
                    break;                                        
                case LogType.PERFORMANCE:
                    sType = "Performance";
                    break;
            }

            string sTestType = "";

            switch(testType)
            {
                case TestType.HTTP:
                    sTestType = "HTTP";
                    break;
                case TestType.ICMP:
                    sTestType = "ICMP";
                    break;
            }

            m_sbMsg.Remove(0, m_sbMsg.Length);

            m_sbMsg.AppendFormat("{0},{1},{2},{3},{4}", 
                DateTime.Now.ToString(), sLogType, sType, sMessage, sTestType);

            try
            {
                WrapLogFileOnMaxSize();
                m_swLogFile.WriteLine(m_sbMsg);
                m_swLogFile.Flush();
            }
            catch
            {
                if (false == m_bLogErrorRecoveryAttemptedOnce)
                {
                    m_bLogErrorRecoveryAttemptedOnce = true;
                    RepairFile();
                    m_swLogFile?.WriteLine(m_sbMsg);
                    m_swLogFile?.Flush();
                }
                else
                    throw;
            }
        }

        /// <remarks>
        /// Function: LogMessage
        /// Purpose: Log passed message level of passed severity.
        /// Parameters:
        ///		logSeverity: enum designating log severity of the event
        /// 	logType: extra context info
        ///		sMessage: string, string to log
        /// </remarks>
        private void LogMessage(LogSeverity logSeverity, LogType logType, string sMessage)
        {
            string sLogType = "";

            switch(logSeverity)
            {
                case LogSeverity.ERROR:
                    sLogType = "Error";
                    break;
                case LogSeverity.INFORMATION:
                    sLogType = "Information";
                    break;
                case LogSeverity.WARNING:
                    sLogType = "Warning";
                    break;
                case LogSeverity.FAILURE:
                    sLogType = "Failure";
                    break;
            }

            string sType = "";

            switch(logType)
            {
                case LogType.CONNECTIVITY:
                    sType = "Connectivity";
                    break;                                        
                case LogType.PERFORMANCE:
                    sType = "Performance";
                    break;
            }

            m_sbMsg.Remove(0, m_sbMsg.Length);

            m_sbMsg.AppendFormat("{0},{1},{2},{3}", 
                DateTime.Now.ToString(), sLogType, sType, sMessage);

            try
            {
                WrapLogFileOnMaxSize();
                m_swLogFile.WriteLine(m_sbMsg);
                m_swLogFile.Flush();
            }
            catch
            {
                if (false == m_bLogErrorRecoveryAttemptedOnce)
                {
                    m_bLogErrorRecoveryAttemptedOnce = true;
                    RepairFile();
                    m_swLogFile?.WriteLine(m_sbMsg);
                    m_swLogFile?.Flush();
                }
                else
                    throw;
            }
        }

        /// <remarks>
        /// Function: LogMessage
        /// Purpose: Log passed message level of passed severity.
        /// Parameters:
        /// 	logSeverity: enum designating log severity of the event
        ///		sMessage: string, string to log
        /// </remarks>
        private void LogMessage(LogSeverity logSeverity, string sMessage)
        {
            string sLogType = "";

            switch(logSeverity)
            {
                case LogSeverity.ERROR:
                    sLogType = "Error";
                    break;
                case LogSeverity.INFORMATION:
                    sLogType = "Information";
                    break;
                case LogSeverity.WARNING:
                    sLogType = "Warning";
                    break;
                case LogSeverity.FAILURE:
                    sLogType = "Failure";
                    break;
            }

            m_sbMsg.Remove(0, m_sbMsg.Length);
            
            m_sbMsg.AppendFormat("{0},{1},{2}", 
                DateTime.Now.ToString(), sLogType, sMessage);

            try
            {
                WrapLogFileOnMaxSize();
                m_swLogFile.WriteLine(m_sbMsg);
                m_swLogFile.Flush();
            }
            catch
            {
                if (false == m_bLogErrorRecoveryAttemptedOnce)
                {
                    m_bLogErrorRecoveryAttemptedOnce = true;
                    RepairFile();
                    m_swLogFile?.WriteLine(m_sbMsg);
                    m_swLogFile?.Flush();
                }
                else
                    throw;
            }
        }

        public enum LogSeverity
        {
            ERROR,
            WARNING,
            INFORMATION,
            FAILURE
        }

        public enum LogType
        {
            CONNECTIVITY,
            PERFORMANCE
        }

        public enum TestType
        {
            HTTP,
            ICMP
        }
    }
}
