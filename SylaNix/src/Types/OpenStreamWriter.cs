/*
 * StreamWriter that leaves the wrapped stream open when disposed and flushes after every write,
 * using a 1024-character buffer.
 */
using System.IO;
using System.Text;

namespace SylaNix.Types
{
    public class OpenStreamWriter : StreamWriter
    {
        public OpenStreamWriter(Stream stream) : base(stream, Encoding.Default, 1024, true)
        {
            AutoFlush = true;
        }
    }
}
