namespace Tests {
    using System;
    using System.Diagnostics;
    using System.IO;
    using Xunit;

    // The static constructor runs once per process, so each run of the host is a child process
    // in a folder of its own.
    public class ProxyTests : IDisposable {

        private const string Proxy = "f7bd8c7f34ec4e95887dd296d49d75fa_Proxy.dll";

        /// <summary>
        /// xUnit creates a new instance per test, so each test starts in an empty folder of its
        /// own.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ProxyTests() {
            Directory.CreateDirectory(folder);
            foreach (string file in new string[] { "Example.exe", "ELectricalTrench.dll" }) {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
            }
        }

        public void Dispose() {
            Directory.Delete(folder, true);
        }

        // A template of the test's own: the stand-in's, with a tag in front of each line it prints.
        private string WriteTemplate(string tag) {
            string stub = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProxyDllTemplate.tpl"));
            string path = Path.Combine(folder, "ProxyDllTemplate.tpl");
            // The tag shows in the output which template the loaded proxy was built from.
            File.WriteAllText(path, stub.Replace("WriteLine(\"", "WriteLine(\"" + tag + " "));
            return path;
        }

        private string Run(int exitCode) {
            ProcessStartInfo start = new ProcessStartInfo("mono", "Example.exe") {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process host = Process.Start(start)) {
                string output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
                host.WaitForExit();
                Assert.True(host.ExitCode == exitCode, output);
                return output;
            }
        }

        private static void AssertAnswered(string tag, string output) {
            foreach (string call in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }) {
                Assert.Contains(tag + " " + call + ": f7bd8c7f34ec4e95887dd296d49d75fa 13.5.131.0", output);
            }
        }

        [Fact]
        public void FirstUseCompilesTheProxyFromTheTemplate() {
            WriteTemplate("first");
            string output = Run(0);
            Assert.True(File.Exists(Path.Combine(folder, Proxy)));
            AssertAnswered("first", output);
        }

        [Fact]
        public void AnOlderTemplateKeepsTheProxyAndANewerOneRebuildsIt() {
            WriteTemplate("old");
            Run(0);
            DateTime built = File.GetLastWriteTime(Path.Combine(folder, Proxy));
            // Dating the new template a minute before the proxy makes it count as older, so the
            // host must keep the proxy built from the old one.
            File.SetLastWriteTime(WriteTemplate("new"), built.AddMinutes(-1));
            AssertAnswered("old", Run(0));
            // An unchanged write time shows the proxy was not rebuilt.
            Assert.Equal(built, File.GetLastWriteTime(Path.Combine(folder, Proxy)));
            // A minute after the proxy, the template counts as newer and must trigger a rebuild.
            File.SetLastWriteTime(WriteTemplate("new"), built.AddMinutes(1));
            AssertAnswered("new", Run(0));
        }

        [Fact]
        public void ABuiltProxyIsUsedWithNoTemplate() {
            // With neither template nor proxy in the folder, the host exits with 1 and names the
            // template it looked for.
            Assert.Contains("ProxyDllTemplate.tpl", Run(1));
            WriteTemplate("built");
            Run(0);
            File.Delete(Path.Combine(folder, "ProxyDllTemplate.tpl"));
            AssertAnswered("built", Run(0));
        }

        [Fact]
        public void ATemplateThatDoesNotCompileIsReportedWithItsErrors() {
            // One stray closing brace at the end is enough to break compilation.
            File.AppendAllText(WriteTemplate("broken"), "}");
            string output = Run(1);
            Assert.Contains("Failed to compile assembly from source!", output);
            Assert.Matches(@"\(\d+,\d+\) ?: error CS\d{4}", output);
            // A failed compile must leave no proxy behind.
            Assert.False(File.Exists(Path.Combine(folder, Proxy)));
        }
    }
}
