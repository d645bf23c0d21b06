/*
 * Carries a message, a LyncEventCode and an IsLog flag with a Lync connection event. The
 * constructors set different combinations of these. Each constructor that takes no code sets Code
 * to LyncEventCode.Normal. An unset message stays null, and an unset IsLog stays false.
 */
using System;

namespace HelloDoor
{
    public class LyncConnectEventArgs : EventArgs
    {
        private string lyncEventMsg;
        private LyncEventCode code;
        private bool isLog;

        public string LyncEventMsg
        {
            get { return lyncEventMsg; }
            set { lyncEventMsg = value; }
        }

        public bool IsLog
        {
            get { return isLog; }
            set { isLog = value; }
        }

        public LyncEventCode Code
        {
            get { return code; }
            set { code = value; }
        }

        /// <summary>
        /// Only the code is set here, so LyncEventMsg is null and IsLog is false.
        /// </summary>
        public LyncConnectEventArgs(LyncEventCode Code)
        {
            code = Code;
        }

        public LyncConnectEventArgs(string LyncEventMsg)
        {
            lyncEventMsg = LyncEventMsg;
            code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog)
        {
            isLog = IsLog;
            code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog, string LyncEventMsg)
        {
            isLog = IsLog;
            lyncEventMsg = LyncEventMsg;
            code = LyncEventCode.Normal;
        }

        public LyncConnectEventArgs(bool IsLog, string LyncEventMsg, LyncEventCode Code)
        {
            isLog = IsLog;
            lyncEventMsg = LyncEventMsg;
            code = Code;
        }

        public LyncConnectEventArgs(bool IsLog, LyncEventCode Code)
        {
            isLog = IsLog;
            code = Code;
        }

        public LyncConnectEventArgs()
        {
            code = LyncEventCode.Normal;
        }
    }
}
