using System.Windows;

namespace NetworkManager
{
    /// <summary>
    /// Asks for the ARP PIN: the dialog result is true only for App.Mydata.ArpPinCode.
    /// </summary>
    public partial class ArpPinWindow
    {
        public ArpPinWindow()
        {
            InitializeComponent();
            pb_Pin.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = pb_Pin.Password == App.Mydata.ArpPinCode;
        }
    }
}
