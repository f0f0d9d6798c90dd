using System;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.IO;
using System.Windows.Forms;

namespace Velnoto
{
    /// <summary>
    /// 파일에 Trace를 저장하는 Log class입니다.
    /// </summary>
    public class TraceLog : ILogger
    {
        #region 멤버변수

        private bool bUseLog;

        #endregion

        /// <summary>
        /// 기본 생성자입니다.
        /// </summary>
        public TraceLog()
        {
        }

        /// <summary>
        /// 로그 사용유무를 설정합니다.
        /// </summary>
        /// <param name="uselog">
        /// 로그사용 유무 (True || False)
        /// </param>
        public void SetUsing(string uselog)
        {
            // Only "true", in any letter case, turns logging on; any other text turns it off.
            this.bUseLog = uselog.ToLower() == "true";
        }

        /// <summary>
        /// 초기화를 수행합니다.
        /// </summary>
        public void Initialize()
        {
            // SetUsing must run before this, or no listener is added and nothing is written.
            if (!this.bUseLog)
                return;

            // 기본 폴더 생성
            if (!Directory.Exists(Application.UserAppDataPath))
                Directory.CreateDirectory(Application.UserAppDataPath);

            // Append keeps earlier runs' entries, and the stream stays open while the listener
            // holds it.
            var strFile = new FileStream(Application.UserAppDataPath + "\\VelnotoTrace.log", FileMode.Append);
            // Each line reaches the file at once, without an explicit Flush.
            Trace.AutoFlush = true;
            var textWriterTraceListener = new TextWriterTraceListener(strFile, "VelnotoTrace");
            Trace.Listeners.Add(textWriterTraceListener);
        }

        /// <summary>
        /// 로그를 저장합니다.
        /// </summary>
        /// <param name="message">
        /// 저장메세지
        /// </param>
        public void Log(string message)
        {
            if (this.bUseLog)
                Trace.WriteLine(string.Format("{0} :: {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), message));
        }
    }
}
