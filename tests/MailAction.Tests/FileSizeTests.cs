/*
 * Checks the prompt shown when the attached files exceed the action's size limit. Each test arms a
 * timer that finds the open message box, records its text and clicks the wanted button, then runs
 * the action. Answering No must raise the sending error and leave the outbox empty; answering Yes
 * must send one message. The constructor attaches a 3072-byte file, sets the limit to 2 and
 * chooses MAPI sending into a fresh outbox.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Mivolix.Action;
using Mivolix.Mail;
using Xunit;
using Resources = global::MailAction.Properties.Resources;

namespace MailAction.Tests
{
    /// <summary>
    /// 添付ファイルが上限を超えたときの確認を、メッセージ ボックスに答えて試します。Xvfbの下で実行します。
    /// </summary>
    public class FileSizeTests
    {
        readonly string _outbox = Helpers.NewOutbox();
        readonly MailActionImpl _action = Helpers.NewAction();
        string _question;

        public FileSizeTests()
        {
            string path = Path.Combine(Helpers.NewFolder(), "big.bin");
            File.WriteAllBytes(path, new byte[3 * 1024]);
            _action.AddFile(new ActionFile(path));
            _action.MaxTotalFileSize = 2;
            _action.Setting = new MailAccountSetting();
            _action.Setting.Mode = MailMode.MAPI;
        }

        [Fact]
        public void AnsweredNoSendsNothing()
        {
            this.AnswerTheBox("No");

            ActionException ex = Assert.Throws<ActionException>(() => _action.DoAction());

            Assert.Equal(Resources.MailAction_SendingErrorMessage, ex.Message);
            Assert.Equal(string.Format(Resources.MailAction_FileSizeOverErrorMessage, 2), _question);
            Assert.Empty(Directory.GetFiles(_outbox));
        }

        [Fact]
        public void AnsweredYesSends()
        {
            this.AnswerTheBox("Yes");

            _action.DoAction();

            Assert.NotNull(_question);
            Assert.Single(Directory.GetFiles(_outbox));
        }

        /// <summary>
        /// 次に開くメッセージ ボックスの文面を覚え、指定した文字のボタンを押します。
        /// </summary>
        void AnswerTheBox(string answer)
        {
            // A Windows Forms timer ticks through the UI message loop, which the modal message box
            // keeps running while DoAction waits on it, so the handler can find and press the
            // button.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    foreach (Control control in form.Controls)
                    {
                        if (control is Button && control.Text == answer)
                        {
                            // Disposing the timer before clicking stops further ticks, so the box
                            // is answered once.
                            timer.Dispose();
                            // Mono's message box keeps its text in this field.
                            _question = (string)form.GetType().GetField("msgbox_text",
                                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                            ((Button)control).PerformClick();
                            return;
                        }
                    }
                }
            };
            timer.Start();
        }
    }
}
