/*
 * Defines the per-user and all-users folder roots as an interface, so ProductInfo can build paths
 * without querying Windows directly.
 */
namespace AssistantsProductInstalation
{
    public interface IWindowsSystem
    {
        string StartMenuDirectoryPath { get; }
        string AutoStartDirectoryPath { get; }
        string UserTempDirectoryPath { get; }
        string UserAppDirectoryPath { get; }
        string CommonStartMenuDirectoryPath { get; }
    }

}
