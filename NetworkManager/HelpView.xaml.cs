/*
 * Shows the entry assembly's version, opens help hyperlinks through the shell, and drives the main
 * window's updater from a button that either checks for updates or installs a ready one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace NetworkManager {
 public partial class HelpView : UserControl {

  /// <summary>
  /// Reads the static AssemName, which is set before any instance exists even though it is declared
  /// lower down.
  /// </summary>
  private readonly Version _ver = AssemName.Version;

  public HelpView() {
   InitializeComponent();
  }

  private void UserControl_Loaded(object sender, RoutedEventArgs e) {
   // Version 2.5.3 shows as "Version: 2.5     Build 3"; the revision is left out.
   lblVersion.Text = "Version: " + _ver.Major + "." + _ver.Minor + "     Build " + _ver.Build;
  }

  private void HandleLinkClick(object sender, RoutedEventArgs e) {
   System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(((Hyperlink)sender).NavigateUri.ToString()));
   e.Handled = true;
  }

  private void btnCheckUpdates_Click(object sender, RoutedEventArgs e) {
   var mainWindow = (MainWindow)Application.Current.MainWindow;
   if (mainWindow == null) 
    return;
   // Any other updater step falls through, so the click does nothing.
   switch (mainWindow.updater.UpdateStepOn) {
    case wyDay.Controls.UpdateStepOn.Nothing:
    case wyDay.Controls.UpdateStepOn.UpdateAvailable:
     mainWindow.updater.ForceCheckForUpdate();
     break;
    case wyDay.Controls.UpdateStepOn.UpdateReadyToInstall:
     mainWindow.updater.InstallNow();
     break;
   }
  }

  private static readonly System.Reflection.Assembly Assem = System.Reflection.Assembly.GetEntryAssembly();
  private static readonly System.Reflection.AssemblyName AssemName = Assem.GetName();
 }
}
