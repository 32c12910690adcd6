/*
 * Declares a parameterless callback that ReadXml uses as a per-element XML handler.
 */
namespace Mivolix.Core
{
    internal delegate void XmlElementFoundEventHandler();
}
