// Stand-in for what the phone's XAML compiler generates for each page of ObnoVia: the x:Name
// fields and InitializeComponent, which loads the page's XAML.
#pragma warning disable 649 // the fields are set by Application.LoadComponent
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace ObnoVia
{
    public partial class App
    {
        public void InitializeComponent()
        {
            LoadComponent(this, new Uri("/ObnoVia;component/App.xaml", UriKind.Relative));
        }
    }

    public partial class MainPage
    {
        internal Grid LayoutRoot;
        internal Grid ContentPanel;
        internal WebBrowser Web;
        internal ProgressBar ProgBar;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/ObnoVia;component/MainPage.xaml", UriKind.Relative));
        }
    }

    public partial class Game
    {
        internal Grid LayoutRoot;
        internal ProgressBar WebProgress;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/ObnoVia;component/Game.xaml", UriKind.Relative));
        }
    }

    public partial class RecentList
    {
        internal Grid LayoutRoot;
        internal ListBox GameListBox;

        public void InitializeComponent()
        {
            Application.LoadComponent(this, new Uri("/ObnoVia;component/RecentList.xaml", UriKind.Relative));
        }
    }
}
