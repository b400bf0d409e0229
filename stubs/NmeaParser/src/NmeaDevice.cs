// Stand-in for SharpGIS.NmeaParser (not served here): a device reads NMEA lines from its stream in the background
// and raises MessageReceived for each valid sentence (lines that are no sentence or fail the checksum are dropped).
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NmeaParser.Messages;

namespace NmeaParser
{
    public class NmeaMessageReceivedEventArgs : EventArgs
    {
        public NmeaMessageReceivedEventArgs(NmeaMessage message)
        {
            Message = message;
        }

        public NmeaMessage Message { get; }
    }

    public abstract class NmeaDevice : IDisposable
    {
        private readonly object _lock = new object();
        private Stream _stream;
        private CancellationTokenSource _cancel;
        private Task _reader;

        public event EventHandler<NmeaMessageReceivedEventArgs> MessageReceived;

        public bool IsOpen { get; private set; }

        protected abstract Task<Stream> OpenStreamAsync();

        protected abstract Task CloseStreamAsync(Stream stream);

        public async Task OpenAsync()
        {
            if (IsOpen)
            {
                return;
            }
            var stream = await OpenStreamAsync().ConfigureAwait(false);
            lock (_lock)
            {
                _stream = stream;
                _cancel = new CancellationTokenSource();
                IsOpen = true;
                var token = _cancel.Token;
                _reader = Task.Run(() => ReadAsync(stream, token));
            }
        }

        public async Task CloseAsync()
        {
            Stream stream;
            Task reader;
            lock (_lock)
            {
                if (!IsOpen)
                {
                    return;
                }
                IsOpen = false;
                _cancel.Cancel();
                stream = _stream;
                reader = _reader;
                _stream = null;
            }
            // Closing the stream also ends a read that ignores the cancellation.
            await CloseStreamAsync(stream).ConfigureAwait(false);
            try
            {
                await reader.ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _ = CloseAsync();
            }
        }

        private async Task ReadAsync(Stream stream, CancellationToken token)
        {
            var buffer = new byte[1024];
            var line = new StringBuilder();
            while (!token.IsCancellationRequested)
            {
                int read;
                try
                {
                    read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException || ex is IOException)
                {
                    break;
                }
                if (read == 0)
                {
                    break;
                }
                for (var i = 0; i < read; i++)
                {
                    var c = (char)buffer[i];
                    if (c == '\n' || c == '\r')
                    {
                        OnLine(line.ToString());
                        line.Clear();
                    }
                    else
                    {
                        line.Append(c);
                    }
                }
            }
            if (!token.IsCancellationRequested)
            {
                OnLine(line.ToString());
            }
        }

        private void OnLine(string line)
        {
            if (line.Trim().Length == 0)
            {
                return;
            }
            NmeaMessage message;
            try
            {
                message = NmeaMessage.Parse(line);
            }
            catch (FormatException)
            {
                return;
            }
            try
            {
                MessageReceived?.Invoke(this, new NmeaMessageReceivedEventArgs(message));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("NMEA MessageReceived handler failed: " + ex);
            }
        }
    }

    /// <summary>A device over any stream (e.g. a Bluetooth serial socket); closing it closes the stream.</summary>
    public class StreamDevice : NmeaDevice
    {
        private readonly Stream _stream;

        public StreamDevice(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        protected override Task<Stream> OpenStreamAsync() => Task.FromResult(_stream);

        protected override Task CloseStreamAsync(Stream stream)
        {
            stream.Dispose();
            return Task.CompletedTask;
        }
    }
}
