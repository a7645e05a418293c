/*
 * Repaints the main form, waits 300 ms, then kills the product's processes and uninstalls it.
 */
using AssistantsSwitch.Forms;
using AssistantsProductInstalation;
using System.Threading;

namespace AssistantsSwitch.Services
{
    public class UIActionManager
    {
        public void Start(FormMain formMain)
        {
            formMain.Refresh();
            Thread.Sleep(300);
            UninstallationService.UninstallShell(new ProductInfo(WindowsSystemFactory.Create()));
        }
    }
}
