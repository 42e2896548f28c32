// Stand-in for Microsoft SQL Server, not SQL Server itself: the XQuery that Zalrivex.Xml.XQuery's
// command classes write, evaluated as XPath with System.Xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

namespace SqlServerStandIn
{
    /// <summary>
    /// Queries (XPath or for $v in P [where W] [order by O] return R) and the modify forms
    /// </summary>
    public static class XQueryEvaluator
    {
        private static readonly Regex Flowr = new Regex(
            @"^\s*for\s+\$(\w+)\s+in\s+(.+?)(?:\s+where\s+(.+?))?(?:\s+order\s+by\s+(.+?))?\s+return\s+(.+?)\s*$", RegexOptions.Singleline);

        private static readonly Regex InsertAttribute = new Regex(
            @"^\s*insert\s+attribute\s+([\w.:-]+)\s*\{\s*(?:""((?:[^""]|"""")*)"")?\s*\}\s*(?:as\s+(?:first|last)\s+)?into\s+(\(.+\)\[1\])\s*$", RegexOptions.Singleline);

        private static readonly Regex InsertNodes = new Regex(
            @"^\s*insert\s+(.+?)\s+(?:as\s+(first|last)\s+)?(into|before|after)\s+(\(.+\)\[1\])\s*$", RegexOptions.Singleline);

        private static readonly Regex ReplaceValue = new Regex(
            @"^\s*replace\s+value\s+of\s+(\(.+\)\[1\](?:/@[\w.:-]+)?)\s+with\s+""((?:[^""]|"""")*)""\s*$", RegexOptions.Singleline);

        private static readonly Regex Delete = new Regex(@"^\s*delete\s+(.+?)\s*$", RegexOptions.Singleline);

        /// <summary>
        /// The items that the query selects: nodes, or the one value of an expression that selects none
        /// </summary>
        public static List<object> Evaluate(XmlDocument row, String xquery)
        {
            XPathNavigator root = row.CreateNavigator();
            Match flowr = Flowr.Match(xquery);
            if (!flowr.Success)
                return Items(root.Evaluate(xquery));

            // $v is bound to each node of P in turn by evaluating W, O and R with that node as the context
            Regex variable = new Regex(@"\$" + flowr.Groups[1].Value + @"\b");
            Func<int, String> bound = group => variable.Replace(flowr.Groups[group].Value, ".");
            IEnumerable<XPathNavigator> nodes = Items(root.Evaluate(bound(2))).Cast<XPathNavigator>();
            if (flowr.Groups[3].Success)
                nodes = nodes.Where(node => (bool)node.Evaluate(String.Format("boolean({0})", bound(3))));
            if (flowr.Groups[4].Success)
                nodes = nodes.OrderBy(node => (String)node.Evaluate(String.Format("string({0})", bound(4))), StringComparer.Ordinal);
            return nodes.SelectMany(node => Items(node.Evaluate(bound(5)))).ToList();
        }

        /// <summary>
        /// The items as XML text: nodes as their markup, values as escaped text
        /// </summary>
        public static String Serialize(List<object> items)
        {
            StringBuilder text = new StringBuilder();
            foreach (object item in items)
            {
                if (item is XPathNavigator)
                    text.Append(((XPathNavigator)item).OuterXml);
                else if (item is bool)
                    text.Append(XmlConvert.ToString((bool)item));
                else if (item is double)
                    text.Append(XmlConvert.ToString((double)item));
                else
                    text.Append(((String)item).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
            }
            return text.ToString();
        }

        /// <summary>
        /// Applies insert (nodes or an attribute), replace value of, or delete to the row
        /// </summary>
        public static void Modify(XmlDocument row, String xquery)
        {
            Match match = InsertAttribute.Match(xquery);
            if (match.Success)
            {
                ((XmlElement)Target(row, match.Groups[3].Value)).SetAttribute(match.Groups[1].Value, Unescape(match.Groups[2].Value));
                return;
            }

            match = InsertNodes.Match(xquery);
            if (match.Success)
            {
                XmlNode target = Target(row, match.Groups[4].Value);
                XmlDocumentFragment nodes = row.CreateDocumentFragment();
                nodes.InnerXml = match.Groups[1].Value;
                if (match.Groups[3].Value == "before")
                    target.ParentNode.InsertBefore(nodes, target);
                else if (match.Groups[3].Value == "after")
                    target.ParentNode.InsertAfter(nodes, target);
                else if (match.Groups[2].Value == "first")
                    target.PrependChild(nodes);
                else
                    target.AppendChild(nodes);
                return;
            }

            match = ReplaceValue.Match(xquery);
            if (match.Success)
            {
                XmlNode target = Target(row, match.Groups[1].Value);
                if (!(target is XmlAttribute || target is XmlText))
                    throw new InvalidOperationException(String.Format("The target of 'replace value of' must be an attribute or a text node: {0}", match.Groups[1].Value));
                target.Value = Unescape(match.Groups[2].Value);
                return;
            }

            match = Delete.Match(xquery);
            if (match.Success)
            {
                foreach (XmlNode node in row.SelectNodes(match.Groups[1].Value).Cast<XmlNode>().ToList())
                {
                    if (node is XmlAttribute)
                        ((XmlAttribute)node).OwnerElement.RemoveAttributeNode((XmlAttribute)node);
                    else
                        node.ParentNode.RemoveChild(node);
                }
                return;
            }

            throw new NotSupportedException(String.Format("The stand-in can't parse the modify XQuery: {0}", xquery));
        }

        private static List<object> Items(object result)
        {
            XPathNodeIterator nodes = result as XPathNodeIterator;
            if (nodes == null)
                return new List<object> { result };

            List<object> items = new List<object>();
            while (nodes.MoveNext())
                items.Add(nodes.Current.Clone());
            return items;
        }

        private static XmlNode Target(XmlDocument row, String xpath)
        {
            XmlNode target = row.SelectSingleNode(xpath);
            if (target == null)
                throw new InvalidOperationException(String.Format("The target of the modify XQuery is empty: {0}", xpath));
            return target;
        }

        private static String Unescape(String literal)
        {
            // Only doubled quotes and &amp; are decoded, whereas SQL Server decodes every
            // predefined entity and character reference in an XQuery string literal.
            return literal.Replace("\"\"", "\"").Replace("&amp;", "&");
        }
    }
}
