/*
 * Main window of the price checker server: on load it runs core initialization, fills the
 * settings, license and device controls from shared static classes, and may start the server on
 * its own. Saving writes the edited values back to Settings, persists settings and devices, and
 * restarts folder listening. Devices are added through DeviceInformationForm into Core.Devices,
 * which the list box shows. The start and stop buttons toggle the server and lock the settings
 * group while it runs. Minimizing moves the window into a tray icon whose menu restores it or
 * exits, and closing stops the server and releases core state.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using NewLandPriceChecker.Classes;
using NewLandPriceChecker.Classes.Objects;

namespace NewLandPriceChecker.Forms
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created by InitTray at the end of Init and read by the tray handlers and
        /// CheckStateTrayIcon; it is null before Init has run.
        /// </summary>
        private System.Windows.Forms.NotifyIcon mTrayIcon;

        public MainWindow() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Init();
        }

        /// <summary>
        /// Запускает первоначальную настройку
        /// </summary>
        public void Init() {
            // Core initialization runs before anything below reads Core.Devices, Settings or
            // License.
            Classes.Core.Initialization();
            UpdateListBoxDevices();
            tbExchangePath.Text = Classes.Settings.EXCHANGE_DIR;
            // Numbers become text by concatenation with an empty string; a null price symbol is
            // shown as empty.
            tbPollingInterval.Text = "" + Classes.Settings.POLLING_INTERVAL;
            cbAutoStart.IsChecked = Classes.Settings.AUTOSTART;
            tbServerPort.Text = "" +Classes.Settings.SERVER_PORT;
            tbViewPriceSymbol.Text = Classes.Settings.PRICE_SYMBOL??"";
            lblVersion.Content = "v. "+ Assembly.GetExecutingAssembly().GetName().Version;

            tbID.Text = Classes.License.ID ?? "";
            tbIP.Text = Utils.GetLocalIPAddress();
            lblCopyright.Text = "© Разработано ООО \"Пример Софт\"" +
                                "\r\nwww.example-soft.example";

            // Any license type other than ONLINE is shown as demo in red, together with the reason
            // held in LICENCE_MSG.
            if (License.CURRENT_LICENCE == Utils.TYPE_LIC.ONLINE) {
                lblLicInfo.Content = "Тип лицензии: ONLINE";
                lblLicInfo.Foreground = Brushes.Green;
            }
            else {
                lblLicInfo.Content = "Тип лицензии: ДЕМО по причине \"" + License.LICENCE_MSG + "\"";
                lblLicInfo.Foreground = Brushes.Red;
            }
            
            // Autostart needs both the saved flag and a license type other than NONE.
            if (Classes.Settings.AUTOSTART && License.CURRENT_LICENCE != Utils.TYPE_LIC.NONE) {
                this.StartServer();
            }

            InitTray();
        }

        

        private void btnSaveSettings_Click(object sender, RoutedEventArgs e) {
            try {
                // Values are assigned one at a time, so a polling interval of "10s" makes ToInt32
                // throw a FormatException after EXCHANGE_DIR has changed in memory but before
                // WriteSetting runs.
                Classes.Settings.EXCHANGE_DIR = tbExchangePath.Text;
                Classes.Settings.POLLING_INTERVAL = Convert.ToInt32(tbPollingInterval.Text);
                Classes.Settings.SERVER_PORT = Convert.ToInt32(tbServerPort.Text);
                Classes.Settings.AUTOSTART = cbAutoStart.IsChecked == true;
                Classes.Settings.PRICE_SYMBOL = tbViewPriceSymbol.Text;
                Classes.Settings.WriteSetting();
                Classes.Core.SaveDevices();
                // Folder listening is stopped and started again after settings and devices are
                // saved, so it runs with the values just stored.
                Classes.Core.StopListenFolders();
                Classes.Core.StartListenFolders();

            } catch(Exception ex) {
                MessageBox.Show("Не удалось сохранить настройки\r\n"+ex.Message);
            }
        }

        private void btnChangeExchangePath_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog();
            if(fb.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                tbExchangePath.Text = fb.SelectedPath;
            }
        }

        private void btnOpenExchangePath_Click(object sender, RoutedEventArgs e) {
            try {
                var psi = new ProcessStartInfo();
                // Opens the saved EXCHANGE_DIR through the shell, not the path currently typed in
                // the text box; a new path has no effect here until it is saved.
                psi.FileName = Classes.Settings.EXCHANGE_DIR;
                psi.UseShellExecute = true;
                psi.Verb = "open";
                Process.Start(psi);
            } catch (Exception ex) {
                MessageBox.Show("Не удалось открыть папку\r\n" + ex.Message);
            }
        }

        private void btnAddDevice_Click(object sender, RoutedEventArgs e) {
            ShowDeviceForm(null);
        }

        public void ShowDeviceForm(Device mOldDevice) {
            // The limit is checked before the dialog opens; for example, with COUNT_ALLOWED_DEVICE
            // of 3 and three devices in use the form never appears.
            if (Classes.Core.COUNT_DEVICE_IN_USING >= License.COUNT_ALLOWED_DEVICE) {
                MessageBox.Show("Максимальное количество устройств: "+ License.COUNT_ALLOWED_DEVICE);
                return;
            }
            DeviceInformationForm DIF;
            if (mOldDevice == null) { DIF = new DeviceInformationForm(); }
            else { DIF = new DeviceInformationForm(mOldDevice); }

            // ShowDialog blocks until the dialog sets DialogResult; only true, from Save with both
            // fields filled, adds the result to Core.Devices.
            var res = DIF.ShowDialog();
            if (res == true) {
                Core.Devices.Add(DIF.GetResult());
                UpdateListBoxDevices();

            }
        }

        private void UpdateListBoxDevices() {
            // ItemsSource is cleared first because assigning the same list instance again would
            // not make the ListBox show items added or removed in place.
            lbDevices.ItemsSource = null;
            lbDevices.ItemsSource = Classes.Core.Devices;
            lblCountDevices.Content = string.Format("Использовано {0} устройств из {1}", 
                Classes.Core.COUNT_DEVICE_IN_USING,
                Classes.License.COUNT_ALLOWED_DEVICE);
        }

        private void btnDeleteDevice_Click(object sender, RoutedEventArgs e) {
            int selectedIndex = lbDevices.SelectedIndex;
            if (selectedIndex > -1) {
                // The selected index maps straight into Core.Devices because the list box is bound
                // to that list in the same order.
                Classes.Core.Devices.RemoveAt(selectedIndex);
                UpdateListBoxDevices();
            }
        }

        private void lbDevices_MouseDown(object sender, MouseButtonEventArgs e) {
        }

        private void btnDeviceOpenSettings_Click(object sender, RoutedEventArgs e) {
            try {
                int selectedIndex = lbDevices.SelectedIndex;
                if (selectedIndex > -1) {
                    // The device's IP is opened as an http address in the default browser; any
                    // failure is caught below and reported.
                    Process.Start("http://" + Classes.Core.Devices[selectedIndex].IP);
                    UpdateListBoxDevices();
                }
            } catch (Exception ex) {
                MessageBox.Show("Не удалось открыть настройки!\r\n" + ex.Message);
            }
        }

        private void btnStartListener_Click(object sender, RoutedEventArgs e) {
            this.StartServer();                        
        }

        private void StartServer() {
            try {
                // Returns early when the server is already running, so the button and autostart
                // can both call this safely in sequence.
                if (Classes.Server.ServerIsStarted) return;

                Classes.Server.StartServer();
                // The controls switch only if ServerIsStarted reports true afterwards; a start
                // that fails without throwing leaves the window as it was. Settings stay locked
                // while the server runs.
                if (Classes.Server.ServerIsStarted) {
                    grSettings.IsEnabled = false;
                    btnStartListener.IsEnabled = false;
                    btnStopListener.IsEnabled = true;
                }
            } catch (Exception ex) {
                MessageBox.Show("Не удалось запустить сервер!");
            }
        }

        private void btnStopListener_Click(object sender, RoutedEventArgs e) {
            try {
                // Stop is always requested; settings unlock and the buttons swap only if the
                // server then reports that it is stopped.
                Classes.Server.StopServer();
                if (!Classes.Server.ServerIsStarted) {
                    grSettings.IsEnabled = true;
                    btnStartListener.IsEnabled = true;
                    btnStopListener.IsEnabled = false;
                }
            } catch(Exception ex) {
                MessageBox.Show("Не удалось остановить сервер!");
            }          
        }

        // Трей
        private void InitTray() {
            // Инициализируем компонент:
            mTrayIcon = new System.Windows.Forms.NotifyIcon();
            // Иконка для отображения в трее (Иконка должна быть в свойствах файла как Resource):
            mTrayIcon.Icon = NewLandPriceChecker.Properties.Resources.pricecheck;
            // Событие двойного щелчка мыши по иконке в трее:
            mTrayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(mTrayIcon_MouseDoubleClick);
            mTrayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(mTrayIcon_MouseClick);
            // Создание контекстного меню для трея:
            System.Windows.Forms.ContextMenu contextMenu = new System.Windows.Forms.ContextMenu();
            // Добавляем пункт контекстного меню:
            System.Windows.Forms.MenuItem menuItem1 = new System.Windows.Forms.MenuItem();
            menuItem1.Index = 0;
            menuItem1.Text = "Открыть";
            // Событие клика по пункту контекстного меню:
            menuItem1.Click += new System.EventHandler(this.MenuOpen_Click);
            // Добавляем пункт контекстного меню:
            System.Windows.Forms.MenuItem menuItem2 = new System.Windows.Forms.MenuItem();
            menuItem2.Index = 1;
            menuItem2.Text = "Выход";
            // Событие клика по пункту контекстного меню:
            menuItem2.Click += new System.EventHandler(this.MenuExit_Click);
            // Добавление в меню пунктов:
            contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { menuItem1, menuItem2 });
            // Добавление к иконке контекстного меню:
            mTrayIcon.ContextMenu = contextMenu;
        }

        // Событие клика на пункте контекстного меню:
        private void MenuOpen_Click(object sender, EventArgs e) {
            // Restoring to Normal raises StateChanged, which hides the tray icon and puts the
            // window back on the taskbar.
            WindowState = WindowState.Normal;
        }

        // Событие клика на пункте контекстного меню:
        private void MenuExit_Click(object sender, EventArgs e) {
            // Exit ends the whole application instead of only restoring or hiding the window.
            Application.Current.Shutdown();
        }

        private void mTrayIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e) {
        }

        //Событие дабл клика по иконке в трее, для отображения окна:
        private void mTrayIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e) {
            // Double-clicking the icon restores the window the same way as the Open menu item.
            WindowState = WindowState.Normal;
        }

        // Событие изменения состояния окна:
        private void Window_StateChanged(object sender, EventArgs e) {
            // Every change of window state goes through CheckStateTrayIcon to keep the taskbar
            // entry and tray icon in step.
            CheckStateTrayIcon();
        }

        // Метод для отображения/скрытия иконки в трее:
        public void CheckStateTrayIcon() {
            // Если окно свернуто, делаем иконку в трее видимой и устанавливаем текст баблуна, затем вызываем его показ.
            if (this.WindowState == WindowState.Minimized) {
                // When minimized, the window leaves the taskbar and the tray icon becomes the way
                // back to it; the 10 passed to ShowBalloonTip is its timeout in milliseconds.
                this.ShowInTaskbar = false;
                mTrayIcon.BalloonTipTitle = "Сервер NewLand PriceChecker";
                mTrayIcon.BalloonTipText = "Сервер NewLand PriceChecker";
                mTrayIcon.Text = "Сервер NewLand PriceChecker";
                mTrayIcon.ShowBalloonTip(10);
                mTrayIcon.Visible = true;
            }
            // Иначе делаем иконку в трее невидимой.
            else if (this.WindowState == WindowState.Normal) {
                mTrayIcon.Visible = false;
                this.ShowInTaskbar = true;
            }
        }

        private void Window_Closed(object sender, EventArgs e) {
            // The server is stopped before core cleanup, and the tray icon is disposed last; the
            // null check covers a window closed before Init created the icon.
            Classes.Server.StopServer();
            Classes.Core.Destroy();           
            if (mTrayIcon != null) mTrayIcon.Dispose();
        }
    }
}
