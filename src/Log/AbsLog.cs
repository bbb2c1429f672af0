using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Tiger.Common.Log
{
    /// <summary>
    /// the base class implements TigerLog interface.
    /// it implements all the interface functions except OpenWriter()
    /// </summary>
    public abstract class AbsLog : TigerLog
    {
        /// <summary>
        /// Per-severity switches. All start true, so every level is written until RecordLevel
        /// changes them.
        /// </summary>
        private bool _recordInfo;
        private bool _recordDebug;
        private bool _recordWarning;
        private bool _recordErr;
                
        /// <summary>
        /// constructor
        /// </summary>
        public AbsLog()
        {
            _recordInfo = true;
            _recordDebug = true;
            _recordWarning = true;
            _recordErr = true;
        }
                      

        /// <summary>
        /// Means to open a channel for log
        /// </summary>
        /// <param name="sev">the severity of the message</param>
        /// <returns>A TextWriter to write message into</returns>
        protected abstract TextWriter OpenWriter(TigerLogInfoSeverity sev);

        /// <summary>
        /// set the indicators of 
        /// </summary>
        /// <param name="info">indicates if info should be recorded</param>
        /// <param name="debug">indicates if debug should be recorded</param>
        /// <param name="warning">indicates if warning should be recorded</param>
        /// <param name="err">indicates if err should be recorded</param>
        public void RecordLevel(bool info, bool debug, bool warning, bool err)
        {
            _recordInfo = info;
            _recordDebug = debug;
            _recordWarning = warning;
            _recordErr = err;
        }

        /// <summary>
		/// Wirte a message to described file
		/// </summary>
		/// <param name="msg">Message to be written</param>
		public void WriteInfo(string msg)
		{
            WriteInfo(TigerLogInfoSeverity.Info, msg);
		}


		/// <summary>
		/// The same function as WriteInfo(string msg) except it allow format string to output args.
		/// </summary>
		/// <param name="msg">format string</param>
		/// <param name="paramList">arguments to be formatted</param>
		public void WriteInfo(string msg, params object[] paramList)
		{
            WriteInfo(TigerLogInfoSeverity.Info, msg, paramList);
		}

        /// <summary>
		/// Wirte a message to described file
		/// </summary>
		/// <param name="msg">Message to be written</param>
		public void WriteInfo(TigerLogInfoSeverity sev, string msg)
		{
            // Filtering happens before the lock, so suppressed levels cost no locking or I/O.
            if (!NeedRecord(sev)) return;
			// lock(this) keeps open, write and close together, so concurrent calls never
			// interleave lines or race on the file. Outside code locking this instance shares the
			// same lock.
			lock(this)
			{
                TextWriter tw = OpenWriter(sev);
                // OpenWriter may return null to drop the message, as FakeLog always does.
                if (tw != null)
                {
                    try
                    {
                        tw.WriteLine(msg);
                    }
                    finally
                    {
                        // Runs even when writing throws, so a writer is never left open.
                        CloseWriter(tw);
                    }
                }
			}
		}


        /// <summary>
        /// The same function as WriteInfo(string msg) except it allow format string to output args.
        /// </summary>
        /// <param name="msg">format string</param>
        /// <param name="paramList">arguments to be formatted</param>
        public void WriteInfo(TigerLogInfoSeverity sev, string msg, params object[] paramList)
		{
            if (!NeedRecord(sev)) return;
			lock(this)
			{
                TextWriter tw = OpenWriter(sev);
                if (tw != null)
                {
                    try
                    {
                        // String.Format runs inside the try, so a FormatException from a bad
                        // format string still closes the writer.
                        tw.WriteLine(String.Format(msg, paramList));
                    }
                    finally
                    {
                        CloseWriter(tw);
                    }
                }
			}
		}

		/// <summary>
		/// write exception to log file.
		/// </summary>
		/// <param name="ex">the exception to be logged</param>
		public void WriteErr(System.Exception ex)
		{
            // Checks the Err switch directly, with the same effect as NeedRecord(Err).
            if (!_recordErr) return;
			lock(this)
			{
                TextWriter tw = OpenWriter(TigerLogInfoSeverity.Err);
                if (tw != null)
                {
                    try
                    {
                        // Write, not WriteLine: ParseErr already ends every line with CRLF.
                        tw.Write(ParseErr(ex));
                    }
                    finally
                    {
                        CloseWriter(tw);
                    }
                }
			}
		}

        /// <summary>
        /// Close the output stream
        /// </summary>
        /// <param name="w">the stream to be closed</param>
        protected virtual void CloseWriter(TextWriter w)
        {
            // Flush before Close so buffered text reaches the stream. Close still runs if Flush
            // throws.
            try
            {
                w.Flush();
            }
            finally
            {
                w.Close();
            }
        }

        /// <summary>
        /// return the message of an exception
        /// </summary>
        /// <param name="ex">the exception to be parsed</param>
        /// <returns>the message of the exception</returns>
        protected string ParseErr(System.Exception ex)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
            System.Exception me = ex;
            // Walks the InnerException chain, one line per exception, outermost first.
            while (me != null)
            {
                // ExternalException types such as COM and Win32 errors also show their ErrorCode
                // in parentheses.
                if (me is ExternalException)
                {
                    ExternalException me2 = (ExternalException)me;
                    sb.AppendFormat("[{0}]:{1}({2})\r\n", me2.Source, me2.Message, me2.ErrorCode);
                }
                else
                    sb.AppendFormat("[{0}]:{1}\r\n", me.Source, me.Message);
                me = me.InnerException;
            }

            // Loader exceptions are listed only for the outermost exception, not for inner ones.
            // ex must not be null here.
            Type ttex = typeof(ReflectionTypeLoadException);
            if (ex.GetType().Equals(ttex) || ex.GetType().IsSubclassOf(ttex))
            {
                ReflectionTypeLoadException ee = (ReflectionTypeLoadException)ex;
                foreach (Exception e in ee.LoaderExceptions)
                {
                    sb.AppendFormat("[{0}]:{1}\r\n", e.Source, e.Message);
                }
            }

            // The stack trace is added only when Debug recording is on, even though this is an Err
            // entry.
            if (_recordDebug)
            {
                sb.Append("#######################\r\n");
                sb.Append(ex.StackTrace);
                sb.Append("\r\n#######################\r\n\r\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// check if a given severity of information should be recorded
        /// </summary>
        /// <param name="sev">severity of information</param>
        /// <returns>true if should be recored</returns>
        private bool NeedRecord(TigerLogInfoSeverity sev)
        {
            // Any severity outside the four named values is never recorded.
            if (sev == TigerLogInfoSeverity.Info)
                return _recordInfo;
            else if (sev == TigerLogInfoSeverity.Debug)
                return _recordDebug;
            else if (sev == TigerLogInfoSeverity.Warning)
                return _recordWarning;
            else if (sev == TigerLogInfoSeverity.Err)
                return _recordErr;
            else
                return false;
        }

	}
}
