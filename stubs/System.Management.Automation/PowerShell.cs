// Stand-in for System.Management.Automation.PowerShell (Windows PowerShell hosting): the commands added
// are run by powershell.exe on a background task, and the outcome is reported through
// InvocationStateChanged as Completed (exit code 0) or Failed (with the error output as the reason).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace System.Management.Automation
{
    // The real type lives in System.Management.Automation.Runspaces; it is here because CalmeRel
    // imports only System.Management.Automation.
    public enum RunspaceMode
    {
        CurrentRunspace,
        NewRunspace,
    }

    public sealed class PowerShell : IDisposable
    {
        private readonly List<string> _commands = new List<string>();
        private Process _process;

        private PowerShell()
        {
        }

        public event EventHandler<PSInvocationStateChangedEventArgs> InvocationStateChanged;

        // Every instance runs in a new powershell.exe, whichever mode is asked for.
        public static PowerShell Create(RunspaceMode runspace)
        {
            return new PowerShell();
        }

        public PowerShell AddCommand(string command)
        {
            _commands.Add(command);
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            if (_commands.Count == 0)
                throw new InvalidOperationException("A command must be added before its parameters.");
            _commands[_commands.Count - 1] += " -" + parameterName + " " + Literal(value);
            return this;
        }

        // The input is not used: the commands take their arguments from their parameters. Each line
        // that powershell.exe writes is added to an output of PSObject.
        public IAsyncResult BeginInvoke<TInput, TOutput>(PSDataCollection<TInput> input, PSDataCollection<TOutput> output)
        {
            string script = string.Join(" | ", _commands);
            return Task.Run(() => Invoke(script, output as PSDataCollection<PSObject>));
        }

        public void Dispose()
        {
            var process = _process;
            _process = null;
            if (process == null)
                return;
            try
            {
                if (!process.HasExited)
                    process.Kill();
            }
            catch (InvalidOperationException) { }
            catch (Win32Exception) { }
            process.Dispose();
        }

        private void Invoke(string script, PSDataCollection<PSObject> output)
        {
            SetState(PSInvocationState.Running, null);

            var startInfo = new ProcessStartInfo("powershell.exe", "-NoProfile -NonInteractive -Command " + QuoteArgument(script))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };

            int exitCode;
            string stdout, stderr;
            try
            {
                var process = Process.Start(startInfo);
                _process = process;
                Task<string> readOut = process.StandardOutput.ReadToEndAsync();
                Task<string> readErr = process.StandardError.ReadToEndAsync();
                process.WaitForExit();
                stdout = readOut.Result;
                stderr = readErr.Result;
                exitCode = process.ExitCode;
            }
            catch (Exception ex)
            {
                SetState(PSInvocationState.Failed, ex);
                return;
            }

            if (output != null)
            {
                foreach (string line in stdout.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
                    output.Add(new PSObject(line));
            }

            if (exitCode == 0)
                SetState(PSInvocationState.Completed, null);
            else
                SetState(PSInvocationState.Failed, new InvalidOperationException(
                    string.IsNullOrWhiteSpace(stderr) ? $"PowerShell exited with code {exitCode}." : stderr.Trim()));
        }

        private void SetState(PSInvocationState state, Exception reason)
        {
            InvocationStateChanged?.Invoke(this, new PSInvocationStateChangedEventArgs(new PSInvocationStateInfo(state, reason)));
        }

        // A PowerShell literal: $true/$false/$null, or a single-quoted string with its quotes doubled.
        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                    return "$null";
                case bool flag:
                    return flag ? "$true" : "$false";
                default:
                    string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return "'" + Regex.Replace(text, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
            }
        }

        // One argument for the Windows command line: in double quotes, with the backslashes before a
        // quote doubled and the quote escaped.
        private static string QuoteArgument(string argument)
        {
            var quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(c);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            return quoted.Append('"').ToString();
        }
    }

    public class PSDataCollection<T> : Collection<T>
    {
    }

    public class PSObject
    {
        private readonly object _baseObject;

        internal PSObject(object baseObject)
        {
            _baseObject = baseObject;
        }

        public override string ToString()
        {
            return _baseObject?.ToString() ?? string.Empty;
        }
    }

    public enum PSInvocationState
    {
        NotStarted,
        Running,
        Stopping,
        Stopped,
        Completed,
        Failed,
        Disconnected,
    }

    public sealed class PSInvocationStateInfo
    {
        internal PSInvocationStateInfo(PSInvocationState state, Exception reason)
        {
            State = state;
            Reason = reason;
        }

        public PSInvocationState State { get; }

        public Exception Reason { get; }
    }

    public sealed class PSInvocationStateChangedEventArgs : EventArgs
    {
        internal PSInvocationStateChangedEventArgs(PSInvocationStateInfo invocationStateInfo)
        {
            InvocationStateInfo = invocationStateInfo;
        }

        public PSInvocationStateInfo InvocationStateInfo { get; }
    }
}
