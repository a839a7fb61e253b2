/*
 * Code-behind for a password window. Confirm checks the typed password against the authentication
 * user keyed by Flag and closes with DialogResult true on success; otherwise it shows an error and
 * stays open. Cancel closes with DialogResult false.
 */
using System.Windows;
using System.Windows.Controls;
using Bravevia.Phoenix.Authentication;
using Bravevia.Phoenix.Framework;
using Bravevia.Phoenix.Localization;

namespace Startup
{
    /// <summary>
    /// Password.xaml 的交互逻辑
    /// </summary>
    public partial class Password : Window
    {
        string DefaultValue = "ncstudio";
        string Flag = "Manufacturer";
        public Password()
        {
            this.InitializeComponent();
            this.pwdManufacturer.Focus();
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            // The typed password is assigned as the user's Certificate, and IsLogin is read right
            // after to decide the outcome.
            PhoenixUser pu = Authentication.Instance[this.Flag];
            pu.Certificate = pwdManufacturer.Password;
            if (pu.IsLogin)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show(Localizer.LS("Startup.Password.InputError", "密码输入错误"));
            }
        }

        void BtnConfirm_Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
