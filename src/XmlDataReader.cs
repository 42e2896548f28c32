using System.Xml;

namespace Zalrivex.Xml.XQuery
{
    /// <summary>
    /// Xml Specific Data Reader
    /// </summary>
    internal class XmlDataReader : XmlBaseDataReader
    {
        /// <summary>
        /// Adds nothing to XmlBaseDataReader. SQLXQueryCommand.ExecuteReader returns this type.
        /// </summary>
        public XmlDataReader(XmlReader xml)
            : base(xml)
        {

        }

    }
}
