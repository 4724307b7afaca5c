/*
 * A fresh copy of the program's folder with the sample machine from stubs/, in which a test runs
 * the program as a user would (mono ThunderboltUpdater.exe ...) or calls its classes in this process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ThunderboltUpdater.Tests
{
    internal sealed class Machine : IDisposable
    {
        private readonly string m_previousDirectory = Environment.CurrentDirectory;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "tbt-" + Guid.NewGuid().ToString("N"));

        public Machine()
        {
            string program = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(program, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Folder, file.Substring(program.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The program and the classes under test read this machine, not the one beside the tests.
            Environment.SetEnvironmentVariable("WMI_STANDIN_XML", PathOf("wmi.xml"));
            Environment.CurrentDirectory = Folder;
        }

        public string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        public void Edit(string name, string text, string replacement)
        {
            string content = File.ReadAllText(PathOf(name));
            Assert.Contains(text, content);
            File.WriteAllText(PathOf(name), content.Replace(text, replacement));
        }

        /// <summary>
        /// Runs the program from its folder and returns its exit code; Output and Errors hold
        /// what it printed.
        /// </summary>
        public int Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "ThunderboltUpdater.exe " + string.Join(" ", args))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                var errors = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Errors = errors.Result;
                return process.ExitCode;
            }
        }

        public string Output { get; private set; }

        public string Errors { get; private set; }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_previousDirectory;
            Directory.Delete(Folder, true);
        }
    }
}
