using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Paratext.Data
{
    /// <summary>
    /// Support for abstracting between an HttpWebResponse and a raw response produced by Socks proxying.
    /// </summary>
    public class GenericResponse : IDisposable
    {
        #region Private Member Variables
        private readonly HttpWebResponse innerResponse;
        private readonly TcpClient tcpClient;
        private readonly SslStream encryptedStream = null;
        private readonly NetworkStream unencryptedStream = null;

        private readonly bool socksMode;
        // private fields to hold data discovered while processing
        private readonly bool chunked;
        private long socksContentLength;
        private HttpStatusCode socksStatusCode;
        private WebHeaderCollection socksHeaders = new WebHeaderCollection();
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor that accepts an HttpWebResponse
        /// </summary>
        /// <param name="inner">The HttpWebResponse that this object wraps</param>
        private GenericResponse(HttpWebResponse inner)
        {
            // Only the HttpWebResponse path rejects null. The socks constructor accepts null
            // streams and uses whichever one is readable.
            if (inner == null)
            {
                throw new ArgumentNullException("inner");
            }

            this.socksMode = false;
            this.innerResponse = inner;
        }

        /// <summary>
        /// Constructor to assist with socks responses
        /// </summary>
        /// <param name="client">TcpClient</param>
        /// <param name="ss">SslStream</param>
        /// <param name="ns">NetworkStream</param>
        private GenericResponse(TcpClient client, SslStream ss, NetworkStream ns)
        {
            // Headers are parsed here, during construction, so the stream is left at the first
            // byte of the body and the status, length and chunked flag are known before any caller
            // reads.
            this.socksMode = true;
            this.tcpClient = client;
            this.encryptedStream = ss;
            this.unencryptedStream = ns;
            // The TLS stream is used whenever it is present and readable; otherwise the plain
            // network stream carries the reply. GetResponseStream and GetResult make the same
            // choice, so all three must stay in step.
            if (this.encryptedStream != null && this.encryptedStream.CanRead)
            {
                this.ReadHeadersOnly(this.encryptedStream, ref this.chunked);
            }
            else
            {
                this.ReadHeadersOnly(this.unencryptedStream, ref this.chunked);
            }
        }
        #endregion

        #region Constructor Helpers
        public static GenericResponse Create(TcpClient client, SslStream ss, NetworkStream ns)
        {
            return new GenericResponse(client, ss, ns);
        }

        public static GenericResponse Create(HttpWebResponse inner)
        {
            return new GenericResponse(inner);
        }
        #endregion

        #region Properties
        public long ContentLength
        {
            get
            {
                if (!this.socksMode)
                {
                    return innerResponse.ContentLength;
                }
                else
                {
                    return this.socksContentLength;
                }
            }

            private set
            {
                if (this.socksMode)
                {
                    this.socksContentLength = value;
                    // In socks mode the length is also recorded as a header, in the invariant
                    // culture so the digits do not depend on the machine's locale.
                    this.AddHeader(HttpRequestHeader.ContentLength, value.ToString(CultureInfo.InvariantCulture));
                }
                else
                {
                    // Outside socks mode the length is written through to the wrapped
                    // HttpWebResponse.
                    this.innerResponse.ContentLength = value;
                }
            }
        }

        public WebHeaderCollection Headers
        {
            get
            {
                if (!this.socksMode)
                {
                    return this.innerResponse.Headers;
                }
                else
                {
                    return this.socksHeaders;
                }
            }

            private set
            {
                // Outside socks mode, writes to Headers and StatusCode are ignored, because the
                // wrapped response owns those values.
                if (this.socksMode)
                {
                    this.socksHeaders = value;
                }
            }
        }

        public HttpStatusCode StatusCode
        {
            get
            {
                if (!this.socksMode)
                {
                    return innerResponse.StatusCode;
                }
                else
                {
                    return this.socksStatusCode;
                }
            }

            private set
            {
                if (this.socksMode)
                {
                    this.socksStatusCode = value;
                }
            }
        }
        #endregion

        #region Disposal
        /// <summary>
        /// Method for letting the underlying responses deal with the publicly exposed Dispose() method
        /// </summary>
        public void Dispose()
        {
            if (!this.socksMode)
            {
                this.innerResponse.Dispose();
            }
            else
            {
                // The streams are disposed before the client is closed. The client is closed only
                // if it still reports a connection.
                if (this.encryptedStream != null)
                {
                    this.encryptedStream.Dispose();
                }
                if (this.unencryptedStream != null)
                {
                    this.unencryptedStream.Dispose();
                }
                if (this.tcpClient != null && this.tcpClient.Connected)
                {
                    this.tcpClient.Close();
                }
            }
        }
        #endregion

        #region Public Access to the private member methods
        /// <summary>
        /// Publicly exposed method that redirects to the appropriate stream.
        /// </summary>
        public Stream GetResponseStream()
        {
            if (this.socksMode)
            {
                if (this.encryptedStream != null && this.encryptedStream.CanRead)
                {
                    return this.encryptedStream;
                }
                else
                {
                    return this.unencryptedStream;
                }
            }

            // because we are using HttpWebResponse we can just return the response stream from the inner instance
            return this.innerResponse.GetResponseStream();
        }

        /// <summary>
        /// Publicly exposed method that redirects to the appropriate stream.
        /// </summary>
        public string GetResult()
        {
            if (this.socksMode)
            {
                if (this.encryptedStream != null && this.encryptedStream.CanRead)
                {
                    // The timeouts are in milliseconds, so 300000 is five minutes per read or
                    // write on the tunnel.
                    this.encryptedStream.ReadTimeout = 300000;
                    this.encryptedStream.WriteTimeout = 300000;
                    return this.ReadMessageBody(this.encryptedStream);
                }
                else
                {
                    this.unencryptedStream.ReadTimeout = 300000;
                    this.unencryptedStream.WriteTimeout = 300000;
                    return this.ReadMessageBody(this.unencryptedStream);
                }
            }

            Stream stream = innerResponse.GetResponseStream();
            if (stream != null)
            {
                // Outside socks mode the body is always decoded as UTF-8, whatever charset the
                // reply declares.
                using (TextReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }

            // Returns null only when the inner response supplies no stream.
            return null;
        }
        #endregion

        #region Reading/Processing
        /// <summary>
        /// Socks mode implementation of the reading
        /// </summary>
        /// <param name="stream">Stream being read</param>
        /// <returns>Resulting message body as a string</returns>
        private string ReadMessageBody(Stream stream)
        {
            StringBuilder messageData = new StringBuilder();
            string messagePart = string.Empty;
            if (!this.chunked)
            {
                // Without chunking, the body is read in blocks of up to 2048 bytes until
                // ContentLength is reached.
                if (this.ContentLength > 0)
                {
                    messagePart = ReadMessagePart(stream);
                }

                messageData.Append(this.ReadContent(stream, messagePart));
            }
            else
            {
                ReadChunks(stream, messageData);
            }

            return messageData.ToString();
        }

        /// <summary>
        /// Reads the message
        /// </summary>
        /// <param name="stream">Stream to process</param>
        /// <returns>Resulting message as a string</returns>
        private static string ReadMessagePart(Stream stream)
        {
            int bytesRead;
            byte[] readBuffer = new byte[2048 + 3];
            // One Read call, which may return fewer than 2048 bytes, plus single bytes to finish a
            // character cut off at its end. A return of 0 yields an empty string, which
            // ReadContent takes as end of stream.
            bytesRead = stream.Read(readBuffer, 0, 2048);
            for (int missing = MissingUtf8Bytes(readBuffer, bytesRead); missing > 0; missing--)
            {
                int next = stream.ReadByte();
                if (next == -1)
                {
                    break;
                }

                readBuffer[bytesRead++] = (byte)next;
            }

            return Encoding.UTF8.GetString(readBuffer, 0, bytesRead);
        }

        /// <summary>
        /// Counts the bytes still missing from a UTF-8 character cut off at the end of the buffer.
        /// </summary>
        private static int MissingUtf8Bytes(byte[] buffer, int count)
        {
            for (int i = count - 1; i >= 0 && i >= count - 4; i--)
            {
                byte b = buffer[i];
                if ((b & 0xC0) == 0x80)
                {
                    continue;
                }

                int expected = b < 0x80 ? 1 : (b & 0xE0) == 0xC0 ? 2 : (b & 0xF0) == 0xE0 ? 3 : (b & 0xF8) == 0xF0 ? 4 : 1;
                return Math.Max(0, expected - (count - i));
            }

            return 0;
        }

        /// <summary>
        /// ReadMessageLine
        /// </summary>
        /// <param name="stream">Stream to read</param>
        /// <returns>String resulting from reading the message line</returns>
        private static string ReadMessageLine(Stream stream)
        {
            byte[] readBuffer = new byte[2048];
            int bytesRead = 0;

            try
            {
                do
                {
                    // ReadByte returns -1 at end of stream, which this cast stores as 255, so a
                    // closed stream does not stop the loop by itself.
                    readBuffer[bytesRead] = (byte)stream.ReadByte();
                    bytesRead = bytesRead + 1;
                }
                // A line ends at the first carriage return (13) or after 2047 bytes, which leaves
                // room in the 2048-byte buffer for the extra byte read below.
                while (!(
                     readBuffer[bytesRead - 1] == 13 ||
                     bytesRead >= 2047));

                // Reads the byte after the carriage return, normally the line feed, so the next
                // call starts on the next line.
                readBuffer[bytesRead] = (byte)stream.ReadByte();

                // The decoded line keeps its trailing CR and LF. For example, "Content-Length:
                // 42\r\n" is returned with both characters, and callers trim or split it.
                string returnString = Encoding.UTF8.GetString(readBuffer, 0, bytesRead + 1);
                char firstChar = returnString.Substring(0, 1).ToCharArray()[0];
                // A line made only of repeats of its first character comes back empty. Any
                // exception also yields an empty string, which the header loop treats as the end
                // of the headers.
                return returnString.Trim(firstChar).Length == 0 ? string.Empty : returnString;
            }
            catch
            {
                // Return empty string
                return string.Empty;
            }
        }

        /// <summary>
        /// ReadContent
        /// </summary>
        /// <param name="stream">The stream to read</param>
        /// <param name="part">The previously read message part</param>
        /// <returns>The message body as read</returns>
        private string ReadContent(Stream stream, string part)
        {
            StringBuilder messageData = new StringBuilder();
            long byteCount = 0;

            while (true)
            {
                messageData.Append(part);
                byteCount += Encoding.UTF8.GetByteCount(part);
                // The accumulated text is cut to ContentLength when a block overshoots it. If the
                // stream ends first, whatever has been read so far is returned.
                if (byteCount == this.ContentLength)
                {
                    return messageData.ToString();
                }
                else if (byteCount > this.ContentLength)
                {
                    return Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(messageData.ToString()), 0, (int)this.ContentLength);
                }
                else if (byteCount < this.ContentLength)
                {
                    part = ReadMessagePart(stream);
                    if (part.Length == 0)
                    {
                        break;
                    }
                }
            }

            return messageData.ToString();
        }

        /// <summary>
        /// ReadHeadersOnly
        /// </summary>
        /// <param name="stream">The stream to read</param>
        /// <param name="isChunked">Is the incoming message chunked?</param>
        private void ReadHeadersOnly(Stream stream, ref bool isChunked)
        {
            WebHeaderCollection processedHeaders = new WebHeaderCollection();
            while (true)
            {
                string messageLine = ReadMessageLine(stream);
                // The blank line after the headers ends the header block.
                if (messageLine.Trim().Length == 0)
                {
                    break;
                }

                string[] messageSplit = messageLine.Split(' ');
                if (messageLine.StartsWith("HTTP", StringComparison.OrdinalIgnoreCase))
                {
                    // In "HTTP/1.1 200 OK", the second space-separated field is the code, so this
                    // gives 200. A line without that field makes Parse or the index throw.
                    this.StatusCode = (HttpStatusCode)int.Parse(messageSplit[1]);
                    // Only 2xx replies are accepted. Any other status throws before the body is
                    // touched, and the status line itself is never added to the headers.
                    if (this.StatusCode >= HttpStatusCode.OK && this.StatusCode <= (HttpStatusCode)299)
                    {
                        continue;
                    }
                    else
                    {
                        throw new WebException("Unexpected status code on response (" + (int)this.StatusCode + ")", WebExceptionStatus.ProtocolError);
                    }
                }
                else if (messageLine.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    // In "Content-Length: 1234\r\n" the second field parses to 1234, because
                    // int.Parse allows the trailing CR and LF as white space. A later
                    // Transfer-Encoding line can still switch the body to chunked.
                    this.ContentLength = int.Parse(messageSplit[1]);
                    isChunked = false;
                }
                else if (messageLine.StartsWith("Transfer-Encoding:", StringComparison.OrdinalIgnoreCase))
                {
                    processedHeaders.Add(messageLine);
                    if (messageSplit[1].StartsWith("chunked", StringComparison.OrdinalIgnoreCase))
                    {
                        isChunked = true;
                    }
                }
                else
                {
                    processedHeaders.Add(messageLine);
                }
            }

            // The collection built in this loop becomes the Headers value once the blank line is
            // reached.
            this.Headers = processedHeaders;
        }

        /// <summary>
        /// ReadChunkLength
        /// </summary>
        /// <param name="stream">Stream to read</param>
        /// <returns>Chunk Length int</returns>
        private static int ReadChunkLength(Stream stream)
        {
            // It's chunked so read the chunks.
            List<byte> chunkLength = new List<byte>();
            int ch;
            do
            {
                // Reads one byte at a time up to and including the line feed, so the stream stays
                // positioned exactly at the chunk data.
                ch = stream.ReadByte();
                if (ch == -1)
                {
                    break;
                }

                chunkLength.Add((byte)ch);
            }
            while (ch != '\n');

            byte[] chunkBytes = chunkLength.ToArray();
            // The size line is hexadecimal. For example, "1a\r\n" gives 26. Anything after the
            // first line break is dropped by ReadLine.
            if (int.TryParse(new StringReader(Encoding.UTF8.GetString(chunkBytes, 0, chunkBytes.Length)).ReadLine(),
                NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int size) && size > 0)
            {
                return size;
            }

            // A size of zero, an unparsable line or an empty stream all return -1, which ends the
            // chunk loop. The final zero-size chunk marks the end of the body.
            return -1;
        }

        /// <summary>
        /// ReadChunks
        /// </summary>
        /// <param name="stream">Stream to read</param>
        /// <param name="messageData">Message Data to store the message in</param>
        internal static void ReadChunks(Stream stream, StringBuilder messageData)
        {
            byte[] readBuffer = new byte[2048];
            int bytesRead;
            Decoder decoder = Encoding.UTF8.GetDecoder();

            while (true)
            {
                // Each pass reads one chunk: a size line, that many data bytes, then CRLF.
                int size = ReadChunkLength(stream);

                if (size == -1)
                {
                    break;
                }

                // A single Read may return fewer bytes than asked for, so the loop keeps reading
                // until the whole chunk arrives or the stream ends.
                int remaining = size;
                using (MemoryStream chunk = new MemoryStream())
                {
                    while (remaining > 0)
                    {
                        bytesRead = stream.Read(readBuffer, 0, Math.Min(readBuffer.Length, remaining));
                        if (bytesRead <= 0)
                        {
                            break;
                        }

                        chunk.Write(readBuffer, 0, bytesRead);
                        remaining -= bytesRead;
                    }

                    // All chunks share one decoder, so a character split across chunks stays whole.
                    // GetBuffer can be longer than the data, so only chunk.Length bytes are used.
                    byte[] chunkData = chunk.GetBuffer();
                    char[] chunkChars = new char[decoder.GetCharCount(chunkData, 0, (int)chunk.Length)];
                    decoder.GetChars(chunkData, 0, (int)chunk.Length, chunkChars, 0);
                    messageData.Append(chunkChars);
                }

                if (remaining > 0)
                {
                    // The stream ended before the chunk was complete
                    break;
                }

                // Consume the trailing CRLF
                stream.ReadByte(); stream.ReadByte();
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Add a new header/pair to the Headers collection.
        /// </summary>
        /// <param name="name">Name of the header</param>
        /// <param name="value">Value of the header</param>
        private void AddHeader(HttpRequestHeader name, string value)
        {
            this.Headers.Add(name, value);
        }
        #endregion
    }
}
