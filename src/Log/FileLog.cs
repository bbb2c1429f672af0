using System.IO;

namespace Tiger.Common.Log
{
    /// <summary>
    /// the class output log to a file
    /// </summary>
    public class FileLog : AbsLog
    {
        /// <summary>
        /// 16777216 = 16 x 1024 x 1024 bytes.
        /// </summary>
        private const int MAX_LOG_SIZE = 16777216; //16MB
        /// <summary>
        /// Backups run from .1 to .4.
        /// </summary>
        private const int MAX_LOG_FILE = 4;

        private string _logFile;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="file"></param>
		public FileLog(string file)
		{
            _logFile = file;
		}

        /// <summary>
        /// Means to open a channel for log
        /// </summary>
        /// <returns>A TextWriter to write message into</returns>
        protected override TextWriter OpenWriter(TigerLogInfoSeverity sev)
        {
            FileInfo lfi = new FileInfo(_logFile);

            SysUtil.InsureDirExists(lfi.Directory);

            // Size is checked before each write, so the file can pass the limit by one message
            // before it rotates.
            if (lfi.Exists && lfi.Length > MAX_LOG_SIZE)
            {
                // Shifts from the oldest down (.3 to .4, .2 to .3, .1 to .2), deleting the old .4
                // first, so no move lands on an existing file.
                for (int i = MAX_LOG_FILE; i > 1; i--)
                {
                    FileInfo bk1 = new FileInfo(_logFile + "." + i.ToString());
                    FileInfo bk2 = new FileInfo(_logFile + "." + (i - 1).ToString());
                    if (bk2.Exists)
                    {
                        if (bk1.Exists)
                        {
                            bk1.Delete();
                        }
                        bk2.MoveTo(bk1.FullName);
                    }
                }
                // The live file becomes .1. The Append open below then starts a fresh file.
                lfi.MoveTo(_logFile + ".1");
            }
            return new StreamWriter(new FileStream(_logFile, FileMode.Append,
                FileAccess.Write));
        }
    }
}
