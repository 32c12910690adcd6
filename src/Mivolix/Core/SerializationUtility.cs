/*
 * Helps types read and write their own XML. ParseTree walks the children of the element under the
 * reader and lets a caller-supplied handler read each child it knows by name, skipping the rest.
 * WriteBooleanElement writes a bool in the lowercase form XmlConvert uses.
 */
using System.Collections.Generic;
using System.Xml;

namespace Mivolix.Core
{
    /// <summary>
    /// XMLの読み書きを補助します。
    /// </summary>
    internal static class SerializationUtility
    {
        /// <summary>
        /// リーダーが位置する要素の子要素を走査し、名前が一致する子要素ごとにハンドラを呼び出します。
        /// 一致しない子要素は読み飛ばし、終了要素の次まで読み進めます。
        /// </summary>
        /// <param name="reader">走査する要素の開始タグに位置するリーダー</param>
        /// <param name="handlers">子要素名とハンドラの組</param>
        /// <param name="endElementName">走査する要素の名前</param>
        public static void ParseTree(XmlReader reader,
            Dictionary<string, XmlElementFoundEventHandler> handlers, string endElementName)
        {
            reader.MoveToContent();
            // An empty element such as <Contact/> has no end tag, so one Read consumes it and the
            // loop must not run.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.Read();
            while (reader.MoveToContent() != XmlNodeType.EndElement
                || reader.LocalName != endElementName)
            {
                XmlElementFoundEventHandler handler;
                if (reader.NodeType == XmlNodeType.Element
                    && handlers.TryGetValue(reader.LocalName, out handler))
                {
                    // The handler must read its whole element, as ReadElementContentAsString does;
                    // one that leaves the reader where it is gets called again and again.
                    handler();
                }
                else
                {
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// 真偽値を要素として書き込みます。
        /// </summary>
        public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }
    }
}
