/*
 * Main window: the constructor runs Core initialization, starts the UDP server and refreshes the
 * status texts once immediately, then every second on the UI thread.
 */
using NewLandPriceChecker.Classes;
using NewLandPriceChecker.Classes.Objects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace NewLandPriceChecker
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Core.Initialization();
            Server.StartServer();
            // Called directly so the texts are filled before the first timer tick one second
            // later.
            Run_Tick(null, null);
            MyTimer.Tick += Run_Tick;
            MyTimer.Interval = TimeSpan.FromSeconds(1);
            MyTimer.Start();
        }

        private DispatcherTimer MyTimer = new DispatcherTimer();

        private void Run_Tick(object sender, EventArgs e)
        {
            TextBlockStatus.Text = License.LICENCE_MSG;
            TextBlockActiveDevice.Text = "Активных устройств " + Core.COUNT_DEVICE_IN_USING + " из " + License.COUNT_ALLOWED_DEVICE;
            // Today's date is passed as dd.MM.yyyy text for the count of articles changed today.
            TextBlockInfo.Text = "Файлов загружено: " + SQLQuery.CountLoadedFiles() + " Цен с сегодня:" + SQLQuery.CountArtFromLastModifiedDT(DateTime.Now.ToString("dd.MM.yyyy"));
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mItem = (MenuItem)sender;
            String strItem = (String)mItem.Header;
            new FormShowDevices().ShowDialog();
        }

        private void TestFind_Click(object sender, RoutedEventArgs e)
        {
            // The results replace the list view's items on each search.
            List<Art> list = SQLQuery.FindArtsByString(TextBoxSerachString.Text);
            ListViewFoundArts.ItemsSource = list;
        }


        private void ButtonTuning_Click(object sender, RoutedEventArgs e)
        {
            new FormConfiguration().ShowDialog();
        }

    }
}
