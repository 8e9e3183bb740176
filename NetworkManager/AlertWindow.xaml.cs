/*
 * Shows a localized alert for one of four connection states, chosen by the integer passed to the
 * constructor, and records how long further alerts should be suspended. Window_Initialized and
 * Window_Activated build the same icon, texts and control visibility for each state, and the
 * Activated pass repeats this on every activation so that later Sitesdown entries and the current
 * language appear. Both buttons write the cb_Suspend choice into App.Mydata and start a timer on
 * the main window, then hide this window rather than close it. Troubleshoot first brings the main
 * window forward on the tab that matches the state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NetworkManager
{
    public partial class AlertWindow
    {
        /// <summary>
        /// Host names shown in state 2. Nothing in this class adds to the list, so entries come
        /// from outside after construction, and only Window_Activated can render them.
        /// </summary>
        public List<string> Sitesdown = new List<string>();
        /// <summary>
        /// State selector with values 0 to 3. State 2 also routes suspend values to HostSuspendTime
        /// and MyHostSuspendTimer, and sends Troubleshoot to the Details tab. Any other value
        /// matches no layout case and keeps the XAML defaults.
        /// </summary>
        private readonly int _status;

        public AlertWindow(int failstatus)
        {
            // This is assigned before InitializeComponent because the Initialized handler, which
            // is raised while the XAML loads, switches on _status.
            _status = failstatus;

            InitializeComponent();
        }

        /// <summary>
        /// OK button: commits the suspend choice, then hides the window, so the same window object
        /// can be shown again later.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            SetSuspendTime();
            Hide();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Maps the combo index to a suspend value: 0→0, 1→5, 2→30, 3→60, 4→240. State 2 writes
        /// HostSuspendTime and starts MyHostSuspendTimer, and every other state writes SuspendTime
        /// and starts MySuspendTimer. For example, index 3 in state 2 sets HostSuspendTime to 60
        /// and starts the host timer.
        /// </summary>
        private void SetSuspendTime()
        {
            // With no selection, SelectedIndex is -1 and matches no case, so nothing changes.
            // States that hide cb_Suspend still run this method with whatever index the box holds.
            switch (cb_Suspend.SelectedIndex)
            {
                case 0:
                    // Index 0 clears the value and, unlike the other choices, starts no timer.
                    if (_status != 2)
                        App.Mydata.SuspendTime = 0;
                    else
                        App.Mydata.HostSuspendTime = 0;
                    break;
                case 1:
                    if (_status != 2)
                    {
                        App.Mydata.SuspendTime = 5;
                        // If MainWindow is null, the cast yields null and ?. skips the timer
                        // start. A main window of another type would throw InvalidCastException
                        // here.
                        var mywindow = (MainWindow)Application.Current.MainWindow;
                        mywindow?.MySuspendTimer.Start();
                    }
                    else
                    {
                        App.Mydata.HostSuspendTime = 5;
                        var mywindow = (MainWindow)Application.Current.MainWindow;
                        mywindow?.MyHostSuspendTimer.Start();
                    }
                    break;
                case 2:
                    if (_status != 2)
                    {
                        App.Mydata.SuspendTime = 30;
                        var mywindow = (MainWindow)Application.Current.MainWindow;
                        mywindow?.MySuspendTimer.Start();
                    }
                    else
                    {
                        App.Mydata.HostSuspendTime = 30;
                        var mywindow = (MainWindow)Application.Current.MainWindow;
                        mywindow?.MyHostSuspendTimer.Start();
                    }
                    break;
                case 3:
                    if (_status != 2)
                    {
                        App.Mydata.SuspendTime = 60;
                        var mywindow = (MainWindow)Application.Current.MainWindow;
                        mywindow?.MySuspendTimer.Start();
                    }
                    else
                    {
                        App.Mydata.HostSuspendTime = 60;
                        var mywindow = (MainWindow)Application.Current.MainWindow;
                        mywindow?.MyHostSuspendTimer.Start();
                    }
                    break;
                case 4:
                    if (_status != 2)
                    {
                        App.Mydata.SuspendTime = 240;
                        var mywindow = (MainWindow)Application.Current.MainWindow;
                        mywindow?.MySuspendTimer.Start();
                    }
                    else
                    {
                        App.Mydata.HostSuspendTime = 240;
                        var mywindow = (MainWindow)Application.Current.MainWindow;
                        mywindow?.MyHostSuspendTimer.Start();
                    }
                    break;
            }
        }

        /// <summary>
        /// Troubleshoot button: restores and raises the main window and selects the tab for the
        /// current state. It then applies the same suspend-and-hide steps as OK.
        /// </summary>
        private void btnTroubleshoot_Click(object sender, RoutedEventArgs e)
        {
            var mywindow = (MainWindow)Application.Current.MainWindow;
            if (mywindow != null)
            {
                mywindow.WindowState = WindowState.Normal;
                mywindow.Topmost = true;
                // States 0 and 1 open the troubleshoot tab and state 2 opens the details tab.
                // State 3 hides this button, and any other value selects no tab.
                switch (_status)
                {
                    case 0:
                        mywindow.ti_Troubleshoot.IsSelected = true;
                        break;
                    case 1:
                        mywindow.ti_Troubleshoot.IsSelected = true;
                        break;
                    case 2:
                        mywindow.ti_Details.IsSelected = true;
                        break;
                }
            }
            SetSuspendTime();
            Hide();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }

        /// <summary>
        /// Runs once while the window loads, when Sitesdown is still empty because nothing outside
        /// can reach it before the constructor returns. With an empty list, state 2 takes the
        /// multi-host branch.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            btnClose.Content = App.Languages.CurrentLanguage["OK"];
            btnTroubleshoot.Content = App.Languages.CurrentLanguage["TROUBLESHOOT"];
            switch (_status)
            {
                case 0:
                    lbl_sitesdown.Visibility = Visibility.Hidden;
                    btnTroubleshoot.Visibility = Visibility.Visible;
                    lbl_Suspend.Visibility = Visibility.Visible;
                    cb_Suspend.Visibility = Visibility.Visible;
                    img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Failed.png", UriKind.Relative));
                    lbl_Header.Text = App.Languages.CurrentLanguage["ICFALERTHEAD"];
                    lbl_description.Text = App.Languages.CurrentLanguage["ICFALERTDESC"];

                    return;
                case 1:
                    lbl_sitesdown.Visibility = Visibility.Hidden;
                    btnTroubleshoot.Visibility = Visibility.Visible;
                    lbl_Suspend.Visibility = Visibility.Hidden;
                    cb_Suspend.Visibility = Visibility.Hidden;
                    img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Failover.png", UriKind.Relative));
                    lbl_Header.Text = App.Languages.CurrentLanguage["ICCALERTHEAD"];
                    lbl_description.Text = App.Languages.CurrentLanguage["ICCALERTDESC"];

                    return;
                case 2:
                    var hostsDown = "";
                    // Exactly one host puts its name into the header and description and hides
                    // lbl_sitesdown. Any other count, including zero, takes the list branch.
                    if (Sitesdown.Count == 1)
                    {
                        hostsDown = Sitesdown[0];
                        lbl_sitesdown.Visibility = Visibility.Hidden;
                        img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Failed.png", UriKind.Relative));
                        lbl_Header.Text = App.Languages.CurrentLanguage["IHOST"] + " " + hostsDown + " " + App.Languages.CurrentLanguage["NOTRESPOND"];
                        lbl_description.Text = hostsDown + " " + App.Languages.CurrentLanguage["NRTROUBLESHOOT"];
                    }
                    else
                    {

                        // Joins the names with ", " except after the last one, so ["a", "b", "c"]
                        // gives "a, b, c". An empty list leaves hostsDown empty, so lbl_sitesdown
                        // shows only the HOSTDOWNARE text and a space.
                        for (var i = 0; i < Sitesdown.Count; i++)
                        {
                            if (i < (Sitesdown.Count - 1))
                            {
                                hostsDown = hostsDown + Sitesdown[i] + ", ";
                            }
                            else
                            {
                                hostsDown += Sitesdown[i];
                            }
                        }
                        lbl_sitesdown.Visibility = Visibility.Visible;
                        btnTroubleshoot.Visibility = Visibility.Visible;
                        lbl_Suspend.Visibility = Visibility.Visible;
                        cb_Suspend.Visibility = Visibility.Visible;

                        img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Failed.png", UriKind.Relative));
                        lbl_Header.Text = App.Languages.CurrentLanguage["MHDALERTHEAD"];
                        lbl_description.Text = App.Languages.CurrentLanguage["MHDALERTDESC"];
                        lbl_sitesdown.Text = App.Languages.CurrentLanguage["HOSTDOWNARE"] + " " + hostsDown;
                    }
                    return;
                // State 3 uses the Normal icon and hides the suspend controls and Troubleshoot,
                // which leaves OK as the only button.
                case 3:
                    lbl_sitesdown.Visibility = Visibility.Hidden;
                    lbl_Suspend.Visibility = Visibility.Hidden;
                    cb_Suspend.Visibility = Visibility.Hidden;
                    img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Normal.png", UriKind.Relative));
                    lbl_Header.Text = App.Languages.CurrentLanguage["ICRALERTHEAD"];
                    lbl_description.Text = App.Languages.CurrentLanguage["ICRALERTDESC"];
                    btnTroubleshoot.Visibility = Visibility.Hidden;

                    return;
            }
        }


        /// <summary>
        /// Repeats the Initialized layout on every activation, rebuilding the host list and
        /// re-reading every text from App.Languages.CurrentLanguage. Any edit to one handler needs
        /// the matching edit in the other.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            btnClose.Content = App.Languages.CurrentLanguage["OK"];
            btnTroubleshoot.Content = App.Languages.CurrentLanguage["TROUBLESHOOT"];
            switch (_status)
            {
                case 0:
                    lbl_sitesdown.Visibility = Visibility.Hidden;
                    btnTroubleshoot.Visibility = Visibility.Visible;
                    lbl_Suspend.Visibility = Visibility.Visible;
                    cb_Suspend.Visibility = Visibility.Visible;
                    img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Failed.png", UriKind.Relative));
                    lbl_Header.Text = App.Languages.CurrentLanguage["ICFALERTHEAD"];
                    lbl_description.Text = App.Languages.CurrentLanguage["ICFALERTDESC"];

                    return;
                case 1:
                    lbl_sitesdown.Visibility = Visibility.Hidden;
                    btnTroubleshoot.Visibility = Visibility.Visible;
                    lbl_Suspend.Visibility = Visibility.Hidden;
                    cb_Suspend.Visibility = Visibility.Hidden;
                    img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Failover.png", UriKind.Relative));
                    lbl_Header.Text = App.Languages.CurrentLanguage["ICCALERTHEAD"];
                    lbl_description.Text = App.Languages.CurrentLanguage["ICCALERTDESC"];

                    return;
                case 2:
                    var hostsDown = "";

                    // The single-host branch leaves btnTroubleshoot, lbl_Suspend and cb_Suspend at
                    // their current visibility, while the list branch makes all three visible.
                    if (Sitesdown.Count == 1)
                    {
                        hostsDown = Sitesdown[0];
                        lbl_sitesdown.Visibility = Visibility.Hidden;
                        img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Failed.png", UriKind.Relative));
                        lbl_Header.Text = App.Languages.CurrentLanguage["IHOST"] + " " + hostsDown + " " + App.Languages.CurrentLanguage["NOTRESPOND"];
                        lbl_description.Text = hostsDown + " " + App.Languages.CurrentLanguage["NRTROUBLESHOOT"];
                    }
                    else
                    {

                        for (var i = 0; i < Sitesdown.Count; i++)
                        {
                            if (i < (Sitesdown.Count - 1))
                            {
                                hostsDown = hostsDown + Sitesdown[i] + ", ";
                            }
                            else
                            {
                                hostsDown += Sitesdown[i];
                            }
                        }
                        lbl_sitesdown.Visibility = Visibility.Visible;
                        btnTroubleshoot.Visibility = Visibility.Visible;
                        lbl_Suspend.Visibility = Visibility.Visible;
                        cb_Suspend.Visibility = Visibility.Visible;
                        img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Failed.png", UriKind.Relative));
                        lbl_Header.Text = App.Languages.CurrentLanguage["MHDALERTHEAD"];
                        lbl_description.Text = App.Languages.CurrentLanguage["MHDALERTDESC"];
                        lbl_sitesdown.Text = App.Languages.CurrentLanguage["HOSTDOWNARE"] + " " + hostsDown;
                    }
                    return;
                case 3:
                    lbl_sitesdown.Visibility = Visibility.Hidden;
                    lbl_Suspend.Visibility = Visibility.Hidden;
                    cb_Suspend.Visibility = Visibility.Hidden;
                    img_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"Normal.png", UriKind.Relative));
                    lbl_Header.Text = App.Languages.CurrentLanguage["ICRALERTHEAD"];
                    lbl_description.Text = App.Languages.CurrentLanguage["ICRALERTDESC"];
                    btnTroubleshoot.Visibility = Visibility.Hidden;

                    return;
            }
        }


        /// <summary>
        /// While Alt is held, WPF reports Key.System and puts the real key in SystemKey. Marking
        /// Alt+F4 as handled stops that shortcut from closing the window.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F4)
                e.Handled = true;
        }
    }
}
