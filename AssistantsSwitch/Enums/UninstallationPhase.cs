/*
 * Names four uninstallation stages, numbered 0 to 3 in declared order.
 */
namespace AssistantsSwitch.Enums
{
    internal enum UninstallationPhase
    {
        Confirm,       
        Uninstall,
        Finish,
        Exit
    }
}
