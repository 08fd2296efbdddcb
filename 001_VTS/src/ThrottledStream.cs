using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Wraps a stream and limits reads and writes to a number of bytes per second, counting what passed.
/// </summary>
public class ThrottledStream : Stream
{
    private readonly Stream inner;
    private readonly long bytesPerSecond;
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private long totalTransferred;

    public ThrottledStream(Stream inner, int bytesPerSecond)
    {
        this.inner = inner;
        this.bytesPerSecond = Math.Max(1, bytesPerSecond);
    }

    public long GetTotalTransferredBytesInStream()
    {
        return Interlocked.Read(ref totalTransferred);
    }

    private int delayMillisecondsFor(int count)
    {
        long allowedMs = (GetTotalTransferredBytesInStream() + count) * 1000 / bytesPerSecond;
        return (int)Math.Max(0, allowedMs - clock.ElapsedMilliseconds);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        Thread.Sleep(delayMillisecondsFor(count));
        int read = inner.Read(buffer, offset, count);
        Interlocked.Add(ref totalTransferred, read);
        return read;
    }

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
    {
        await Task.Delay(delayMillisecondsFor(count), cancellationToken);
        int read = await inner.ReadAsync(buffer, offset, count, cancellationToken);
        Interlocked.Add(ref totalTransferred, read);
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        Thread.Sleep(delayMillisecondsFor(count));
        inner.Write(buffer, offset, count);
        Interlocked.Add(ref totalTransferred, count);
    }

    public override bool CanRead => inner.CanRead;
    public override bool CanSeek => inner.CanSeek;
    public override bool CanWrite => inner.CanWrite;
    public override long Length => inner.Length;

    public override long Position
    {
        get => inner.Position;
        set => inner.Position = value;
    }

    public override void Flush() => inner.Flush();
    public override long Seek(long offset, SeekOrigin origin) => inner.Seek(offset, origin);
    public override void SetLength(long value) => inner.SetLength(value);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            inner.Dispose();
        }
        base.Dispose(disposing);
    }
}
