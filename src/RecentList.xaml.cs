/*
 * Shows the main page's game list in a list box; picking an entry makes the main page navigate to
 * that game's Url, so it can be played again.
 */
using System;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace ObnoVia
{
    /// <summary>
    /// 历史记录
    /// </summary>
    public partial class RecentList : PhoneApplicationPage
    {
        public RecentList()
        {
            InitializeComponent();
            GameListBox.ItemsSource = MainPage.m_GameList;
        }

        //再玩一次
        private void GameListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GameInfo game = GameListBox.SelectedItem as GameInfo;
            if (game != null)
            {
                MainPage.GetMainPage().Navigate(new Uri(game.Url));
            }
        }
    }
}
