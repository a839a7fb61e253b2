using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Startup
{
    /// <summary>
    /// P/Invoke declarations. NetGetJoinInformation returns a buffer that holds the name; the
    /// caller reads it as a string and frees it with NetApiBufferFree.
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// Flags for SetThreadExecutionState. Continus combined with System or Display keeps the
        /// request in effect until it is changed. Continus alone clears an earlier request.
        /// </summary>
        [Flags]
        internal enum ExecutionFlag : uint
        {
            // Forces the system to be in the working state by resetting the system idle timer.
            System = 0x00000001,

            // Forces the display to be on by resetting the display idle timer.
            Display = 0x00000002,

            // Informs the system that the state being set should remain in effect until the next call that uses
            // ES_CONTINUOUS and one of the other state flags is cleared.
            Continus = 0x80000000
        }

        /// <summary>
        /// 读取文件的值（INI文件也是ASCII格式）
        /// </summary>
        /// <param name="section">关键字</param>
        /// <param name="key">文件内容的主键</param>
        /// <param name="def"></param>
        /// <param name="retVal"></param>
        /// <param name="size"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        internal static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 获取加强系统到该计算机或从该计算机断开连接的当前状态。
        /// </summary>
        /// <param name="server">指向字符串的指针，指定远程计算机的名称的无域计算机名。如果查询本地计算机，则指定参数为null。</param>
        /// <param name="domain">指向接收域名称的内存地址指针。</param>
        /// <param name="status">加入或连接到域工作站的类型。</param>
        /// <returns>如果函数成功NERR_Success返回NERR_Success。否则返回相应的错误代码。</returns>
        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

        /// <summary>
        /// Frees a buffer that a Netapi32 function allocated.
        /// </summary>
        [DllImport("Netapi32.dll")]
        internal static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Returns the previous execution state, or 0 when the call fails.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern uint SetThreadExecutionState(ExecutionFlag flags);
    }
}
