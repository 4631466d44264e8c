/*
 * Modal dialog that collects a device name and IP address, either blank for a new device or
 * prefilled from an existing one, and hands the device back through GetResult once ShowDialog has
 * returned true.
 */
using System.Windows;
using NewLandPriceChecker.Classes;
using NewLandPriceChecker.Classes.Objects;

namespace NewLandPriceChecker.Forms
{
    /// <summary>
    /// Interaction logic for DeviceInformationForm.xaml
    /// </summary>
    public partial class DeviceInformationForm : Window
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used until Save creates a device; in
        /// edit mode it is the caller's own object, so saving changes that object in place.
        /// </summary>
        Device CurrentDevice;

        public DeviceInformationForm()
        {
            InitializeComponent();
        }

        public DeviceInformationForm(Device CurrentDevice)
        {
            InitializeComponent();

            this.CurrentDevice = CurrentDevice;
            tbDeviceName.Text = this.CurrentDevice.Name;
            tbDeviceIP.Text = this.CurrentDevice.IP;
        }

        public Device GetResult() {
            return CurrentDevice;
        }

        private void btnDeviceCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void btnDeviceAdd_Click(object sender, RoutedEventArgs e)
        {
            // Only exactly empty text is rejected, so a name made of spaces passes; on rejection
            // the dialog stays open and DialogResult is left unset.
            if (tbDeviceIP.Text == "" || tbDeviceName.Text == "" ) {
                MessageBox.Show("Заполните обязательные поля!");
                return;
            }

            if(CurrentDevice == null) {
                CurrentDevice = new Device();
            }
            CurrentDevice.Name = tbDeviceName.Text;
            CurrentDevice.IP = tbDeviceIP.Text;
            this.DialogResult = true;
            Close();    
        }
    }
}
