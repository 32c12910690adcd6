/*
 * Sends a message over SMTP with System.Net.Mail, using the server, port, SSL flag and optional
 * credentials set on the object. A legacy charset is chosen from the current UI culture. When one
 * is found, it encodes the subject, an HTML alternate view of the body and the attachment names;
 * otherwise the body is sent as plain text. Attachments are opened as read-only streams and
 * closed, together with the client, after the send, whether it succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Mail;
using System.IO;
using Mivolix.Action;
using System.Globalization;
using System.Net;
using System.Net.Mime;

namespace Mivolix.Mail
{
    class SmtpMailAction : MailActionBase
    {
        bool _isSsl;
        string _server;
        string _user;
        string _password;

        int _port;

        public SmtpMailAction()
        {
            // Standard SMTP port; MailActionImpl overwrites it from the account setting.
            this.Port = 25;
        }

        public bool EnableSsl
        {
            get { return _isSsl; }
            set { _isSsl = value; }
        }

        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        public string AuthentificationUserName
        {
            get { return _user; }
            set { _user = value; }
        }

        public string AuthentificationPassword
        {
            get { return _password; }
            set { _password = value; }
        }

        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Checks the two-letter language name first and the three-letter Windows name second. For
        /// example, a UI culture whose two-letter name is "ko" returns EUC-KR. A null result tells
        /// Send to leave encodings to the framework.
        /// </summary>
        Encoding GetEncoding()
        {
            // 日本語でメールを送信できるようにしています。
            string twoLetterIsoName = 
                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (string.Compare(twoLetterIsoName, "ja",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                // 日本語は、iso-2022-jp
                return Encoding.GetEncoding("iso-2022-jp");
            }
            if (string.Compare(twoLetterIsoName, "ko",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                // 韓国語は、EUC-KR
                return Encoding.GetEncoding("EUC-KR");
            }
            if (string.Compare(twoLetterIsoName, "zh",
                StringComparison.OrdinalIgnoreCase) == 0
                && string.Compare(CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName, "CHT",
                StringComparison.OrdinalIgnoreCase) != 0)
            {
                // 簡体字は、EUC-CN
                return Encoding.GetEncoding("EUC-CN");
            }

            string threeLetterWindowsName
                = CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName;
            // Reached when the two-letter name was not "zh", or for Traditional Chinese (CHT),
            // which the zh test leaves to the Big5 check below.
            if (string.Compare(threeLetterWindowsName, "CHT",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Encoding.GetEncoding("Big5");
            }
            if (string.Compare(threeLetterWindowsName, "CHS",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                return Encoding.GetEncoding("EUC-TW");
            }
            // Any other language, such as English, ends here with null.
            return null;
        }

        /// <summary>
        /// 送信用のMailMessageに本文の代替ビューを設定します。
        /// </summary>
        void SetEncode(Encoding encoding, MailMessage message)
        {
            // 本文をHTML形式と文字エンコーディングを指定して代替ビューを作成します。    
            string Content = "<p>" + this.Contents;
            // MailActionImpl expands \n to Environment.NewLine, so on Windows each break arrives
            // as CRLF and becomes an HTML line break; "a\r\nb" becomes "a<br />b".
            Content = Content.Replace("\r\n", "<br />");
            // Removes the "<p>" prefix again, so the view text is just the converted body.
            Content = Content.Substring("<p>".Length);

            AlternateView myView = AlternateView.CreateAlternateViewFromString(
                Content, encoding, MediaTypeNames.Text.Html);
            // Seven-bit transfer fits iso-2022-jp (code page 50220), which is a 7-bit encoding;
            // other multi-byte encodings produce 8-bit bytes, so they are sent as Base64.
            myView.TransferEncoding = encoding.CodePage == 50220
                ? TransferEncoding.SevenBit : TransferEncoding.Base64;
            message.AlternateViews.Add(myView);
        }

        /// <summary>
        /// メールを送信します。
        /// </summary>
        public override void Send()
        {
            SmtpClient sc = new SmtpClient(this.Server, Port);
            // Credentials are set only when both the user name and the password are non-empty;
            // otherwise none are assigned.
            if (!string.IsNullOrEmpty(this.AuthentificationUserName)
                && !string.IsNullOrEmpty(this.AuthentificationPassword))
            {
                sc.Credentials = new NetworkCredential(this.AuthentificationUserName,
                    this.AuthentificationPassword);
            }
            Encoding encoding = this.GetEncoding();

            sc.EnableSsl = this.EnableSsl;
            using (MailMessage message = new MailMessage())
            {
                message.Subject = this.Title;
                // The same encoding, when found, applies to the subject, the HTML view and the
                // attachment names.
                if (encoding != null)
                {
                    message.SubjectEncoding = encoding;
                }
                message.From = new MailAddress(this.FromAddress);
                foreach (string toAddress in this.GetToAddresses())
                {
                    message.To.Add(new MailAddress(toAddress));
                }
                if (encoding != null)
                {
                    SetEncode(encoding, message);
                }
                else
                {
                    message.Body = this.Contents;
                }
                // Streams are collected so that the finally block can close every stream opened so
                // far, even if a later file fails to open or the send throws.
                List<FileStream> files = new List<FileStream>();
                try
                {
                    foreach (string path in this.Attachments)
                    {
                        FileStream fs = new FileStream(path,
                            FileMode.Open, FileAccess.Read);
                        files.Add(fs);
                        // Each attachment is sent as application/octet-stream, whatever its
                        // extension.
                        Attachment at = new Attachment(fs,
                            new ContentType(MediaTypeNames.Application.Octet));
                        ContentDisposition disp = at.ContentDisposition;
                        // Only the file name, without its folder, is MIME-encoded, using the
                        // chosen charset or UTF-8.
                        disp.FileName = ToMimeEncode(Path.GetFileName(path), encoding);
                        message.Attachments.Add(at);
                    }
                    sc.Send(message);
                }
                finally
                {
                    foreach (FileStream f in files)
                    {
                        f.Close();
                    }
                    // Disposes the client whether the send succeeded or threw.
                    sc.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a B-encoded MIME word from the charset's body name and the Base64 bytes. A null
        /// encoding falls back to UTF-8, so "a.txt" becomes "=?utf-8?B?YS50eHQ=?=".
        /// </summary>
        private static string ToMimeEncode(string str, Encoding encoding)
        {
            if (encoding == null)
            {
                encoding = Encoding.UTF8;
            }

            // Base64エンコード文字列」を作成
            string encodeString = Convert.ToBase64String(encoding.GetBytes(str));

            // MIME文字列化
            return string.Format(
                CultureInfo.InvariantCulture,
                "=?{0}?B?{1}?=", encoding.BodyName, encodeString);
        }
    }
}
