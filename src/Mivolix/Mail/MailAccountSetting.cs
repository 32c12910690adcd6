/*
 * Holds one mail account's sending options as plain read-write properties with no checks, so
 * XmlSerializer can write and read them by property name. The sending mode sits beside options for
 * MAPI (dialog, profile name) and for SMTP (server, port, SSL, user name and password).
 */
namespace Mivolix.Mail
{
    /// <summary>
    /// メール送信のアカウント設定です。XmlSerializerで保存、読み込みされます。
    /// </summary>
    public class MailAccountSetting
    {
        #region フィールド

        /// <summary>
        /// A new setting starts with the zero value of MailMode, port 0, both flags false and every
        /// string null; the tests build settings this way and set only what they use.
        /// </summary>
        MailMode _mode;
        bool _useMapiDialog;
        string _fromAddress;
        string _mapiProfileName;
        string _smtpServer;
        int _smtpPort;
        bool _enableSsl;
        string _user;
        string _password;

        #endregion

        #region プロパティ

        /// <summary>
        /// メールの送信方法を取得または設定します。
        /// </summary>
        public MailMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Simple MAPIでの送信時にメール クライアントのダイアログを表示するかどうかを取得または設定します。
        /// </summary>
        public bool UseMapiDialog
        {
            get { return _useMapiDialog; }
            set { _useMapiDialog = value; }
        }

        /// <summary>
        /// 送信者のメールアドレスを取得または設定します。
        /// </summary>
        public string FromAddress
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }

        /// <summary>
        /// Extended MAPIでログオンするプロファイル名を取得または設定します。
        /// </summary>
        public string MapiProfileName
        {
            get { return _mapiProfileName; }
            set { _mapiProfileName = value; }
        }

        /// <summary>
        /// SMTPサーバー名を取得または設定します。
        /// </summary>
        public string SmtpServer
        {
            get { return _smtpServer; }
            set { _smtpServer = value; }
        }

        /// <summary>
        /// SMTPサーバーのポート番号を取得または設定します。
        /// </summary>
        public int SmtpPort
        {
            // Any int is accepted, including 0, the value a new setting starts with.
            get { return _smtpPort; }
            set { _smtpPort = value; }
        }

        /// <summary>
        /// SSLを使用するかどうかを取得または設定します。
        /// </summary>
        public bool EnableSsl
        {
            get { return _enableSsl; }
            set { _enableSsl = value; }
        }

        /// <summary>
        /// SMTP認証のユーザー名を取得または設定します。
        /// </summary>
        public string AuthentificationUserName
        {
            // XmlSerializer names the element after the property, so renaming the property makes
            // files written under the old name load without the user name; the same holds for
            // every property here.
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// SMTP認証のパスワードを取得または設定します。
        /// </summary>
        public string AuthentificationPassword
        {
            get { return _password; }
            set { _password = value; }
        }

        #endregion
    }
}
