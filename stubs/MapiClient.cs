// Stand-in for the Windows MAPI mail client, which these machines lack. The folder named by the
// environment variable MAPI_OUTBOX takes the client's place: each message sent is written there as
// one text file, and its subfolders are the Extended MAPI profiles. With no such folder or profile,
// the client throws NotSupportedException, as an absent MAPI client does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mivolix.Mail
{
    /// <summary>
    /// MAPIで送信するメールです。
    /// </summary>
    public class MapiMailMessage
    {
        List<string> _recipients = new List<string>();
        List<string> _attachments = new List<string>();
        string _fromAddress;
        string _subject;
        string _contents;

        public string FromAddress
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }

        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public string Contents
        {
            get { return _contents; }
            set { _contents = value; }
        }

        public void AddRecipient(string address)
        {
            _recipients.Add(address);
        }

        public void AddAttachment(string path)
        {
            _attachments.Add(path);
        }

        /// <summary>
        /// メールを1通のテキスト ファイルとしてフォルダに書き込みます。
        /// </summary>
        internal void WriteTo(string folder, bool showDialog)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("From: " + this.FromAddress);
            foreach (string address in _recipients)
            {
                sb.AppendLine("To: " + address);
            }
            sb.AppendLine("Subject: " + this.Subject);
            foreach (string path in _attachments)
            {
                sb.AppendLine("Attachment: " + path);
            }
            sb.AppendLine("Dialog: " + showDialog);
            sb.AppendLine();
            sb.Append(this.Contents);
            File.WriteAllText(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".txt"), sb.ToString());
        }

        /// <summary>
        /// MAPI_OUTBOXのフォルダを返します。ない場合はNotSupportedExceptionが発生します。
        /// </summary>
        internal static string GetOutbox()
        {
            string folder = Environment.GetEnvironmentVariable("MAPI_OUTBOX");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                throw new NotSupportedException("No MAPI client: MAPI_OUTBOX names no folder.");
            }
            return folder;
        }
    }

    /// <summary>
    /// Simple MAPIでメールを送信します。
    /// </summary>
    public class SimpleMapiClient
    {
        bool _showDialog;

        public bool ShowDialog
        {
            get { return _showDialog; }
            set { _showDialog = value; }
        }

        public void Send(MapiMailMessage message)
        {
            message.WriteTo(MapiMailMessage.GetOutbox(), this.ShowDialog);
        }
    }

    /// <summary>
    /// Extended MAPIのプロファイルにログオンしてメールを送信します。
    /// </summary>
    public class ExtendedMapiClient : IDisposable
    {
        string _profileFolder;

        public static string[] EnumProfileNames()
        {
            string[] folders = Directory.GetDirectories(MapiMailMessage.GetOutbox());
            for (int i = 0; i < folders.Length; i++)
            {
                folders[i] = Path.GetFileName(folders[i]);
            }
            return folders;
        }

        public void LogOn(IntPtr parentWindow, string profileName, int flags)
        {
            string folder = Path.Combine(MapiMailMessage.GetOutbox(), profileName ?? string.Empty);
            if (string.IsNullOrEmpty(profileName) || !Directory.Exists(folder))
            {
                throw new NotSupportedException("No MAPI profile: " + profileName);
            }
            _profileFolder = folder;
        }

        public void Send(MapiMailMessage message)
        {
            if (_profileFolder == null)
            {
                throw new NotSupportedException("Not logged on to a MAPI profile.");
            }
            message.WriteTo(_profileFolder, false);
        }

        public void Dispose()
        {
            _profileFolder = null;
        }
    }
}
