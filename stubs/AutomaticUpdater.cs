// Stand-in for the wyDay AutomaticUpdater control. There is no update server here: it never finds an
// update, and installing does nothing.
using System.Windows;

namespace wyDay.Controls
{
    public enum UpdateStepOn
    {
        Nothing,
        Checking,
        UpdateAvailable,
        UpdateReadyToInstall
    }

    public class AutomaticUpdater : FrameworkElement
    {
        public UpdateStepOn UpdateStepOn { get; private set; } = UpdateStepOn.Nothing;

        /// <summary>
        /// Checks for an update; false, as there is no update server.
        /// </summary>
        public bool ForceCheckForUpdate()
        {
            UpdateStepOn = UpdateStepOn.Nothing;
            return false;
        }

        public void InstallNow()
        {
        }
    }
}
