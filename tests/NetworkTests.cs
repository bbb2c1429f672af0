/*
 * Integration tests that start Python servers on free local ports (pyftpdlib, aiosmtpd and
 * http.server) and run the Ftp client, SystemFunction.SendMail and SystemFunction.IsConnected
 * against them. Each server process is stopped in a finally block, so a failing assertion does not
 * leave it running. The mail sends run in a separate AppDomain whose generated configuration file
 * points the SMTP settings at the local server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Tiger.Common.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Creates a new, uniquely named temporary folder on each call.
        /// </summary>
        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// Returns only once the port accepts connections, with 30 as the limit.
        /// </summary>
        private static Process StartPython(string args, int port)
        {
            Process p = Servers.Start("/usr/bin/python3", args);
            Servers.WaitForPort(p, port, 30);
            return p;
        }

        [Fact]
        public void FtpUploadsListsAndDownloads()
        {
            string root = NewFolder(), local = NewFolder();
            int port = Servers.FreePort();
            // -w allows uploads, -d sets the served folder, and -u and -P set the single login.
            Process ftp = StartPython("-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -d \"" + root + "\" -u tiger -P secret", port);
            try
            {
                // The 5000 bytes cycle through 0 to 255, so a truncated or text-mode transfer
                // would fail the byte comparison.
                byte[] content = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
                string file = Path.Combine(local, "big.bin");
                File.WriteAllBytes(file, content);
                Ftp client = new Ftp { FtpUrl = "ftp://127.0.0.1:" + port, LoginName = "tiger", LoginPwd = "secret", SavePath = NewFolder() };
                Assert.True(client.Upload(file));
                Assert.True(client.Upload(new MemoryStream(Encoding.ASCII.GetBytes("from a stream")), "small.txt"));
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(root, "big.bin")));
                Assert.Equal(new[] { "big.bin", "small.txt" }, client.GetFileList().OrderBy(n => n).ToArray());
                Assert.True(client.Download("big.bin"));
                Assert.Equal(content, File.ReadAllBytes(Path.Combine(client.SavePath, "big.bin")));

                // log.txt in the working folder collects the client's error lines. Deleting it
                // first means only the three failures below are counted.
                File.Delete("log.txt");
                client.LoginPwd = "wrong";
                // With a wrong password, each call returns false or null instead of throwing.
                Assert.False(client.Upload(file));
                File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                Assert.Null(client.GetFileList());
                Assert.False(client.Download("big.bin"));
                File.Open(Path.Combine(client.SavePath, "big.bin"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                Assert.Equal(3, File.ReadAllLines("log.txt").Count(l => l.StartsWith("RunTime:") && l.Contains("Error Msg:")));
            }
            finally
            {
                Servers.Stop(ftp);
            }
        }

        /// <summary>
        /// SendMail runs in a child AppDomain so that SmtpServer and mailSettings come from the
        /// generated file and not from the test's own config.
        /// </summary>
        [Fact]
        public void SendMailDeliversToEveryRecipient()
        {
            string box = Path.Combine(NewFolder(), "box"), attachment = Path.Combine(NewFolder(), "report.txt");
            File.WriteAllText(attachment, "attached text");
            int port = Servers.FreePort();
            string config = Path.Combine(NewFolder(), "mail.config");
            File.WriteAllText(config, "<configuration><appSettings><add key=\"SmtpServer\" value=\"127.0.0.1\"/></appSettings>"
                + "<system.net><mailSettings><smtp><network host=\"127.0.0.1\" port=\"" + port + "\"/></smtp></mailSettings></system.net></configuration>");
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
            AppDomain domain = AppDomain.CreateDomain("mail", null, setup);
            // SendTwoMails is static and takes no arguments, so the attachment path crosses the
            // domain boundary through SetData.
            domain.SetData("attachment", attachment);
            Process smtp = StartPython("-m aiosmtpd -n -l 127.0.0.1:" + port + " -c aiosmtpd.handlers.Mailbox \"" + box + "\"", port);
            try
            {
                domain.DoCallBack(SendTwoMails);
            }
            finally
            {
                Servers.Stop(smtp);
            }
            // The Mailbox handler writes each message as a file under new. Sorting by length puts
            // the shorter plain mail first.
            string[] mails = Directory.GetFiles(Path.Combine(box, "new")).Select(File.ReadAllText).OrderBy(m => m.Length).ToArray();
            Assert.Equal(2, mails.Length);
            Assert.Contains("Subject: Plain", mails[0]);
            // Every address from the three list arguments reaches the server. Lists with spaces or
            // a trailing semicolon are split cleanly.
            Assert.Contains("X-RcptTo: to@test.local, cc@test.local", mails[0]);
            Assert.Contains("Subject: Full", mails[1]);
            Assert.Contains("X-RcptTo: a@test.local, b@test.local, c@test.local, d@test.local, e@test.local", mails[1]);
            Assert.Contains("From: boss@test.local", mails[1]);
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("plain body")), mails[0]);
            Assert.Contains("filename=report.txt", mails[1]);
            Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("attached text")), mails[1]);

            // Once the server is stopped, the same sends fail with a message starting "Send Mail
            // Error".
            Exception down = Assert.ThrowsAny<Exception>(() => domain.DoCallBack(SendTwoMails));
            Assert.StartsWith("Send Mail Error", down.Message);
            AppDomain.Unload(domain);
        }

        private static void SendTwoMails()
        {
            string attachment = (string)AppDomain.CurrentDomain.GetData("attachment");
            // The full overload also takes an attachment list, a server name and three empty
            // strings; the short one takes only the sender, two recipients, the subject and the
            // body.
            SystemFunction.SendMail("boss@test.local", "a@test.local; b@test.local;", "c@test.local", "d@test.local;e@test.local",
                "Full", "<p>full body</p>", new[] { attachment }, "127.0.0.1", "", "", "");
            SystemFunction.SendMail("boss@test.local", "to@test.local", "cc@test.local", "Plain", "plain body");
        }

        /// <summary>
        /// IsConnected returns true with an empty error for a served page. It returns false and
        /// fills the error for a missing page and for a stopped server.
        /// </summary>
        [Fact]
        public void IsConnectedTellsServedFromUnreachable()
        {
            string root = NewFolder();
            File.WriteAllText(Path.Combine(root, "page.html"), "<p>hi</p>");
            int port = Servers.FreePort();
            Process http = StartPython("-m http.server " + port + " --bind 127.0.0.1 --directory \"" + root + "\"", port);
            string error = "";
            try
            {
                Assert.True(SystemFunction.IsConnected("http://127.0.0.1:" + port + "/page.html", ref error));
                Assert.Equal("", error);
                Assert.False(SystemFunction.IsConnected("http://127.0.0.1:" + port + "/missing.html", ref error));
                Assert.NotEqual("", error);
            }
            finally
            {
                Servers.Stop(http);
            }
            error = "";
            Assert.False(SystemFunction.IsConnected("http://127.0.0.1:" + port + "/page.html", ref error));
            Assert.NotEqual("", error);
        }
    }
}
