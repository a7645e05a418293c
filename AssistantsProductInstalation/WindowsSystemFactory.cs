/*
 * Returns a new WindowsSystemTen on every call; no other implementation is chosen.
 */
namespace AssistantsProductInstalation
{
    public static class WindowsSystemFactory
    {
        public static IWindowsSystem Create()
        {
            return new WindowsSystemTen();
        }
    }
}
