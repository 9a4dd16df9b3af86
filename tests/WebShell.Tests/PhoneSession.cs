using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebShell.Tests
{
    /// <summary>The app started with the README's start, on fresh storage, driven by the phone's command language.</summary>
    public sealed class PhoneSession : IDisposable
    {
        readonly Process process;
        public string Storage { get; }
        public string Data { get; }
        /// <summary>Every log line (toasts, ads, intents) seen in a `show` so far.</summary>
        public List<string> Log { get; } = new List<string>();

        public PhoneSession(string storage = null, string data = null)
        {
            var root = Path.Combine(Path.GetTempPath(), "webshell-tests", Guid.NewGuid().ToString("N"));
            Storage = storage ?? Path.Combine(root, "sdcard");
            Data = data ?? Path.Combine(root, "data");
            Directory.CreateDirectory(Storage);
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.Environment["EXTERNAL_STORAGE"] = Storage;
            info.Environment["ANDROID_DATA"] = Data;
            process = Process.Start(info);
        }

        public string Example => Path.Combine(Storage, "WebShell", "examples", "hello_world");

        /// <summary>Sends one command and returns its output, up to its closing `ok` or `error:` line.</summary>
        public string Send(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            var output = new StringBuilder();
            while (true)
            {
                var line = process.StandardOutput.ReadLine();
                if (line == null) throw new InvalidOperationException("the phone ended:\n" + output);
                output.AppendLine(line);
                if (line.StartsWith("ok") || line.StartsWith("error: ")) break;
                if (line.StartsWith("the app crashed")) throw new InvalidOperationException(output + process.StandardOutput.ReadToEnd());
            }
            var text = output.ToString();
            Log.AddRange(text.Split('\n').Where(l => l.StartsWith("log: ")).Select(l => l.Substring(5).TrimEnd()));
            return text;
        }

        public string Ok(string command)
        {
            var output = Send(command);
            Assert.DoesNotContain("error: ", output);
            return output;
        }

        /// <summary>Polls `show` until the screen satisfies the condition, within the time limit.</summary>
        public string Until(Func<string, bool> condition, int timeoutMs = 20000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            string screen;
            do
            {
                screen = Ok("show");
                if (condition(screen)) return screen;
                Thread.Sleep(200);
            } while (DateTime.UtcNow < end);
            throw new Xunit.Sdk.XunitException("the screen never showed what was expected:\n" + screen);
        }

        public string Until(string text, int timeoutMs = 20000) => Until(s => s.Contains(text), timeoutMs);

        /// <summary>Polls a command until it succeeds (for `click SELECTOR`: until the page shows the element).</summary>
        public void UntilOk(string command, int timeoutMs = 20000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            string output;
            while ((output = Send(command)).Contains("error: "))
            {
                if (DateTime.UtcNow > end) throw new Xunit.Sdk.XunitException(command + " never succeeded:\n" + output);
                Thread.Sleep(250);
            }
        }

        /// <summary>The first start: the editor with the example, once the tips dialog's OK works and Monaco is up
        /// (its overview ruler takes the tap, so the cursor stays at the start).</summary>
        public PhoneSession StartEditor()
        {
            Until("activity: CodeActivity \"index.html\"");
            Until("Button \"OK\"", 15000);
            Ok("tap OK");
            UntilOk("click .decorationsOverviewRuler");
            return this;
        }

        /// <summary>The rows of the list on the screen, by their name_txt, in order.</summary>
        public static List<string> Rows(string screen)
            => System.Text.RegularExpressions.Regex.Matches(screen, "TextView name_txt \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToList();

        /// <summary>Taps (or long-presses) the row named NAME of a list.</summary>
        public string Item(string list, string name, bool longPress = false)
        {
            var index = Rows(Ok("show")).IndexOf(name);
            Assert.True(index >= 0, "no row " + name);
            return Ok((longPress ? "longitem " : "item ") + list + " " + index);
        }

        /// <summary>Waits for a file's text to satisfy the condition, within the time limit.</summary>
        public string FileUntil(string path, Func<string, bool> condition, int timeoutMs = 20000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            string text = null;
            do
            {
                if (File.Exists(path) && condition(text = File.ReadAllText(path))) return text;
                Thread.Sleep(200);
            } while (DateTime.UtcNow < end);
            throw new Xunit.Sdk.XunitException($"{path} never held what was expected:\n{text}");
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.StandardInput.WriteLine("quit");
                    process.StandardInput.Close();
                    if (!process.WaitForExit(10000)) process.Kill(true);
                }
            }
            catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
