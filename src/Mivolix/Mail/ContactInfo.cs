/*
 * Holds one recipient's mail address and reads and writes it as XML. ReadXml fills MailAddress
 * from the MailAddress child of a Contact element through ParseTree. WriteXml writes only that
 * child, so the caller writes the enclosing Contact element.
 */
using System.Collections.Generic;
using System.Xml;
using Mivolix.Core;

namespace Mivolix.Mail
{
    /// <summary>
    /// メールの宛先を表します。
    /// </summary>
    public class ContactInfo
    {
        string _mailAddress;

        /// <summary>
        /// メールアドレスを取得または設定します。
        /// </summary>
        public string MailAddress
        {
            get { return _mailAddress; }
            set { _mailAddress = value; }
        }

        /// <summary>
        /// リーダーが位置するContact要素を読み込みます。
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            Dictionary<string, XmlElementFoundEventHandler> dic
                = new Dictionary<string, XmlElementFoundEventHandler>();
            dic.Add("MailAddress", delegate()
            {
                this.MailAddress = reader.ReadElementContentAsString();
            });
            // If the Contact element has no MailAddress child, MailAddress keeps the value it had
            // before.
            SerializationUtility.ParseTree(reader, dic, "Contact");
        }

        /// <summary>
        /// Contact要素の内容を書き込みます。
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("MailAddress", this.MailAddress);
        }
    }
}
