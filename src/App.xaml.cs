/*
 * Loads the app's XAML, then creates a phone frame, keeps it in RootFrame and makes it the root
 * visual.
 */
using System.Windows;
using Microsoft.Phone.Controls;

namespace ObnoVia
{
    public partial class App : Application
    {
        /// <summary>
        /// 应用的根框架
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;
        }
    }
}
