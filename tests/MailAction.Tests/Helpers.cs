/*
 * Gives the tests fresh temporary folders and points MAPI_OUTBOX at one so that MAPI sending
 * writes there. It builds a standard action with the subject Report, a two-line body and two
 * recipients, and can attach two small text files. Reload saves an action and reads it back
 * through XmlSerializer, the way the host program loads it.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Mivolix.Action;
using Mivolix.Mail;
using Xunit;

// The tests share the process environment (XDG_CONFIG_HOME, MAPI_OUTBOX, the UI culture).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MailAction.Tests
{
    /// <summary>
    /// テストで使うアクションとフォルダを用意します。
    /// </summary>
    static class Helpers
    {
        public static string NewFolder()
        {
            // A new GUID name gives each call its own empty folder, so tests do not see each
            // other's files.
            return Directory.CreateDirectory(
                Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// 新しいフォルダをMAPIの送信先にします。
        /// </summary>
        public static string NewOutbox()
        {
            string outbox = NewFolder();
            // The latest call decides the folder for the whole process, which is why each test
            // class calls this in a field initializer before anything is sent.
            Environment.SetEnvironmentVariable("MAPI_OUTBOX", outbox);
            return outbox;
        }

        /// <summary>
        /// 件名、2行の本文、2人の宛先を持つアクションを作ります。
        /// </summary>
        public static MailActionImpl NewAction()
        {
            MailActionImpl action = new MailActionImpl();
            action.Subject = "Report";
            action.Body = "line one\nline two";
            foreach (string address in new[] { "alice@example.com", "bob@example.com" })
            {
                ContactInfo ci = new ContactInfo();
                ci.MailAddress = address;
                action.AddRecipient(ci);
            }
            return action;
        }

        /// <summary>
        /// 2つのファイルを作ってアクションに渡し、そのパスを返します。
        /// </summary>
        public static string[] AddFiles(MailActionImpl action)
        {
            string folder = NewFolder();
            string[] paths = { Path.Combine(folder, "a.txt"), Path.Combine(folder, "b.txt") };
            foreach (string path in paths)
            {
                // Each file's text names the file, for example content of b.txt, so a test can
                // find one attachment's bytes in the sent message.
                File.WriteAllText(path, "content of " + Path.GetFileName(path));
                action.AddFile(new ActionFile(path));
            }
            return paths;
        }

        /// <summary>
        /// ホストと同じように保存し、XmlSerializerで読み戻します。
        /// </summary>
        public static MailActionImpl Reload(MailActionImpl action)
        {
            string path = Path.Combine(NewFolder(), "action.xml");
            action.Save(path);
            using (StreamReader sr = new StreamReader(path))
            {
                return (MailActionImpl)new XmlSerializer(typeof(MailActionImpl)).Deserialize(sr);
            }
        }
    }
}
