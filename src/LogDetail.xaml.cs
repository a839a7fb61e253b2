using System.Windows;

namespace Startup
{
    /// <summary>
    /// One log entry in full; LogList fills the text boxes.
    /// </summary>
    public partial class LogDetail : Window
    {
        public LogDetail()
        {
            this.InitializeComponent();
        }
    }
}
