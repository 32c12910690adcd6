/*
 * Sends through SMTP to a local aiosmtpd process, which stores each received mail as a file in a
 * Maildir, and checks the raw message text. The cases cover settings read from the account file,
 * the charset picked from the UI culture, base64 bodies for 8-bit charsets, and a connection to a
 * port with no listener. Each server sits in a using block, so its process is killed even when an
 * assertion fails.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using Mivolix.Action;
using Mivolix.Mail;
using Xunit;
using Resources = global::MailAction.Properties.Resources;

namespace MailAction.Tests
{
    public class SmtpTests
    {
        [Fact]
        public void DoActionSendsWithTheAccountFileSettings()
        {
            // Sets the config folder to a new empty one before MailEnvironment.AccountFile is read
            // below; the reloaded action gets no Setting, so the test expects it to use that file.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Helpers.NewFolder());
            using (SmtpServer server = new SmtpServer())
            {
                using (StreamWriter sw = new StreamWriter(MailEnvironment.AccountFile))
                {
                    new XmlSerializer(typeof(MailAccountSetting)).Serialize(sw, server.Setting());
                }
                MailActionImpl action = Helpers.Reload(Helpers.NewAction());
                Helpers.AddFiles(action);

                action.DoAction();

                string message = server.SingleMessage();
                Assert.Contains("From: reports@example.com\n", message);
                Assert.Contains("To: alice@example.com, bob@example.com\n", message);
                Assert.Contains("Subject: Report\n", message);
                Assert.Contains("\nline one\nline two", message);
                // Attachment names are expected as UTF-8 base64 encoded words inside the filename
                // parameter.
                Assert.Contains("filename=\"=?utf-8?B?YS50eHQ=?=\"", message);
                Assert.Contains("filename=\"=?utf-8?B?Yi50eHQ=?=\"", message);
                Assert.Contains(Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("content of b.txt")), message);
            }
        }

        [Fact]
        public void JapaneseUiCultureSendsIso2022Jp()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // The culture is restored in finally so that a failing assertion does not leave ja-JP
            // for later tests.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
            try
            {
                using (SmtpServer server = new SmtpServer())
                {
                    MailActionImpl action = Helpers.NewAction();
                    action.Subject = "報告";
                    action.Setting = server.Setting();

                    action.DoAction();

                    string message = server.SingleMessage();
                    Assert.Contains("Subject: =?iso-2022-jp?", message);
                    Assert.Contains("charset=iso-2022-jp", message);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Theory]
        [InlineData("ko-KR", "euc-kr", "안녕하세요")]
        [InlineData("zh-TW", "big5", "報告書")]
        public void EightBitCharsetsSendTheBodyAsBase64(string cultureName, string charset, string body)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
            try
            {
                using (SmtpServer server = new SmtpServer())
                {
                    MailActionImpl action = Helpers.NewAction();
                    action.Body = body;
                    action.Setting = server.Setting();

                    action.DoAction();

                    string message = server.SingleMessage();
                    // EUC-KR and Big5 use bytes above 127, so the body is expected in base64, and
                    // the whole body encoded in that charset must appear in the message.
                    Assert.Contains("charset=" + charset + "\nContent-Transfer-Encoding: base64\n", message);
                    Assert.Contains(Convert.ToBase64String(
                        System.Text.Encoding.GetEncoding(charset).GetBytes(body)), message);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void NoServerThrowsActionException()
        {
            MailActionImpl action = Helpers.NewAction();
            action.Setting = new MailAccountSetting();
            action.Setting.FromAddress = "reports@example.com";
            action.Setting.SmtpServer = "127.0.0.1";
            // FreePort gives a port that was free a moment ago, so the connection is expected to
            // be refused.
            action.Setting.SmtpPort = SmtpServer.FreePort();

            ActionException ex = Assert.Throws<ActionException>(() => action.DoAction());

            Assert.Equal(Resources.MailAction_SendingErrorMessage, ex.Message);
        }

        /// <summary>
        /// aiosmtpdをこのマシンで起動し、受け取ったメールをMaildirに保存させます。
        /// </summary>
        sealed class SmtpServer : IDisposable
        {
            readonly string _maildir = Path.Combine(Helpers.NewFolder(), "mail");
            readonly int _port = FreePort();
            readonly Process _process;

            public SmtpServer()
            {
                // Listens on loopback at the chosen port and hands each mail to the Mailbox
                // handler, which stores it in the Maildir at _maildir.
                _process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                    "-m aiosmtpd -n -l 127.0.0.1:" + _port + " -c aiosmtpd.handlers.Mailbox " + _maildir)
                    {
                        UseShellExecute = false
                    });
                // Polls every 100 ms until the port accepts a connection. The filter catches
                // failures for i from 0 to 99 and lets the 101st escape, so startup waits about 10
                // seconds at most.
                for (int i = 0; ; i++)
                {
                    try
                    {
                        new TcpClient("127.0.0.1", _port).Close();
                        return;
                    }
                    catch (SocketException) when (i < 100)
                    {
                        Thread.Sleep(100);
                    }
                }
            }

            public static int FreePort()
            {
                // Binding port 0 lets the system pick a free port, which is read back and released
                // for the caller to use.
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            /// <summary>
            /// このサーバーに送信するアカウント設定を返します。
            /// </summary>
            public MailAccountSetting Setting()
            {
                MailAccountSetting setting = new MailAccountSetting();
                setting.FromAddress = "reports@example.com";
                setting.SmtpServer = "127.0.0.1";
                setting.SmtpPort = _port;
                return setting;
            }

            public string SingleMessage()
            {
                // Delivered mail goes to the Maildir's new subfolder. Assert.Single fails unless
                // exactly one mail arrived, and CRLF becomes LF so that the assertions can use \n.
                return File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(_maildir, "new"))))
                    .Replace("\r\n", "\n");
            }

            public void Dispose()
            {
                // Waiting for the exit makes sure the process has ended before the next test
                // starts its own server.
                _process.Kill();
                _process.WaitForExit();
            }
        }
    }
}
