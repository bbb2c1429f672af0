using System.IO;

namespace Tiger.Common.Log
{
    /// <summary>
    /// 本类继承自AbsLog，完成输出到null的工作
    /// </summary>
    public class FakeLog : AbsLog
    {
        /// <summary>
        /// Means to open a channel for log
        /// </summary>
        /// <returns>A TextWriter to write message into</returns>
        protected override TextWriter OpenWriter(TigerLogInfoSeverity sev) { return null; }

        /// <summary>
        /// Close the output stream
        /// </summary>
        /// <param name="w"></param>
        protected override void CloseWriter(TextWriter w)
        {
        }
    }
}
