/*
 * Runs the standard action through MAPI sending into a fresh outbox folder and reads back the text
 * file the MAPI client writes for each message. The cases cover Extended MAPI through the profile
 * named in the setting and a profile that does not exist. A third case covers manual sending,
 * which is expected to switch the shared setting itself to Simple MAPI with the dialog.
 */
using System;
using System.IO;
using Mivolix.Action;
using Mivolix.Mail;
using Xunit;
using Resources = global::MailAction.Properties.Resources;

namespace MailAction.Tests
{
    public class MapiTests
    {
        readonly string _outbox = Helpers.NewOutbox();
        readonly MailActionImpl _action = Helpers.NewAction();
        readonly MailAccountSetting _setting = new MailAccountSetting();

        public MapiTests()
        {
            _setting.FromAddress = "reports@example.com";
            _action.Setting = _setting;
        }

        [Fact]
        public void ExtendedMapiSendsThroughTheSettingsProfile()
        {
            // Profiles are subfolders of the outbox, so this creates a profile named Work, and the
            // message lands inside it rather than in the outbox itself.
            string profile = Directory.CreateDirectory(Path.Combine(_outbox, "Work")).FullName;
            _setting.Mode = MailMode.EXTENDED_MAPI;
            _setting.MapiProfileName = "Work";
            string[] files = Helpers.AddFiles(_action);

            _action.DoAction();

            Assert.Equal(string.Join(Environment.NewLine,
                "From: reports@example.com",
                "To: alice@example.com",
                "To: bob@example.com",
                "Subject: Report",
                "Attachment: " + files[0],
                "Attachment: " + files[1],
                "Dialog: False",
                "",
                "line one" + Environment.NewLine + "line two"),
                File.ReadAllText(Assert.Single(Directory.GetFiles(profile))));
            Assert.Equal(new[] { "Work" }, MailActionImpl.GetMapiProfileNames());
        }

        [Fact]
        public void MissingProfileThrowsAndSendsNothing()
        {
            _setting.Mode = MailMode.EXTENDED_MAPI;
            _setting.MapiProfileName = "Missing";

            ActionException ex = Assert.Throws<ActionException>(() => _action.DoAction());

            // Here the expected error message is the sending error text followed by a newline,
            // unlike the file-size and SMTP failures, which expect the bare text.
            Assert.Equal(Resources.MailAction_SendingErrorMessage + Environment.NewLine, ex.Message);
            Assert.Empty(Directory.GetFileSystemEntries(_outbox));
        }

        [Fact]
        public void ManualSendingUsesSimpleMapiWithTheDialog()
        {
            _setting.Mode = MailMode.SMTP;
            _action.UseManualSending = true;

            _action.DoAction();

            Assert.Contains("Dialog: True", File.ReadAllText(Assert.Single(Directory.GetFiles(_outbox))));
            // The test expects DoAction to change the setting object it was given, not a copy.
            Assert.Equal(MailMode.MAPI, _setting.Mode);
            Assert.True(_setting.UseMapiDialog);
        }
    }
}
