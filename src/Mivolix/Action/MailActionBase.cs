/*
 * Holds the parts of an outgoing mail (sender, subject, body, recipients and attachment paths) and
 * leaves the sending itself to subclasses through Send. Recipients and attachments keep the order
 * in which they were added. They are handed out as new arrays built by ToArray, so a caller that
 * changes a returned array leaves the lists unchanged.
 */
using System.Collections.Generic;

namespace Mivolix.Action
{
    /// <summary>
    /// メールを送信するクラスの基本クラスです。
    /// </summary>
    abstract class MailActionBase
    {
        #region フィールド

        /// <summary>
        /// No member of this class removes entries, so the lists only grow.
        /// </summary>
        List<string> _toAddresses = new List<string>();
        List<string> _attachments = new List<string>();
        string _fromAddress;
        string _title;
        string _contents;

        #endregion

        #region プロパティ

        /// <summary>
        /// 送信者のメールアドレスを取得または設定します。
        /// </summary>
        public string FromAddress
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }

        /// <summary>
        /// メールの件名を取得または設定します。
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// メールの本文を取得または設定します。
        /// </summary>
        public string Contents
        {
            get { return _contents; }
            set { _contents = value; }
        }

        /// <summary>
        /// 添付ファイルのパスを追加された順に返します。
        /// </summary>
        public string[] Attachments
        {
            get { return _attachments.ToArray(); }
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 受信者のメールアドレスを追加します。
        /// </summary>
        public void AddRecipient(string address)
        {
            // The address is not checked: null, or an address already in the list, is added as it
            // is and later returned as it is.
            _toAddresses.Add(address);
        }

        /// <summary>
        /// 添付ファイルのパスを追加します。
        /// </summary>
        public void AddAttachment(string path)
        {
            _attachments.Add(path);
        }

        /// <summary>
        /// 受信者のメールアドレスを追加された順に返します。
        /// </summary>
        public string[] GetToAddresses()
        {
            return _toAddresses.ToArray();
        }

        /// <summary>
        /// メールを送信します。
        /// </summary>
        public abstract void Send();

        #endregion
    }
}
