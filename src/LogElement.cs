/*
 * Holds one log entry for the list: its time, flag, type, state id, source, text and whether it
 * counts as history. The parameterless constructor starts every string at empty and Type at its
 * default. The second constructor copies each field from a log-service item, including the history
 * mark.
 */
using System;
using Bravevia.Phoenix.LogService;

namespace Startup
{
    public class LogElement
    {
        /// <summary>
        /// Entries marked true are hidden unless the list shows history. The list sets this mark as
        /// entries fall past its current window or when it is cleared.
        /// </summary>
        public bool IsHistoryLog { get; set; }

        private string createTime;
        public string CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        private string flag;
        public string Flag
        {
            get { return flag; }
            set { flag = value; }
        }

        private LogType type;
        public LogType Type
        {
            get { return type; }
            set { type = value; }
        }


        private string stateId;
        public string StateId
        {
            get { return stateId; }
            set { stateId = value; }
        }



        private string source;
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }



        public LogElement()
        {
            createTime = string.Empty;
            flag = string.Empty;
            type = default(LogType);
            stateId = string.Empty;
            source = string.Empty;
            text = string.Empty;
        }

        public LogElement(LogItem item)
        {
            this.createTime = item.CreateTime;
            this.IsHistoryLog = item.IsHistory;
            this.flag = item.Flag;
            this.type = item.Type;
            this.stateId = item.StateId;
            this.source = item.Source;
            this.text = item.Text;
        }
    }
}
