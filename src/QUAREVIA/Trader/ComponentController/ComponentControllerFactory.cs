/*
 * Exposes one process-wide ComponentController created with the class. Every caller gets that same
 * instance, and each GetTraderControl call overwrites its IsActiveX flag.
 */
using System.Windows.Forms;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.ComponentController
{
    public static class ComponentControllerFactory
    {
        private static readonly ComponentController _componentController = new ComponentController();

        public static ITraderControl GetTraderControl(bool usageType)
        {
            _componentController.IsActiveX = usageType;
            return _componentController;
        }

        public static UserControl GetUserControl(bool recreate)
        {
            return _componentController.GetUserControl(recreate);
        }

        public static void SetCurrentSynchronizationContext()
        {
            // Makes a WinForms context for the calling thread the target of every
            // Synchronizer.Context post and send.
            Synchronizer.Context = new WindowsFormsSynchronizationContext();
        }
    }
}
