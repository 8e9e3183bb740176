/*
 * Shows a gateway MAC alert in one of three states and decides what dismissing or relearning
 * requires. State 0 acts directly. State 1 needs a PIN from ArpPinWindow to relearn and swaps to a
 * SmallArpAlert on OK. State 2 needs the PIN for both actions. Relearning stores and saves the
 * current default gateway MAC, while dismissing records an ARP suspend value, and the window is
 * hidden rather than closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace NetworkManager
{
    public partial class ArpAlertWindow
    {
        public List<string> Sitesdown = new List<string>();
        /// <summary>
        /// Valid values are 0, 1 or 2. Any other value matches no case in either button handler, so
        /// neither button hides the window.
        /// </summary>
        private readonly int _status;
        /// <summary>
        /// A single SmallArpAlert is created with this window and reused: state 1 shows it on OK,
        /// and every activation of this window hides it again.
        /// </summary>
        public SmallArpAlert Smallarp = new SmallArpAlert();

        public ArpAlertWindow(int failstatus)
        {
            _status = failstatus;

            InitializeComponent();
        }

        /// <summary>
        /// In state 2 the PIN dialog must return true, because a cancelled or closed dialog leaves
        /// DialogResult false or null and the alert stays up. SetSuspendTime returns early in state
        /// 2, so an accepted PIN only hides the window.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            switch (_status)
            {
                case 0:
                    SetSuspendTime();
                    Hide();
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    return;
                case 1:
                    SetSuspendTime();
                    Hide();
                    Smallarp.Show();
                    return;
                case 2:
                    var arppin = new ArpPinWindow();
                    arppin.ShowDialog();
                    if (arppin.DialogResult == true)
                    {
                        SetSuspendTime();
                        Hide();
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    }
                    return;
            }
        }

        /// <summary>
        /// Maps the combo index to ArpSuspendTime: 0→0, 1→5, 2→30, 3→60, 4→240. Each non-zero
        /// choice starts rtview.MyArpSuspendTimer, so index 2 sets 30 and starts the timer. State 2
        /// returns before writing anything, and an index of -1 matches no case.
        /// </summary>
        private void SetSuspendTime()
        {
            switch (cb_Suspend.SelectedIndex)
            {
                case 0:
                    if (_status == 2)
                        return;

                    App.Mydata.ArpSuspendTime = 0;

                    break;
                case 1:
                    if (_status == 2)
                        return;

                    App.Mydata.ArpSuspendTime = 5;
                    var mywindow = (MainWindow)Application.Current.MainWindow;
                    mywindow?.rtview.MyArpSuspendTimer.Start();
                    break;
                case 2:
                    if (_status == 2)
                        return;

                    App.Mydata.ArpSuspendTime = 30;
                    var mywindow2 = (MainWindow)Application.Current.MainWindow;
                    mywindow2?.rtview.MyArpSuspendTimer.Start();
                    break;
                case 3:
                    if (_status == 2)
                        return;

                    App.Mydata.ArpSuspendTime = 60;
                    var mywindow3 = (MainWindow)Application.Current.MainWindow;
                    mywindow3?.rtview.MyArpSuspendTimer.Start();
                    break;
                case 4:
                    if (_status == 2)
                        return;

                    App.Mydata.ArpSuspendTime = 240;
                    var mywindow4 = (MainWindow)Application.Current.MainWindow;
                    mywindow4?.rtview.MyArpSuspendTimer.Start();
                    break;
            }
        }


        /// <summary>
        /// Only the suspend controls depend on the state: they are visible for states 0 and 1 and
        /// hidden for state 2, where SetSuspendTime ignores them.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            btnClose.Content = App.Languages.CurrentLanguage["OK"];
            switch (_status)
            {
                case 0:
                    lbl_Suspend.Visibility = Visibility.Visible;
                    cb_Suspend.Visibility = Visibility.Visible;


                    return;
                case 1:
                    lbl_Suspend.Visibility = Visibility.Visible;
                    cb_Suspend.Visibility = Visibility.Visible;

                    return;
                case 2:
                    lbl_Suspend.Visibility = Visibility.Hidden;
                    cb_Suspend.Visibility = Visibility.Hidden;

                    return;
            }
        }


        private void Window_Activated(object sender, EventArgs e)
        {
            btnClose.Content = App.Languages.CurrentLanguage["OK"];
            // Hides the small alert on each activation, so the small alert and this window are not
            // shown together.
            Smallarp.Hide();
            switch (_status)
            {
                case 0:
                    lbl_Suspend.Visibility = Visibility.Visible;
                    cb_Suspend.Visibility = Visibility.Visible;

                    return;
                case 1:
                    lbl_Suspend.Visibility = Visibility.Visible;
                    cb_Suspend.Visibility = Visibility.Visible;

                    return;
                case 2:
                    lbl_Suspend.Visibility = Visibility.Hidden;
                    cb_Suspend.Visibility = Visibility.Hidden;

                    return;
            }
        }

        /// <summary>
        /// Swaps lbl_description and lblhelpisphops, so after each click exactly one of them is
        /// visible.
        /// </summary>
        private void btn_helparpwatch_Click(object sender, RoutedEventArgs e)
        {
            if (lbl_description.Visibility == Visibility.Visible)
            {
                lbl_description.Visibility = Visibility.Hidden;
                lblhelpisphops.Visibility = Visibility.Visible;
            }
            else
            {
                lbl_description.Visibility = Visibility.Visible;
                lblhelpisphops.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reads the default gateway MAC of App.Rvm.networkInterface and strips the colons, so
        /// "aa:bb:cc:dd:ee:ff" becomes "aabbccddeeff". It saves the result before hiding, and
        /// states 1 and 2 first require the PIN dialog to return true.
        /// </summary>
        private void btnRelearn_Click(object sender, RoutedEventArgs e)
        {
            switch (_status)
            {
                case 0:

                    App.Mydata.GwMacAddress =
                        Garralor.Network.Localhost.GetDefaultGatewayMac(App.Rvm.networkInterface)
                            .Replace(":", "");
                    RootViewModel.Save();
                    Hide();
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    return;
                case 1:
                    var arppin1 = new ArpPinWindow();
                    arppin1.ShowDialog();
                    if (arppin1.DialogResult == true)
                    {
                        App.Mydata.GwMacAddress =
                            Garralor.Network.Localhost.GetDefaultGatewayMac(App.Rvm.networkInterface)
                                .Replace(":", "");
                        RootViewModel.Save();
                        Hide();
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    }
                    return;
                case 2:
                    var arppin = new ArpPinWindow();
                    arppin.ShowDialog();
                    if (arppin.DialogResult == true)
                    {
                        App.Mydata.GwMacAddress =
                            Garralor.Network.Localhost.GetDefaultGatewayMac(App.Rvm.networkInterface)
                                .Replace(":", "");
                        RootViewModel.Save();
                        Hide();
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    }
                    return;
            }
        }

        /// <summary>
        /// Swallows Alt+F4, which WPF reports as Key.System with F4 in SystemKey.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F4)
                e.Handled = true;
        }
    }
}
