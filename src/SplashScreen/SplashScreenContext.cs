using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Bravevia.Phoenix.Framework;

namespace Startup.SplashScreen
{
    public class SplashScreenContext : INotifyPropertyChanged
    {
        private int _progress;
        public int Progress
        {
            get { return _progress; }
            set
            {
                // The event fires even when the new value equals the old one.
                _progress = value;
                NotifyPropertyChanged("Progress");
            }
        }

        private string _splashText = string.Empty;

        public string SplashText
        {
            get { return _splashText; }
            set
            {
                _splashText = value;
                NotifyPropertyChanged("SplashText");
            }
        }

        private string _copyright;
        public string Copyright
        {
            get
            {
                if (_copyright == null)
                {
                    // The localized text is read once; later reads return this cached string.
                    _copyright = Bravevia.Phoenix.Localization.Localizer.LS("UI.BRAVEVIA", "© 2016-2021 示例科技有限公司，版权所有");
                }
                return _copyright;
            }
        }

        private string _version;

        public string Version
        {
            get
            {
                if (_version == null)
                {
                    string str = Bravevia.Phoenix.Localization.Localizer.LS("UI.VersionNum", "版本：{0}");
                    // The localized template gets the application version in place of {0}, so a
                    // version of 3.2 gives the template with 3.2 substituted.
                    _version = string.Format(str, Bootstrapper.appInfo.Version);
                }
                return _version;
            }
        }

        private string _imageUrl;
        public string ImageUrl
        {
            get
            {
                if (_imageUrl == null)
                {
                    // Later steps override earlier ones: the default bitmap, then
                    // background.<lang>.bmp if it exists, then the shell bitmap if the app runs as
                    // system shell and that file exists.
                    _imageUrl = Path.Combine(Runtime.Instance.Setting.UIDir, "SplashScreen", "background.bmp");
                    string lang = Bravevia.Phoenix.Localization.Localizer.Lang;
                    string langImage = Path.Combine(Runtime.Instance.Setting.UIDir, "SplashScreen", "background." + lang + ".bmp");
                    if (File.Exists(langImage))
                    {
                        _imageUrl = langImage;
                    }
                    if (Bootstrapper.appInfo.IsSystemShell)
                    {
                        string shellImage = Path.Combine(Runtime.Instance.Setting.UIDir, @"SplashScreen\NcTuneBackground.bmp");
                        if (File.Exists(shellImage))
                        {
                            _imageUrl = shellImage;
                        }
                    }
                }
                return _imageUrl;
            }
        }

        private BitmapImage image;
        public BitmapSource ImageSource
        {
            get
            {
                if (image == null)
                {
                    // A missing path or file returns null without caching, so the next read checks
                    // again.
                    if (string.IsNullOrWhiteSpace(ImageUrl))
                    {
                        return null;
                    }
                    if (!File.Exists(ImageUrl))
                    {
                        return null;
                    }
                    try
                    {
                        image = new BitmapImage();
                        image.BeginInit();
                        // OnLoad reads the whole image during EndInit, so the bitmap file is not
                        // kept open afterwards.
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.UriSource = new Uri(ImageUrl);
                        image.EndInit();
                    }
                    catch
                    {
                        // A decode failure leaves no half-initialized bitmap cached, and the next
                        // read retries the load.
                        image = null;
                        return null;
                    }
                }
                return image;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Without this check, raising the event with no subscribers would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
