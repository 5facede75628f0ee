using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace IxreNix.CoreServerServices
{
    /// <summary>
    /// Splits a multipart/form-data request body into its form fields and the bytes of one named
    /// file part. The service gets the raw body without its headers, so the boundary is read from
    /// the body's first line.
    /// </summary>
    public class HttpMultipartParser
    {
        public HttpMultipartParser(Stream stream, string filePartName)
        {
            this.Parameters = new NameValueCollection();
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                this.Parse(memory.ToArray(), filePartName);
            }
        }

        /// <summary>
        /// True once every part up to the closing boundary has been read.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Form field values by field name, matched without regard to case; a field the body
        /// lacks reads as null.
        /// </summary>
        public NameValueCollection Parameters { get; private set; }

        /// <summary>
        /// Bytes of the file part; null when the body has none.
        /// </summary>
        public byte[] FileContents { get; private set; }

        private void Parse(byte[] data, string filePartName)
        {
            // Latin-1 maps each byte to one char, so string positions are byte positions and the
            // file bytes come back unchanged.
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            string content = latin1.GetString(data);
            int position = content.IndexOf("\r\n", StringComparison.Ordinal);
            if (position < 3 || !content.StartsWith("--", StringComparison.Ordinal))
            {
                return;
            }

            string delimiter = "\r\n" + content.Substring(0, position);
            position += 2;
            while (true)
            {
                int next = content.IndexOf(delimiter, position, StringComparison.Ordinal);
                if (next < 0)
                {
                    return;
                }

                string part = content.Substring(position, next - position);
                int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd >= 0)
                {
                    string name = Regex.Match(part.Substring(0, headerEnd), @"Content-Disposition:[^\r\n]*?;\s*name=""?([^"";\r\n]*)", RegexOptions.IgnoreCase).Groups[1].Value;
                    byte[] body = latin1.GetBytes(part.Substring(headerEnd + 4));
                    if (string.Equals(name, filePartName, StringComparison.OrdinalIgnoreCase))
                    {
                        this.FileContents = body;
                    }
                    else
                    {
                        this.Parameters[name] = Encoding.UTF8.GetString(body);
                    }
                }

                position = next + delimiter.Length;
                if (string.CompareOrdinal(content, position, "--", 0, 2) == 0)
                {
                    this.Success = true;
                    return;
                }

                int lineEnd = content.IndexOf("\r\n", position, StringComparison.Ordinal);
                if (lineEnd < 0)
                {
                    return;
                }

                position = lineEnd + 2;
            }
        }
    }
}
