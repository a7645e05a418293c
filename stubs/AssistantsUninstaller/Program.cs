// Stand-in for AssistantsUninstaller.exe, the product's uninstaller program, which is not part of this source.
// AssistantsSwitch embeds it as the resource AssistantsUninstaller and unpacks it with its start-menu shortcut.
using System;

namespace AssistantsUninstaller
{
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("AssistantsUninstaller: zastępczy program; właściwy deinstalator nie jest częścią tego źródła.");
        }
    }
}
