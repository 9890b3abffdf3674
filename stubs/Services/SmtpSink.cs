// Stand-in for an SMTP server: accepts mail on 127.0.0.1 and keeps every message in Messages; no data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Silver.Stubs.Services
{
    /// <summary>
    /// One received mail: the envelope sender and recipients, the raw data and its Subject header.
    /// </summary>
    public class SmtpSinkMessage
    {
        public string From { get; set; } = "";
        public List<string> To { get; set; } = new List<string>();
        public string Data { get; set; } = "";
        public string Subject { get; set; } = "";
    }

    public class SmtpSink : IDisposable
    {
        private readonly List<SmtpSinkMessage> messages = new List<SmtpSinkMessage>();
        private TcpListener listener;

        public int Port { get; private set; }

        /// <summary>
        /// A copy of the messages received so far, in the order they arrived.
        /// </summary>
        public List<SmtpSinkMessage> Messages
        {
            get
            {
                lock (messages)
                {
                    return new List<SmtpSinkMessage>(messages);
                }
            }
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Stop();
            }
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Converse(client.GetStream());
                }
                catch (Exception)
                {
                    // The client went away or broke off mid-session; the session just ends.
                }
            }
        }

        private void Converse(NetworkStream stream)
        {
            StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
            StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
            SmtpSinkMessage message = new SmtpSinkMessage();
            string from = null;

            writer.WriteLine("220 127.0.0.1 SMTP sink ready");
            string line;
            while ((line = ReadLine(reader)) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string command = words.Length > 0 ? words[0].ToUpperInvariant() : "";
                switch (command)
                {
                    case "EHLO":
                        writer.WriteLine("250 127.0.0.1");
                        break;
                    case "MAIL":
                        from = Address(line);
                        message = new SmtpSinkMessage { From = from };
                        writer.WriteLine("250 OK");
                        break;
                    case "RCPT":
                        if (from == null)
                        {
                            writer.WriteLine("503 MAIL first");
                            break;
                        }
                        message.To.Add(Address(line));
                        writer.WriteLine("250 OK");
                        break;
                    case "DATA":
                        if (message.To.Count == 0)
                        {
                            writer.WriteLine("503 RCPT first");
                            break;
                        }
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        message.Data = ReadData(reader);
                        message.Subject = Subject(message.Data);
                        lock (messages)
                        {
                            messages.Add(message);
                        }
                        from = null;
                        message = new SmtpSinkMessage();
                        writer.WriteLine("250 OK");
                        break;
                    case "QUIT":
                        writer.WriteLine("221 Bye");
                        return;
                    default:
                        writer.WriteLine("502 Command not implemented");
                        break;
                }
            }
        }

        /// <summary>
        /// Reads up to the line holding a single dot, undoing the dot-stuffing of the client.
        /// </summary>
        private static string ReadData(StreamReader reader)
        {
            StringBuilder data = new StringBuilder();
            string line;
            while ((line = ReadLine(reader)) != null && line != ".")
            {
                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
            }
            return data.ToString();
        }

        /// <summary>
        /// One line up to CRLF, as SMTP frames them; a bare CR or LF stays part of the line. Null
        /// once the client has closed the connection.
        /// </summary>
        private static string ReadLine(StreamReader reader)
        {
            StringBuilder line = new StringBuilder();
            int c;
            while ((c = reader.Read()) >= 0)
            {
                if (c == '\n' && line.Length > 0 && line[line.Length - 1] == '\r')
                {
                    return line.ToString(0, line.Length - 1);
                }
                line.Append((char)c);
            }
            return line.Length > 0 ? line.ToString() : null;
        }

        /// <summary>
        /// The address between angle brackets of "MAIL FROM:&lt;a@b&gt;" or "RCPT TO:&lt;a@b&gt;".
        /// </summary>
        private static string Address(string line)
        {
            string rest = line.Substring(line.IndexOf(':') + 1).Trim();
            int open = rest.IndexOf('<');
            int close = rest.IndexOf('>');
            if (open >= 0 && close > open)
            {
                return rest.Substring(open + 1, close - open - 1);
            }
            return rest.Split(' ')[0];
        }

        /// <summary>
        /// The unfolded Subject header of the data, with base64 encoded words turned back into text.
        /// </summary>
        private static string Subject(string data)
        {
            int end = data.IndexOf("\r\n\r\n");
            string headers = (end >= 0 ? data.Substring(0, end) : data).Replace("\r\n ", " ").Replace("\r\n\t", " ");
            Match subject = Regex.Match(headers, @"^Subject:[ \t]*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (!subject.Success)
            {
                return "";
            }
            return Regex.Replace(subject.Groups[1].Value.TrimEnd('\r'), @"=\?([^?]+)\?[Bb]\?([^?]*)\?=(\s+(?==\?))?", m =>
            {
                try
                {
                    return Encoding.GetEncoding(m.Groups[1].Value).GetString(Convert.FromBase64String(m.Groups[2].Value));
                }
                catch (Exception)
                {
                    // An unknown charset or broken base64 stays as it was sent.
                    return m.Value;
                }
            });
        }
    }
}
