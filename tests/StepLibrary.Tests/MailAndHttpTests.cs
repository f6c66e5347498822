/*
 * Tests for the mail and HTTP steps, run against servers each test starts on the loopback address.
 * SendMailStep is checked through ReceiveOneMail, a one-shot SMTP responder whose task returns the
 * commands and message text it received. HttpRequest is checked through an HttpListener, or
 * through a listener that never answers. The tests block with Wait under Bound and treat its
 * result as the step's outcome. Mail builds the shared mail assignments, so each test only appends
 * its own.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    /// <summary>
    /// Send Mail and HTTP Request end on another thread; each test serves on 127.0.0.1 itself.
    /// </summary>
    public class MailAndHttpTests
    {
        /// <summary>
        /// Twenty seconds bounds every wait, so a step that hangs fails its test instead of
        /// stalling the run.
        /// </summary>
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Port 0 lets the operating system pick an unused port. Stopping the listener frees it
        /// again, so a connection made later to that port is most likely refused.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A minimal SMTP server: it accepts one message and keeps what it received.</summary>
        private static Task<string> ReceiveOneMail(TcpListener listener)
        {
            return Task.Run(() =>
            {
                // The replies are fixed: 250 for every command before DATA, 354 to start the
                // message, and 250 once the lone dot ends it.
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
                {
                    StringBuilder received = new StringBuilder();
                    writer.WriteLine("220 test");
                    // A null line means the client closed early, which also ends this loop. The
                    // kept commands let a test check the RCPT TO recipient.
                    for (string line = reader.ReadLine(); line != null && line != "DATA"; line = reader.ReadLine())
                    {
                        received.AppendLine(line);
                        writer.WriteLine("250 OK");
                    }
                    writer.WriteLine("354 go on");
                    // Lines up to the terminating dot are the message as sent, headers and body,
                    // including any attachment's encoded form.
                    for (string line = reader.ReadLine(); line != null && line != "."; line = reader.ReadLine())
                    {
                        received.AppendLine(line);
                    }
                    writer.WriteLine("250 OK");
                    // Stopping the listener after the first message means a second connection
                    // would be refused.
                    listener.Stop();
                    return received.ToString();
                }
            });
        }

        private static string[] Mail(int port, params string[] more)
        {
            // ServerPort carries the test's port. The other values are fixed, so tests can search
            // the received text for them.
            string[] assignments = { "From=a@example.com", "To=b@example.com", "Subject=Hi", "Body=Hello there", "MailServer=127.0.0.1", "ServerPort=" + port };
            // more goes after the six defaults, so Mail(port, "AttachFile=x") yields seven
            // assignments.
            string[] all = new string[assignments.Length + more.Length];
            assignments.CopyTo(all, 0);
            more.CopyTo(all, assignments.Length);
            return all;
        }

        [Fact]
        public void SendingMail()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<string> mail = ReceiveOneMail(listener);

            // The listener is already accepting before the step starts, so the step's connection
            // is not refused.
            Scripter session = Session.Step<SendMailStep>(Mail(((IPEndPoint)listener.LocalEndpoint).Port));

            Assert.Equal("Next", session.Wait(Bound));
            Assert.True(mail.Wait(Bound));
            // The recipient is read from the envelope command, while From, Subject and the body
            // text come from the data part.
            Assert.Contains("RCPT TO:<b@example.com>", mail.Result);
            Assert.Contains("From: a@example.com", mail.Result);
            Assert.Contains("Subject: Hi", mail.Result);
            Assert.Contains("Hello there", mail.Result);
        }

        [Fact]
        public void MailWithAnAttachment()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "attached");
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<string> mail = ReceiveOneMail(listener);

            Scripter session = Session.Step<SendMailStep>(Mail(((IPEndPoint)listener.LocalEndpoint).Port, "AttachFile=" + file));

            Assert.Equal("Next", session.Wait(Bound));
            Assert.True(mail.Wait(Bound));
            // The attachment appears as its file name and as the Base64 of its UTF-8 contents, as
            // MIME carries it.
            Assert.Contains(Path.GetFileName(file), mail.Result);
            Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("attached")), mail.Result);
            File.Delete(file);
        }

        [Fact]
        public void MailThatCannotBeSent()
        {
            // No server listens on this port. The first three cases read Outcome without Wait, so
            // a semicolon-separated To, a non-numeric port and a missing attachment are expected
            // to fail at once.
            int port = FreePort();
            Scripter semicolon = Session.Step<SendMailStep>(Mail(port, "To=b@example.com;c@example.com"));
            Assert.Equal("Fail", semicolon.Outcome);
            Assert.Equal("Fail", Session.Step<SendMailStep>(Mail(port, "ServerPort=smtp")).Outcome);
            Assert.Equal("Fail", Session.Step<SendMailStep>(Mail(port, "AttachFile=/no/such/file")).Outcome);

            // A well-formed mail to the closed port fails only once the connection is refused, so
            // Wait is needed, and the refusal is left in Errors.
            Scripter refused = Session.Step<SendMailStep>(Mail(port));
            Assert.Equal("Fail", refused.Wait(Bound));
            Assert.NotEmpty(refused.Errors);
        }

        [Fact]
        public void HttpGetAndPost()
        {
            int port = FreePort();
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                server.Start();
                Task<string> served = Task.Run(() =>
                {
                    string posted = null;
                    // Exactly two requests are served, the GET and then the POST. The task returns
                    // the POST's content type and body for checking.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = server.GetContext();
                        if (context.Request.HttpMethod == "POST")
                        {
                            posted = context.Request.ContentType + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                        }
                        // The response echoes the path and query after a non-ASCII word, so the
                        // test checks both the route and UTF-8 decoding.
                        byte[] body = Encoding.UTF8.GetBytes("café " + context.Request.Url.PathAndQuery);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                    return posted;
                });

                Scripter get = Session.Step<HttpRequest>(string.Format("Url=http://127.0.0.1:{0}/a?x=1", port));
                // A completed request ends on Success, not Next, with the response text in
                // ResultText.
                Assert.Equal("Success", get.Wait(Bound));
                Assert.Equal("café /a?x=1", get.Output("ResultText"));

                Scripter post = Session.Step<HttpRequest>(string.Format("Url=http://127.0.0.1:{0}/form", port), "Method=POST", "Data=name=Ann&city=Leeds");
                Assert.Equal("Success", post.Wait(Bound));
                Assert.Equal("café /form", post.Output("ResultText"));
                Assert.True(served.Wait(Bound));
                // POST data goes as form-urlencoded content, unchanged.
                Assert.Equal("application/x-www-form-urlencoded name=Ann&city=Leeds", served.Result);
            }
        }

        [Fact]
        public void HttpRefusedOrUnanswered()
        {
            // A refused connection fails only after Wait, while an unparseable Url is expected to
            // fail at once.
            Scripter refused = Session.Step<HttpRequest>(string.Format("Url=http://127.0.0.1:{0}/", FreePort()));
            Assert.Equal("Fail", refused.Wait(Bound));
            Assert.Equal("Fail", Session.Step<HttpRequest>("Url=not a url").Outcome);

            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // The silent listener is never accepted from and never replies, so the request cannot
            // finish until its timer is run out.
            Scripter unanswered = Session.Step<HttpRequest>(string.Format("Url=http://127.0.0.1:{0}/", ((IPEndPoint)silent.LocalEndpoint).Port), "Timeout=10");
            // Wait returns null when the step has not finished within the time given.
            Assert.Null(unanswered.Wait(TimeSpan.FromMilliseconds(500)));
            // Running out the timer ends the step on TimeOut instead of Fail.
            Assert.True(unanswered.ExpireTimer());
            Assert.Equal("TimeOut", unanswered.Wait(Bound));
            silent.Stop();
        }
    }
}
