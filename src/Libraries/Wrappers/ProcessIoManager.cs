using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace CalmeRel.Libraries.Wrappers
{
    /// <summary>
    /// Reads a started process's standard output and error on background threads and raises one
    /// event per line. Text that ends without a newline, such as a prompt, is raised once the
    /// process pauses after writing it.
    /// </summary>
    public class ProcessIoManager
    {
        private readonly Process _process;
        private volatile bool _monitoring;

        public event StringReadEventHandler StdoutTextRead;
        public event StringReadEventHandler StderrTextRead;

        public ProcessIoManager(Process process)
        {
            _process = process;
        }

        public void StartProcessOutputRead()
        {
            _monitoring = true;
            StartReader(_process.StandardOutput, text => StdoutTextRead?.Invoke(text));
            StartReader(_process.StandardError, text => StderrTextRead?.Invoke(text));
        }

        public void StopMonitoringProcessOutput()
        {
            _monitoring = false;
        }

        public void WriteStdin(string text)
        {
            _process.StandardInput.WriteLine(text);
            _process.StandardInput.Flush();
        }

        private void StartReader(StreamReader reader, Action<string> raise)
        {
            var thread = new Thread(() =>
            {
                var buffer = new char[4096];
                var pending = new StringBuilder();
                try
                {
                    int count;
                    while (_monitoring && (count = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        pending.Append(buffer, 0, count);
                        var text = pending.ToString();
                        var lastNewLine = text.LastIndexOf('\n');
                        pending.Clear();

                        // A short read means the process has stopped writing for now, so an
                        // unfinished line is a whole message, such as a prompt.
                        var complete = count < buffer.Length ? text : text.Substring(0, lastNewLine + 1);
                        pending.Append(text.Substring(complete.Length));

                        foreach (var line in complete.Split('\n'))
                        {
                            if (_monitoring && line.Length > 0)
                                raise(line.TrimEnd('\r'));
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            })
            { IsBackground = true };
            thread.Start();
        }
    }
}
