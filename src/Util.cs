/*
 * Extension helpers that turn a System.Drawing icon into a WPF image source and give a label an
 * access-key underscore.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Drawing;

namespace Startup
{
    static class Util
    {
        /// <summary>
        /// 将图标转换为资源对象
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        internal static System.Windows.Media.ImageSource ToImageSource(this Icon icon)
        {
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }

        /// <summary>
        /// 尝试添加快捷键标识符
        /// </summary>
        /// <param name="input">输入源</param>
        /// <returns></returns>
        internal static string TryAddKeyboardAccelerator(this string input)
        {
            // Example: "Save" becomes "_Save", while "Save_As" is returned unchanged because any
            // underscore counts as an existing accelerator.
            if (input.Contains('_')) return input;
            return '_' + input;
        }
    }
}
