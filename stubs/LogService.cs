// Stand-in for the framework's log service, which can't be had here: entries are kept in memory,
// and Query runs the statement that LogList builds over them through System.Data.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Bravevia.Phoenix.LogService
{
    public enum LogType
    {
        Information,
        Warning,
        Error
    }

    public class LogItem
    {
        public long ID { get; set; }

        public string CreateTime { get; set; }

        public bool IsHistory { get; set; }

        public string Flag { get; set; }

        public LogType Type { get; set; }

        public string StateId { get; set; }

        public string Source { get; set; }

        public string Text { get; set; }
    }

    public static class Log
    {
        static readonly List<LogItem> items = new List<LogItem>();

        /// <summary>
        /// select * from Log [where CONDITION] [order by ORDER] [limit N]
        /// </summary>
        static readonly Regex statement = new Regex(@"^\s*select \* from Log(?: where (?<where>.*?))?(?: order by (?<order>.*?))?(?: limit (?<limit>\d+))?\s*$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Raised with each new entry, on the thread that wrote it.
        /// </summary>
        public static event Action<LogItem> LogItemCallBack;

        public static void Information(string text, string source = null)
        {
            Add("Information", LogType.Information, text, source);
        }

        public static void Warning(string text, string source = null)
        {
            Add("Warning", LogType.Warning, text, source);
        }

        internal static void Error(string text, string source)
        {
            Add("Error", LogType.Error, text, source);
        }

        /// <summary>
        /// An information entry under the given flag.
        /// </summary>
        public static void Write(string flag, string text)
        {
            Add(flag, LogType.Information, text, null);
        }

        static void Add(string flag, LogType type, string text, string source)
        {
            LogItem item;
            lock (items)
            {
                item = new LogItem { ID = items.Count + 1, CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), Flag = flag, Type = type, Source = source, Text = text };
                items.Add(item);
            }
            LogItemCallBack?.Invoke(item);
        }

        /// <summary>
        /// Marks every entry so far as history.
        /// </summary>
        public static void SetHistoryID()
        {
            lock (items)
            {
                items.ForEach(item => item.IsHistory = true);
            }
        }

        /// <summary>
        /// The entries live in memory only, so there is nothing to flush.
        /// </summary>
        public static void Close()
        {
        }

        /// <summary>
        /// The condition and order go to DataTable.Select with a column per LogItem property.
        /// </summary>
        public static IEnumerable<LogItem> Query(string sql)
        {
            Match match = statement.Match(sql);
            if (!match.Success)
            {
                throw new ArgumentException("Unsupported statement: " + sql);
            }
            PropertyInfo[] properties = typeof(LogItem).GetProperties();
            DataTable table = new DataTable("Log");
            foreach (PropertyInfo property in properties)
            {
                table.Columns.Add(property.Name, property.PropertyType.IsEnum ? typeof(string) : property.PropertyType);
            }
            DataColumn itemColumn = table.Columns.Add("_Item", typeof(LogItem));
            lock (items)
            {
                foreach (LogItem item in items)
                {
                    DataRow row = table.NewRow();
                    foreach (PropertyInfo property in properties)
                    {
                        row[property.Name] = property.GetValue(item) ?? DBNull.Value;
                    }
                    row[itemColumn] = item;
                    table.Rows.Add(row);
                }
            }
            IEnumerable<LogItem> result = table.Select(match.Groups["where"].Value, match.Groups["order"].Value).Select(row => (LogItem)row[itemColumn]);
            if (match.Groups["limit"].Success)
            {
                result = result.Take(int.Parse(match.Groups["limit"].Value));
            }
            return result.ToList();
        }
    }
}
