/*
 * Shows a modal dialog whose text, caption, button labels and system icon are set at construction,
 * and whose two static entry points build an instance and block in ShowDialog until it closes. The
 * result field starts as Cancel and only the OK handler changes it, so ShowOKCancel reads Cancel
 * back after the cancel button, the title-bar close or any other way out.
 */
using System.Drawing;
using System.Windows;

namespace Startup
{
    /// <summary>
    /// Modal message box whose buttons carry the given, localized texts.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Starting at Cancel lets every close other than BtnOK_Click report Cancel without a
        /// handler of its own.
        /// </summary>
        MessageBoxResult result = MessageBoxResult.Cancel;

        /// <summary>
        /// A null cancelText leaves out the cancel button.
        /// </summary>
        CustomMessageBox(string text, string caption, string okText, string cancelText, MessageBoxImage image)
        {
            this.InitializeComponent();
            this.Title = caption;
            this.txtText.Text = text;
            Icon icon = GetIcon(image);
            if (icon != null)
            {
                this.imgIcon.Source = icon.ToImageSource();
            }
            this.btnOK.Content = okText.TryAddKeyboardAccelerator();
            if (cancelText == null)
            {
                // Collapsed rather than Hidden, so the missing cancel button takes no layout
                // space.
                this.btnCancel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.btnCancel.Content = cancelText.TryAddKeyboardAccelerator();
            }
        }

        public static void ShowOK(string text, string caption, string okText, MessageBoxImage image)
        {
            new CustomMessageBox(text, caption, okText, null, image).ShowDialog();
        }

        /// <summary>
        /// OK when the OK button was clicked; Cancel when the box was closed any other way.
        /// </summary>
        public static MessageBoxResult ShowOKCancel(string text, string caption, string okText, string cancelText, MessageBoxImage image)
        {
            CustomMessageBox box = new CustomMessageBox(text, caption, okText, cancelText, image);
            box.ShowDialog();
            // Read only after ShowDialog returns, when the click handler has already run.
            return box.result;
        }

        static Icon GetIcon(MessageBoxImage image)
        {
            // MessageBoxImage.Stop and Hand share Error's value and so also get SystemIcons.Error,
            // while None falls to default and returns null, leaving the image empty.
            switch (image)
            {
                case MessageBoxImage.Error:
                    return SystemIcons.Error;
                case MessageBoxImage.Question:
                    return SystemIcons.Question;
                case MessageBoxImage.Warning:
                    return SystemIcons.Warning;
                case MessageBoxImage.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }

        void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the value is in place when ShowDialog returns in ShowOKCancel.
            this.result = MessageBoxResult.OK;
            Close();
        }

        void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
