/*
 * Parses XML text into an XDocument at construction, and malformed XML throws.
 */
using System.Xml.Linq;

namespace Infragistics
{
    public class NativeXmlProxy
    {
        public NativeXmlProxy(string xml)
        {
            Document = XDocument.Parse(xml);
        }

        public XDocument Document { get; }
    }
}
