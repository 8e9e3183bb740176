using System.ComponentModel;

namespace NetworkManager
{
    /// <summary>
    /// Keeps the ARP warning in view after a level 1 ARP alert is dismissed; it hides when the alert shows again.
    /// </summary>
    public partial class SmallArpAlert
    {
        public SmallArpAlert()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
