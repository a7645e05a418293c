using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AssistantsSwitch.Forms;
using Microsoft.CSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssistantsSwitch.Tests
{
    // Moves Mono's registry, application data, local data and desktop under one temp folder before their first use;
    // each test enters a folder of its own there, which holds the start-menu and autostart paths (relative under Mono).
    internal static class TestEnvironment
    {
        /// <summary>
        /// A new folder for each run, so files and registry entries left by earlier runs are never
        /// seen.
        /// </summary>
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "AssistantsSwitch.Tests", Guid.NewGuid().ToString());

        static TestEnvironment()
        {
            foreach (var variable in new[] { "MONO_REGISTRY_PATH", "XDG_CONFIG_HOME", "XDG_DATA_HOME", "XDG_DESKTOP_DIR" })
                Environment.SetEnvironmentVariable(variable, Directory.CreateDirectory(Path.Combine(Root, variable)).FullName);
        }

        /// <summary>
        /// Tests change the current directory and environment of the whole process, which is why
        /// the assembly turns off parallel tests.
        /// </summary>
        internal static string Enter(string name)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
            // Relative start-menu and autostart paths resolve against this folder.
            Directory.SetCurrentDirectory(folder);
            // Programs started from here inherit RAN_FILE, so each test's program writes into that
            // test's own folder.
            Environment.SetEnvironmentVariable("RAN_FILE", Path.Combine(folder, "ran.txt"));
            return folder;
        }

        // A program that writes its own path into the file named by RAN_FILE, so that a test sees it was started.
        internal static void WriteProgram(string path)
        {
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = path };
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, "class Program { static void Main() { "
                + "System.IO.File.WriteAllText(System.Environment.GetEnvironmentVariable(\"RAN_FILE\"), typeof(Program).Assembly.Location); } }");
            // A failed compile stops the test here instead of later at a missing program.
            Assert.Empty(results.Errors);
        }

        internal static string WaitForRun(string folder)
        {
            string ran = Path.Combine(folder, "ran.txt");
            // 200 waits of 100 ms give up to 20 seconds; null when the program never ran.
            for (int i = 0; i < 200 && !File.Exists(ran); i++)
                System.Threading.Thread.Sleep(100);
            return File.Exists(ran) ? File.ReadAllText(ran) : null;
        }

        // Runs the form on its own message loop and clicks the button once the form is shown. Every message box met
        // is closed and its text returned; once no box is open, the test closes the form when done holds, or after 60 seconds.
        internal static List<string> Click(FormMain form, Button button, Func<List<string>, bool> done, out bool closedByProgram)
        {
            var messages = new List<string>();
            bool closedByTest = false;
            var started = DateTime.Now;
            // A Forms timer ticks on the form's thread, so it may close forms, and it keeps
            // ticking inside the message loop of a modal box.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    var boxes = Application.OpenForms.Cast<Form>().Where(f => f != form).ToList();
                    foreach (var box in boxes)
                    {
                        // The message is read from the private field msgbox_text where it exists,
                        // otherwise the window title is taken.
                        messages.Add(box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) as string ?? box.Text);
                        box.Close();
                    }
                    // && binds first: done is asked only with no box open, but the 60-second limit
                    // closes the form regardless.
                    if (boxes.Count == 0 && done(messages) || DateTime.Now - started > TimeSpan.FromSeconds(60))
                    {
                        closedByTest = true;
                        form.Close();
                    }
                };
                form.Shown += (sender, e) =>
                {
                    // Started before the click so that boxes opened by the click are caught by
                    // ticks.
                    timer.Start();
                    button.PerformClick();
                };
                Application.Run(form);
            }
            closedByProgram = !closedByTest;
            return messages;
        }
    }
}
