/*
 * Sends one configured mail through SMTP, Extended MAPI or Simple MAPI, and saves or restores its
 * configuration as XML. DoAction runs the steps in order. It first loads the account setting from
 * the per-user settings file when none is set, then checks the total attachment size with a Yes/No
 * prompt, and finally dispatches on Setting.Mode. Each sending path builds its message from the
 * same subject, body, recipient list and attachment list, and wraps failures in ActionException
 * with a localized message. ReadXml and WriteXml round-trip name, ID, subject, body, size limit,
 * flags and recipients, but not attachments or the account setting.
 */
namespace Mivolix.Mail
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using Mivolix;
    using Mivolix.Action;
    using Mivolix.Core;
    using Properties = global::MailAction.Properties;

    [XmlRoot("MailAction")]
    public partial class MailActionImpl : IAction, IXmlSerializable
    {
        #region フィールド
        
        /// <summary>
        /// Attachments added through AddFile. Only their file names are used, and they are neither
        /// written nor read by the XML methods.
        /// </summary>
        List<IFileInfo> _files = new List<IFileInfo>();
        /// <summary>
        /// Recipients in insertion order, with duplicates kept. This is the list written to and
        /// read from the Contacts element.
        /// </summary>
        List<ContactInfo> _recipients = new List<ContactInfo>();
        event ProgressChangedEventHandler _progress;
        /// <summary>
        /// Account setting. When it is null at DoAction time, it is loaded from the settings file
        /// or replaced by a default instance.
        /// </summary>
        MailAccountSetting _setting;
        string _subject;

        string _body;
        /// <summary>
        /// Attachment limit in kilobytes, compared against the summed file lengths divided by 1024.
        /// </summary>
        int _maxTotalFileSize;
        bool _applyFileLimit;
        bool _doNotGenerateException;
        /// <summary>
        /// Identity written to and read from the ID element. Each instance gets a new GUID until
        /// ReadXml or the setter replaces it.
        /// </summary>
        Guid _id;
        string _name;
        /// <summary>
        /// When true, Send switches the setting to Simple MAPI with the dialog flag set, whatever
        /// mode was stored.
        /// </summary>
        bool _useManualSending;

        #endregion

        #region コンストラクタ

        public MailActionImpl()
        {
            _id = Guid.NewGuid();
            this.UseFileSizeLimitation = true;
            // Defaults: the size check is enabled with a 5000 KB limit.
            this.MaxTotalFileSize = 5000;
        }

        #endregion

        #region プロパティ

        public  MailAccountSetting Setting 
        {
            get { return _setting; }
            set { _setting = value; }
        }

        public string Subject 
        {
            get { return _subject; } 
            set { _subject = value; }
        }

        public string Body 
        {
            get { return _body; } 
            set { _body = value; }
        }

        public int MaxTotalFileSize 
        {
            get { return _maxTotalFileSize; } 
            set { _maxTotalFileSize = value; }
        }

        public bool UseFileSizeLimitation 
        {
            get { return _applyFileLimit; } 
            set { _applyFileLimit = value; }
        }

        public bool DoNotGenerateException
        {
            get { return _doNotGenerateException; }
            set { _doNotGenerateException = value; }
        }

        /// <summary>
        /// 受信者のメールアドレスを返します。
        /// </summary>
        /// <returns></returns>
        public ContactInfo[] GetRecipients()
        {
            // Returns a new array, so changing the array does not alter the recipient list.
            return _recipients.ToArray();
        }

        #endregion

        #region プライベート メソッド

        /// <summary>
        /// メール送信設定を作業フォルダから読み込みます。
        /// 設定ファイルが存在しない場合はnullが返ります。
        /// </summary>
        /// <returns></returns>
        static MailAccountSetting CreateDefaultSetting()
        {
            // Reading AccountFile also creates the settings folders if they are missing.
            // Deserialization errors from a malformed file are not caught here and propagate out
            // of DoAction.
            MailAccountSetting sets = null;
            // 設定ファイルを読み込む
            if (File.Exists(MailEnvironment.AccountFile))
            {
                using (StreamReader fs = new StreamReader(MailEnvironment.AccountFile))
                {
                    XmlSerializer xs
                        = new XmlSerializer(typeof(MailAccountSetting));
                    sets = (MailAccountSetting)xs.Deserialize(fs);
                }
            }
            else
            {
                return null;
            }
            return sets;
        }

        public static string[] GetMapiProfileNames()
        {
            // Delegates directly to ExtendedMapiClient; no instance state is involved.
            return ExtendedMapiClient.EnumProfileNames();
        }

        /// <summary>
        /// Sums the on-disk lengths of all attachments. When the limit is enabled and exceeded, it
        /// asks the user whether to send anyway, and any answer but Yes throws ActionException so
        /// DoAction stops before Send.
        /// </summary>
        void CheckFileSize()
        {
            if (_applyFileLimit)
            {
                long totalFileSize = 0;
                foreach (IFileInfo fi in _files)
                {
                    // FileInfo.Length throws FileNotFoundException for a missing attachment; that
                    // exception is not wrapped and leaves DoAction unchanged.
                    FileInfo f = new FileInfo(fi.FileName);
                    totalFileSize += f.Length;
                }
                // Integer division in KB. With the default 5000, 5,121,023 bytes gives 5000 and
                // passes, while 5,121,024 bytes gives 5001 and triggers the prompt.
                if (totalFileSize / 1024 > _maxTotalFileSize)
                {
                    // A 1x1 topmost form is shown and brought to the front so that the question
                    // box has an owner window in front of other windows.
                    using (Form dummyForm = new Form())
                    {
                        dummyForm.Size = new System.Drawing.Size(1, 1);
                        dummyForm.StartPosition = FormStartPosition.Manual;
                        System.Drawing.Rectangle r = SystemInformation.VirtualScreen;
                        dummyForm.Location = new System.Drawing.Point(r.Bottom + 10, r.Right + 10);
                        dummyForm.Show();
                        dummyForm.Focus();
                        dummyForm.BringToFront();
                        dummyForm.TopMost = true;
                        // The prompt text receives the configured limit as {0}.
                        if (MessageBox.Show(dummyForm, 
                            string.Format(Properties.Resources.MailAction_FileSizeOverErrorMessage, this._maxTotalFileSize),
                            "MailAction", 
                            MessageBoxButtons.YesNo, 
                            MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            // The form is closed before throwing; the using block disposes it in
                            // either case.
                            dummyForm.Close();
                            throw new ActionException(
                                Properties.Resources.MailAction_SendingErrorMessage);
                        }
                        dummyForm.Close();
                    }
                }
            }
        }

        void Send()
        {
            // Manual sending overwrites the mode on the Setting object itself, so the change
            // persists for later calls on this instance and for any other holder of that setting.
            if (this.UseManualSending)
            {
                this.Setting.Mode = MailMode.MAPI;
                this.Setting.UseMapiDialog = true;
            }

            // A mode outside the three listed values sends nothing and raises no error.
            switch (this.Setting.Mode)
            {
                case MailMode.SMTP:
                    this.SendBySmtp();
                    break;
                case MailMode.EXTENDED_MAPI:
                    this.SendByExtendedMapi();
                    break;
                case MailMode.MAPI:
                    this.SendBySimpleMapi();
                    break;
            }
        }

        /// <summary>
        /// SimpleMAPIを使用してメールを送信します。
        /// </summary>
        void SendBySimpleMapi()
        {
            try
            {
                SimpleMapiClient mac = new SimpleMapiClient();
                // The dialog flag comes from the setting; manual sending forces it to true in
                // Send.
                mac.ShowDialog = this.Setting.UseMapiDialog;
                mac.Send(this.GetMapiMessage());
            }
            catch (NotSupportedException nex)
            {
                string message = Properties.Resources.MailAction_SendingErrorMessage;
                // When a NotSupportedException carries an inner exception, it is unwrapped so that
                // the ActionException points at the underlying cause.
                if (nex.InnerException != null)
                {
                    throw new ActionException(message, nex.InnerException);
                }
                else
                {
                    throw new ActionException(message, nex);
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including errors while building the message, is wrapped with
                // the same localized message.
                throw new ActionException(
                    Properties.Resources.MailAction_SendingErrorMessage, ex);
            }
        }

        /// <summary>
        /// Shared by both MAPI paths. It takes the sender from the setting, then the subject and
        /// the body with \n expanded to Environment.NewLine, then recipients and attachments in
        /// list order. A null Body throws here, and the calling catch blocks turn that into
        /// ActionException.
        /// </summary>
        MapiMailMessage GetMapiMessage()
        {
            MapiMailMessage msg = new MapiMailMessage();
            msg.FromAddress = this.Setting.FromAddress;
            msg.Subject = this.Subject;
            msg.Contents = this.Body.Replace("\n", Environment.NewLine);
            foreach (ContactInfo reci in _recipients)
            {
                msg.AddRecipient(reci.MailAddress);
            }
            foreach (IFileInfo fi in _files)
            {
                msg.AddAttachment(fi.FileName);
            }
            return msg;
        }

        /// <summary>
        /// Extended MAPIを使用してメールを送信します。
        /// </summary>
        void SendByExtendedMapi()
        {
            try
            {
                // The client is disposed after sending, even when LogOn or Send throws.
                using (ExtendedMapiClient mec = new ExtendedMapiClient())
                {
                    // MAPIにログオンする。
                    mec.LogOn(
                        System.IntPtr.Zero,
                        this.Setting.MapiProfileName,
                        0);
                    // メールを送信する。
                    mec.Send(this.GetMapiMessage());
                }
            }
            catch (NotSupportedException nex)
            {
                // In this path the wrapped message ends with a line break; the other paths use the
                // resource text as is.
                string message
                    = Properties.Resources.MailAction_SendingErrorMessage + Environment.NewLine;
                if (nex.InnerException != null)
                {
                    throw new ActionException(message, nex.InnerException);
                }
                else
                {
                    throw new ActionException(message, nex);
                }
            }
            catch (Exception ex)
            {
                throw new ActionException(
                    Properties.Resources.MailAction_SendingErrorMessage, ex);
            }
        }

        /// <summary>
        /// メールの受信者を設定します。
        /// </summary>
        /// <param name="ma"></param>
        void AddRecipient(MailActionBase ma)
        {
            // Copies each recipient's address into the SMTP action in list order; only SendBySmtp
            // calls it.
            foreach (ContactInfo reci in _recipients)
            {
                ma.AddRecipient(reci.MailAddress);
            }
        }

        /// <summary>
        /// メールの添付ファイルを設定します。
        /// </summary>
        void AddFile(MailActionBase ma)
        {
            // Copies each attachment's file name into the SMTP action in list order.
            foreach (IFileInfo fi in _files)
            {
                ma.AddAttachment(fi.FileName);
            }
        }

        /// <summary>
        /// SMTPを使用してメールを送信します。
        /// </summary>
        void SendBySmtp()
        {
            try
            {
                // The SMTP action is filled entirely from this object and its Setting. Port is
                // overwritten from SmtpPort, replacing the action's default of 25.
                SmtpMailAction ma = new SmtpMailAction();
                ma.FromAddress = this.Setting.FromAddress;
                ma.Title = this.Subject;
                // The body is normalized to Environment.NewLine breaks, which SmtpMailAction turns
                // into <br /> when it builds an HTML view.
                ma.Contents = this.Body.Replace("\n", Environment.NewLine);
                ma.AuthentificationPassword = this.Setting.AuthentificationPassword;
                ma.AuthentificationUserName = this.Setting.AuthentificationUserName;
                ma.EnableSsl = this.Setting.EnableSsl;
                ma.Port = this.Setting.SmtpPort;
                ma.Server = this.Setting.SmtpServer;
                AddRecipient(ma);
                AddFile(ma);
                ma.Send();
            }
            catch (System.Net.Mail.SmtpFailedRecipientException sprex)
            {
                // SmtpFailedRecipientException derives from SmtpException, so this handler must
                // come before the next one. It keeps the exception itself as the inner exception
                // instead of unwrapping it.
                throw new ActionException(
                    Properties.Resources.MailAction_SendingErrorMessage, sprex);
            }
            catch (System.Net.Mail.SmtpException sex)
            {
                string message
                    = Properties.Resources.MailAction_SendingErrorMessage;
                // For other SMTP errors, the inner exception is used as the cause when present.
                if (sex.InnerException != null)
                {
                    throw new ActionException(message, sex.InnerException);
                }
                else
                {
                    throw new ActionException(message, sex);
                }
            }
            catch (Exception ex)
            {
                throw new ActionException(
                    Properties.Resources.MailAction_SendingErrorMessage, ex);
            }
        }

        #endregion        	
        	

        #region Public メソッド

        /// <summary>
        /// メールの受信者にアドレスを追加します。
        /// </summary>
        /// <param name="ci"></param>
        public void AddRecipient(ContactInfo ci)
        {
            // Each call appends, with no duplicate or null check.
            _recipients.Add(ci);
        }

        public void ClearRecipients()
        {
            _recipients.Clear();
        }

        #endregion

        #region IAction メンバ

        /// <summary>
        /// アクションを識別するためのGUIDを返します。
        /// </summary>
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// アクションの動作内容を定義します。
        /// </summary>
        public void DoAction()
        {
            // The settings file is read only when no setting is assigned. A missing file yields a
            // default-constructed setting, so Send never sees a null Setting.
            if (this.Setting == null)
            {
                this.Setting = CreateDefaultSetting();
                if (Setting == null)
                {
                    Setting = new MailAccountSetting();
                }
            }
            // The size check runs before sending and throws ActionException when the user
            // declines.
            CheckFileSize();
            // A NotSupportedException escaping Send is ignored, and DoAction returns normally.
            try
            {
                this.Send();
            }
            catch (System.NotSupportedException)
            {
            }
        }

        public void AddFile(IFileInfo fileInfo)
        {
            _files.Add(fileInfo);
        }

        /// <summary>
        /// 編集情報をファイルに保存します。
        /// </summary>
        /// <param name="fileName">保存先のファイル パス</param>
        public void Save(string fileName)
        {
            // Overwrites the file as UTF-8. XmlSerializer calls WriteXml inside a MailAction root
            // element taken from the XmlRoot attribute.
            using (StreamWriter sw
                = new StreamWriter(fileName, false, System.Text.Encoding.UTF8))
            {
                XmlSerializer xs
                    = new XmlSerializer(typeof(MailActionImpl));
                xs.Serialize(sw, this);
            }
        }

        public Guid TypeId
        {
            // A new Guid is parsed from the constant on every read, so all instances report the
            // same type id.
            get { return new Guid(Constants.MAIL_ACTION_TYPE_ID); }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// アクションの進捗状況が変化したときに発生します。
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add { _progress = (ProgressChangedEventHandler) 
                        System.Delegate.Combine(_progress, value); }
            remove { _progress = (ProgressChangedEventHandler) 
                        System.Delegate.Remove(_progress, value); }
        }

        public bool UseManualSending
        {
            get { return _useManualSending; }
            set { _useManualSending = value; }
        }
        #endregion

        #region IXmlSerializable メンバ

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // No schema is provided; null is returned for IXmlSerializable.
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Maps each child element name to a handler that reads that element's content from the
            // shared reader. ParseTree receives the map together with the name of the enclosing
            // element.
            Dictionary<string, XmlElementFoundEventHandler> dic
                = new Dictionary<string, XmlElementFoundEventHandler>();
            int version = 1000;
            dic.Add("Version", delegate()
            {
                version = reader.ReadElementContentAsInt();
            });
            dic.Add("ID", delegate()
            {
                // Accepts the braced form that WriteXml produces with ToString("B").
                this.Id = new Guid(reader.ReadElementContentAsString());
            });
            dic.Add("Name", delegate()
            {
                this.Name = reader.ReadElementContentAsString();
            });
            dic.Add("Subject", delegate()
            {
                this.Subject = reader.ReadElementContentAsString();
            });
            dic.Add("Body", delegate()
            {
                this.Body = reader.ReadElementContentAsString();
            });
            dic.Add("MaxFileSize", delegate()
            {
                // Parsed as an integer, matching the invariant-culture digits that WriteXml
                // writes.
                this.MaxTotalFileSize = reader.ReadElementContentAsInt();
            });
            dic.Add("ApplyFileLimitation", delegate()
            {
                this.UseFileSizeLimitation = reader.ReadElementContentAsBoolean();
            });
            dic.Add("ApplyManualSending", delegate()
            {
                this.UseManualSending = reader.ReadElementContentAsBoolean();
            });
            // Contacts gets its own nested map, so each Contact child is parsed by
            // ContactInfo.ReadXml and appended. Existing recipients are not cleared first, so
            // reading into a populated instance adds to its list.
            dic.Add("Contacts", delegate()
            {
                // 宛先リストを読みとる。
                Dictionary<string, XmlElementFoundEventHandler> contacts
                    = new Dictionary<string, XmlElementFoundEventHandler>();
                contacts.Add("Contact", delegate()
                {
                    ContactInfo ci = new ContactInfo();
                    ci.ReadXml(reader);
                    this.AddRecipient(ci);
                });
                SerializationUtility.ParseTree(reader, contacts, "Contacts");
            });
            SerializationUtility.ParseTree(reader,
                dic, "MailAction");
        }

        /// <summary>
        /// Attachments and Setting are not written, so a Save followed by a load keeps only the
        /// name, ID, text, limit, flags and recipients.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            // バージョン
            writer.WriteElementString("Version", "1000");
            // 名称
            writer.WriteElementString("Name",
                this.Name);
            // ID
            writer.WriteElementString("ID",
                this.Id.ToString("B"));
            // メールの件名
            writer.WriteElementString("Subject",
                this.Subject);
            // メールの本文
            writer.WriteElementString("Body",
                this.Body);
            // 合計ファイルサイズ
            writer.WriteElementString("MaxFileSize",
                this.MaxTotalFileSize.ToString(
                    System.Globalization.CultureInfo.InvariantCulture));
            // 合計ファイルサイズ制限を使用するかどうか
            SerializationUtility.WriteBooleanElement(writer, "ApplyFileLimitation",
                this.UseFileSizeLimitation);
            // メール送信前の確認を使用するかどうか
            SerializationUtility.WriteBooleanElement(writer, "ApplyManualSending",
                this.UseManualSending);

            // 宛先の書き込み
            writer.WriteStartElement("Contacts");
            {

                // The Count attribute records how many Contact children follow.
                writer.WriteAttributeString("Count", _recipients.Count.ToString(
                    System.Globalization.CultureInfo.InvariantCulture));
                foreach (ContactInfo ci in _recipients)
                {
                    // Each recipient is wrapped in a Contact element and writes its own content
                    // inside it, mirroring the Contact handler in ReadXml.
                    writer.WriteStartElement("Contact");
                    ci.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }


        #endregion
    }
}
