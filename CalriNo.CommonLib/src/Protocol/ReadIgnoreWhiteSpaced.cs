/*
 * Wraps another stream and, on every Read, turns line feed, carriage return and tab bytes into
 * spaces, so a reader on top sees the text as one line. Every other member, including Write, Seek
 * and Position, passes straight through, so positions and lengths stay those of the inner stream.
 */
using System.IO;
using System.Net.Sockets;

namespace CalriNo.CommonLib.Protocol
{
    public class ReadIgnoreWhiteSpaced : Stream
    {
        public ReadIgnoreWhiteSpaced(Stream poStream)
        {
            m_fsRead = poStream;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return m_fsRead.Seek(offset, origin);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var result = m_fsRead.Read(buffer, offset, count);
            // Only the bytes just read are rewritten, each one for one, so the count returned is
            // unchanged.
            for( int i = offset; i < offset + result; ++i)
            {
                // Bytes are matched one at a time, which suits ASCII or UTF-8 text, e.g.
                // "a\r\n\tb" comes back as "a   b" with three spaces; in UTF-16 these byte values
                // can be halves of other characters and would be changed too.
                if( buffer[i] == '\n')
                {
                    buffer[i] = (byte)' ';
                }
                else if (buffer[i] == '\t')
                {
                    buffer[i] = (byte)' ';
                }
                else if (buffer[i] == '\r')
                {
                    buffer[i] = (byte)' ';
                }
            }
            return result;

        }

        public override bool CanRead
        {
            get
            {
                return m_fsRead.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return m_fsRead.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return m_fsRead.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                return m_fsRead.Length;
            }
        }

        public override long Position
        {
            get
            {
                return m_fsRead.Position;
            }

            set
            {
                m_fsRead.Position = value;
            }
        }

        public override void Flush()
        {
            m_fsRead.Flush();
        }

        public override void SetLength(long Value)
        {
            m_fsRead.SetLength(Value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes are not filtered; bytes reach the inner stream unchanged.
            m_fsRead.Write(buffer, offset, count);
        }

        /// <summary>
        /// The wrapped stream, owned by the caller: Dispose is not overridden, so closing this
        /// wrapper leaves it open.
        /// </summary>
        private Stream m_fsRead;
    }
}
