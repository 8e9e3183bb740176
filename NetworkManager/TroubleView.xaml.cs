/*
 * Code-behind for a troubleshooting panel that shows one status message at a time and offers two
 * shortcuts into Windows network tools. SetTroubleSet takes a numeric set id and switches the
 * visibility of eleven named elements from the XAML, so that only the panel for that id is shown.
 * The two click handlers start separate processes from the system32 folder. One opens the Network
 * Connections control panel; the other minimizes the main window and then launches the network
 * adapter troubleshooter.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace NetworkManager
{
    /// <summary>
    /// Interaction logic for troubleview.xaml
    /// </summary>
    public partial class TroubleView : UserControl
    {
        public TroubleView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts ncpa.cpl, the Network Connections applet, from %windir%\system32, without
        /// arguments and without waiting for it. If windir is unset, ExpandEnvironmentVariables
        /// leaves the token unexpanded in the path.
        /// </summary>
        private void btn_netconnect_Click(object sender, RoutedEventArgs e)
        {
            var process = new System.Diagnostics.Process();
            process.StartInfo.FileName = Environment.ExpandEnvironmentVariables("%windir%") + "\\system32\\ncpa.cpl";
            process.Start();
        }

        private void btn_msdtnetwork_Click(object sender, RoutedEventArgs e)
        {
            // The cast requires the main window to be a MainWindow or null; null just skips
            // minimizing, and the troubleshooter starts either way.
            MainWindow w = (MainWindow)App.Current.MainWindow;
            if (w != null)
            {
                // Minimized before the process starts so that the troubleshooter window is not
                // left behind this app.
                w.WindowState = WindowState.Minimized; 
            }
            var process = new System.Diagnostics.Process();
            process.StartInfo.FileName = Environment.ExpandEnvironmentVariables("%windir%") + "\\system32\\msdt.exe";
            // msdt with /id runs one named diagnostic package; NetworkDiagnosticsNetworkAdapter
            // selects the network adapter troubleshooter.
            process.StartInfo.Arguments = "/id NetworkDiagnosticsNetworkAdapter";

            process.Start();
        }

        /// <summary>
        /// Maps a set id from 0 to 9 to one status panel: each case collapses every other element
        /// and makes its own panel Visible, so exactly one is shown afterwards. starttext is
        /// collapsed in every case, so once any valid id is applied it stays hidden here. Ids
        /// outside 0 to 9 match no case and leave all panels as they were.
        /// </summary>
        public void SetTroubleSet(int setid)
        {
            // Every case assigns all eleven elements rather than only the one that changes, so the
            // result never depends on the previous set. A new element must be set in each case, or
            // a panel from an earlier call could stay visible next to the new one.
            switch (setid)
            {
                // Example: SetTroubleSet(0) after SetTroubleSet(6) collapses workingtext and
                // leaves cablefail as the only visible panel.
                case 0: //No-Cable
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Visible;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Collapsed; 
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                // Id 1 shows localfail, while id 3 below shows the separate localgenfail panel;
                // the two are never visible together.
                case 1: //Int-IP
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Visible;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Collapsed; 
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                // Id 2 shows gtwfail; the single Visible line is the only difference from the
                // neighbouring cases.
                case 2: //No-GTW
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Visible;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Collapsed;
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                // Id 3 sets localgenfail, the fifth element in each list, to Visible.
                case 3: //Local-Gentest
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Visible;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Collapsed;
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                // Id 4 is the only case that shows ispfail.
                case 4: //ISP
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Visible;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Collapsed;
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                // Id 5 is the only case that shows failovertext, the second element in each case's
                // list.
                case 5: //Failover
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Visible;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Collapsed;
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                // Id 6 shows workingtext; the numeric order of the ids differs from the order of
                // the elements inside each case, so match an id by its Visible line, not by its
                // position.
                case 6: //Working
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Collapsed;
                    workingtext.Visibility = Visibility.Visible;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                // Ids 7 and 8 differ only in whether inetdegraded or inetfail is the visible
                // element.
                case 7: //Inetdegraded
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Visible;
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                case 8: //Inetfail
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Visible;
                    inetdegraded.Visibility = Visibility.Collapsed;
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Collapsed;
                    break;
                // Id 9 is the highest handled value, and arpwarning is visible only for this id.
                case 9: //ARPwarning
                    starttext.Visibility = Visibility.Collapsed;
                    failovertext.Visibility = Visibility.Collapsed;
                    cablefail.Visibility = Visibility.Collapsed;
                    localfail.Visibility = Visibility.Collapsed;
                    localgenfail.Visibility = Visibility.Collapsed;
                    gtwfail.Visibility = Visibility.Collapsed;
                    ispfail.Visibility = Visibility.Collapsed;
                    inetfail.Visibility = Visibility.Collapsed;
                    inetdegraded.Visibility = Visibility.Collapsed;
                    workingtext.Visibility = Visibility.Collapsed;
                    arpwarning.Visibility = Visibility.Visible;             
                    break;
            }
        }

    }
}
