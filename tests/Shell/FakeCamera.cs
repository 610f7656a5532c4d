using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Plays the camera on 127.0.0.1: accepts one link, records every received line and sends
/// lines back, optionally answering each received line through <see cref="Reply"/>.
/// </summary>
public sealed class FakeCamera : IDisposable
{
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly BlockingCollection<string> _received = new BlockingCollection<string>();
    private StreamWriter _writer;

    public FakeCamera()
    {
        _listener.Start();
        Task.Run(AcceptAsync);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>Answer for a received line; null sends nothing.</summary>
    public Func<string, string> Reply { get; set; }

    public async Task SendAsync(string line)
    {
        for (var i = 0; _writer == null && i < 100; i++) await Task.Delay(20);
        await _writer.WriteLineAsync(line);
    }

    /// <summary>Next received line, or null after the time-out.</summary>
    public string Next(int timeoutMs = 3000) => _received.TryTake(out var line, timeoutMs) ? line : null;

    /// <summary>Skips received lines until one satisfies the test; null after the time-out.</summary>
    public string WaitFor(Func<string, bool> test, int timeoutMs = 3000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        string line;
        while ((line = Next(Math.Max(1, (int)(end - DateTime.UtcNow).TotalMilliseconds))) != null)
        {
            if (test(line)) return line;
        }
        return null;
    }

    private async Task AcceptAsync()
    {
        try
        {
            var client = await _listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(stream);
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                _received.Add(line);
                var answer = Reply?.Invoke(line);
                if (answer != null) await _writer.WriteLineAsync(answer);
            }
        }
        catch (Exception) when (!_listener.Server.IsBound)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        catch (IOException)
        {
        }
    }

    public void Dispose() => _listener.Stop();
}
