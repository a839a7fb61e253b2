using System.Windows;

namespace Startup
{
    /// <summary>
    /// The main window shown when the runtime brings none of its own: the program's log.
    /// </summary>
    public partial class Default : Window
    {
        public Default()
        {
            this.InitializeComponent();
        }
    }
}
