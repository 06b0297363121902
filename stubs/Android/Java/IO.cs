// Stand-in for Java.IO of Mono.Android: File over the stand-in phone's folders, and the readers the
// crash helper reads a command's output with.
using System;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public override string ToString() => AbsolutePath;
    }

    public class IOException : Exception
    {
        public IOException(string message) : base(message) { }
    }

    public abstract class Reader : Java.Lang.Object
    {
        public abstract int Read();

        public virtual void Close() { }
    }

    public class InputStreamReader : Reader
    {
        readonly System.IO.StreamReader _reader;

        public InputStreamReader(System.IO.Stream stream)
        {
            _reader = new System.IO.StreamReader(stream);
        }

        public override int Read() => _reader.Read();

        public override void Close() => _reader.Dispose();
    }

    public class BufferedReader : Reader
    {
        readonly Reader _in;

        public BufferedReader(Reader reader)
        {
            _in = reader;
        }

        public override int Read() => _in.Read();

        /// <summary>A line without its terminator, or null at the end of the stream.</summary>
        public string ReadLine()
        {
            var sb = new System.Text.StringBuilder();
            int c;
            while ((c = _in.Read()) != -1)
            {
                if (c == '\n')
                    return sb.ToString();
                if (c != '\r')
                    sb.Append((char)c);
            }
            return sb.Length > 0 ? sb.ToString() : null;
        }

        public override void Close() => _in.Close();
    }
}
