using System;

namespace Tiger.Common.Log
{
    /// <summary>
    /// the message serverity
    /// </summary>
    public enum TigerLogInfoSeverity
    {
        /// <summary>
        /// AbsLog gives each level its own switch. The numbers set no threshold, so enabling Err
        /// does not enable Warning.
        /// </summary>
        Info = 0,
        /// <summary>
        /// In AbsLog the Debug switch also decides whether exception stack traces are written.
        /// </summary>
        Debug = 1,
        Warning = 2,
        /// <summary>
        /// WriteErr output is filtered by the Err switch.
        /// </summary>
        Err = 3
    }

    #region TigerLog interface definition

    /// <summary>
    /// TigerLog接口，负责把message在特定的channel输出
    /// </summary>
    public interface TigerLog
    {
        /// <summary>
        /// set the indicators of 
        /// </summary>
        /// <param name="info">indicates if info should be recorded</param>
        /// <param name="debug">indicates if debug should be recorded</param>
        /// <param name="warning">indicates if warning should be recorded</param>
        /// <param name="err">indicates if err should be recorded</param>
        void RecordLevel(bool info, bool debug, bool warning, bool err);

        /// <summary>
        /// Wirte a message to described file
        /// </summary>
        /// <param name="msg">Message to be written</param>
        void WriteInfo(string msg);

        /// <summary>
        /// The same function as WriteInfo(string msg) except it allow format string to output args.
        /// </summary>
        /// <param name="msg">format string</param>
        /// <param name="paramList">arguments to be formatted</param>
        void WriteInfo(string msg, params object[] paramList);

        /// <summary>
        /// Wirte a message to described file
        /// </summary>
        /// <param name="msg">Message to be written</param>
        void WriteInfo(TigerLogInfoSeverity sev,string msg);

        /// <summary>
        /// The same function as WriteInfo(string msg) except it allow format string to output args.
        /// </summary>
        /// <param name="sev">severity of the message</param> 
        /// <param name="msg">format string</param>
        /// <param name="paramList">arguments to be formatted</param>
        void WriteInfo(TigerLogInfoSeverity sev,string msg, params object[] paramList);

        /// <summary>
        /// write exception to log file.
        /// </summary>
        /// <param name="ex">the exception to be logged</param>
        void WriteErr(System.Exception ex);
    }
    #endregion
}
