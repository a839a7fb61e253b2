using System.Windows;

namespace Startup.SplashScreen
{
    /// <summary>
    /// The splash screen; its data context is a SplashScreenContext.
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        public SplashScreenWindow()
        {
            this.InitializeComponent();
        }
    }
}
