/*
 * Builds the XQuery text that XQuerySQLBuilder places inside SQL Server's xml query(), exist() and
 * modify() methods. Each subclass keeps its parts in fields set by constructors or properties, and
 * Command() joins them into one string. Single quotes are doubled later by the builder. The
 * attribute-insert and update commands escape double quotes and ampersands inside their own string
 * literals. Select and Exists pass the XPath through unchanged, FLOWR assembles for, where, order
 * by and return clauses, and the insert, update and delete commands emit XML DML statements.
 */
using System;
using System.Text;

namespace Zalrivex.Xml.XQuery
{
    /// <summary>
    /// Base XQuery Command for creation of an XQuery Command
    /// </summary>
    public abstract class XQueryCommand
    {
        /// <summary>
        /// Select, exists and delete use it as the whole expression, and the insert and update
        /// commands use it as the target path; FLOWR does not read it.
        /// </summary>
        protected String _xpath;

        /// <summary>
        /// Returns only the XQuery text. The builder picks query(), exist() or modify() from the
        /// concrete type and wraps the text in SQL.
        /// </summary>
        public abstract String Command();

        public String XPath
        {
            get { return _xpath; }
            set { _xpath = value; }
        }

        protected XQueryCommand()
        {

        }
    }

    /// <summary>
    /// FLOWR XQuery Command
    /// For FOR[name], :=for , WHERE, ORDER BY, RETURN expression
    /// </summary>
    public class FLOWRXQueryCommand : XQueryCommand
    {

        //
        // For Clause
        // for $b in doc('../data/book.xml')/books/book
        //
        //       name := $b
        //       in   := doc('../data/book.xml')/books/book
        //
        String _forname;
        String _for;

        //
        // Where 
        // where $b/price > 30
        //
        //      predicate := $b/price > 30
        //
        String _where;

        //
        // Order By clause
        // order by $b/title
        //
        String _orderby;

        //
        // Return clause
        // return string($b/title)
        //
        String _return;

        /// <summary>
        /// An empty string means that clause is left out of Command().
        /// </summary>
        public FLOWRXQueryCommand()
        {
            _forname = "";
            _for = "";
            _where = "";
            _orderby = "";
            _return = "";
        }

        public FLOWRXQueryCommand(string ForName, string For, string Where, string Orderby, string Return)
        {
            _forname = ForName;
            _for = For;
            _where = Where;
            _orderby = Orderby;
            _return = Return;

        }

        public String ForName
        {
            get { return _forname; }
            set { _forname = value; }
        }

        public String For
        {
            get { return _for; }
            set { _for = value; }
        }
        public String Where
        {
            get { return _where; }
            set { _where = value; }
        }

        public String OrderBy
        {
            get { return _orderby; }
            set { _orderby = value; }
        }

        public String Return
        {
            get { return _return; }
            set { _return = value; }
        }


        /// <summary>
        /// Appends each non-empty clause in for, where, order by, return order. For example,
        /// ForName "$b", For "/books/book", Where "$b/price &gt; 30" and Return "string($b/title)"
        /// give: for $b in /books/book where $b/price &gt; 30 return string($b/title). An empty For
        /// drops the whole for part, ForName included.
        /// </summary>
        public override String Command()
        {
            StringBuilder xquery = new StringBuilder();
            if (_for != String.Empty)
                xquery.Append(String.Format("for {0} in {1}", _forname, _for));

            if (_where != String.Empty)
                xquery.Append(String.Format(" where {0}", _where));

            if (_orderby != String.Empty)
                xquery.Append(String.Format(" order by {0}", _orderby));

            if (_return != String.Empty)
                xquery.Append(String.Format(" return {0}", _return));

            return xquery.ToString();
        }

    }

    /// <summary>
    /// XQuery Select Command
    /// No Parameters - just the xpath 
    /// </summary>
    public class SelectXQueryCommand : XQueryCommand
    {
        public SelectXQueryCommand()
        {
            _xpath = "";
        }

        public SelectXQueryCommand(String xpath)
        {
            _xpath = xpath;
        }

        /// <summary>
        /// Returns XPath unchanged; the builder runs it through query().
        /// </summary>
        public override String Command()
        {
            StringBuilder xquery = new StringBuilder();
            xquery.Append(String.Format("{0}", _xpath));
            return xquery.ToString();
        }

    }

    /// <summary>
    /// Insert Mode Enum - before, into or after the requested xpath
    /// </summary>
    public enum InsertSibling
    {
        /// <summary>
        /// Unknown adds no keyword in InsertNodesXQueryCommand, so the statement then has no into,
        /// before or after.
        /// </summary>
        Unknown,
        Into,
        Before,
        After
    }

    /// <summary>
    /// Insert Location Enum - first or last child of the requested xpath
    /// </summary>
    public enum InsertLocation
    {
        /// <summary>
        /// Unknown adds neither as first nor as last to the statement.
        /// </summary>
        Unknown,
        First,
        Last
    }

    /// <summary>
    /// Insert Nodes XQuery Command
    /// Inserts a Node set into an Xml document at a specific xpath, with a specific location
    /// If an Xml Document Fragment is provided, then the innerXml of the fragment is inserted,
    /// otherwise, innerxml of the passed is parameter is inserted.
    /// If InnerXml is empty, and the document fragment is null, then textNode is inserted.
    /// </summary>
    public class InsertNodesXQueryCommand : XQueryCommand
    {
        // The Node Text to Insert
        String _theNodes;

        // Top of collection or bottom of collection
        InsertLocation _location;

        // proper sibling of the xpath, into, before or after
        InsertSibling _sibling;

       /// <summary>
       /// Defaults insert into the document root "/" with no first or last position.
       /// </summary>
       public InsertNodesXQueryCommand()
        {
            _xpath = "/";
            _location = InsertLocation.Unknown;
            _sibling = InsertSibling.Into;
        }

        public InsertNodesXQueryCommand(String xPath)
        {
            _xpath = xPath;
            _location = InsertLocation.Unknown;
            _sibling = InsertSibling.Into;
        }

        /// <summary>
        /// Keeps only the fragment's InnerXml text; a null fragment throws NullReferenceException
        /// here.
        /// </summary>
        public InsertNodesXQueryCommand(String xPath, System.Xml.XmlDocumentFragment xmlFragment)
        {
            _xpath = xPath;
            _theNodes = xmlFragment.InnerXml;
            _location = InsertLocation.Unknown;
            _sibling = InsertSibling.Into;
        }

        public InsertNodesXQueryCommand(String xPath, String theNodes)
        {
            _xpath = xPath;
            _theNodes = theNodes;
            _location = InsertLocation.Unknown;
            _sibling = InsertSibling.Into;
        }

        public String TheNodes
        {
            get { return _theNodes; }
            set { _theNodes = value; }
        }

        public InsertLocation Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public InsertSibling Sibling
        {
            get { return _sibling; }
            set { _sibling = value; }
        }

        /// <summary>
        /// For example, XPath "/books", TheNodes "&lt;book/&gt;", Location Last and Sibling Into
        /// give: insert &lt;book/&gt; as last  into  (/books)[1]. The doubled spaces come from the
        /// padded keywords. The [1] narrows the target to one node, which an XML DML insert needs.
        /// </summary>
        public override String Command()
        {
            StringBuilder xquery = new StringBuilder();

            // TheNodes goes in verbatim, so it must already be well-formed XML or a valid XQuery
            // expression.
            xquery.Append(String.Format("insert {0}", _theNodes));
            xquery.Append(GetInsertLocation());
            xquery.Append(GetSiblingLocation());
            xquery.Append(String.Format(" ({0})[1]", _xpath));

            return xquery.ToString();
        }

        /// <summary>
        /// Emitted before the sibling keyword, so as first or as last comes ahead of into, before
        /// or after.
        /// </summary>
        private String GetInsertLocation()
        {
            switch (_location)
            {
                case InsertLocation.First:
                    return String.Format(" as first ");
                case InsertLocation.Last:
                    return String.Format(" as last ");
                default:
                    return "";
            }
        }

        private String GetSiblingLocation()
        {
            switch (_sibling)
            {
                case InsertSibling.Into:
                    return String.Format(" into ");
                case InsertSibling.Before:
                    return String.Format(" before ");
                case InsertSibling.After:
                    return String.Format(" after ");
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// Insert Attribute at xpath command
    /// insert attribute att {"123"} as last into (//book)[1]
    /// </summary>
    public class InsertAttributeXQueryCommand : XQueryCommand
    {
        String _attribute;
        String _value;
        InsertLocation _location;

        /// <summary>
        /// This default uses Unknown, which GetInsertLocation turns into a plain into; the other
        /// constructors default to First.
        /// </summary>
        public InsertAttributeXQueryCommand()
        {
            _xpath = "/";
            _attribute = "";
            _location = InsertLocation.Unknown;
        }

        public InsertAttributeXQueryCommand(String xPath)
        {
            _xpath = xPath;
            _attribute = "";
            _location = InsertLocation.First;
        }

        public InsertAttributeXQueryCommand(String xPath, String attributeName)
        {
            _xpath = xPath;
            _attribute = attributeName;
            _location = InsertLocation.First;
        }

        public InsertAttributeXQueryCommand(String xPath, String attributeName, String value)
        {
            _xpath = xPath;
            _attribute = attributeName;
            _value = value;
            _location = InsertLocation.First;
        }

        public InsertLocation Location
        {
            get { return _location; }
            set { _location = value; }
        }

        public String TheName
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public String TheValue
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// For example, TheName "att", TheValue "123", Location Last and XPath "//book" give:
        /// insert attribute att {"123"}  as last into  (//book)[1].
        /// </summary>
        public override String Command()
        {
            StringBuilder xquery = new StringBuilder();

            xquery.Append(String.Format("insert attribute {0}", _attribute));

            // An empty value gives {}. A null value passes this test, and because String.Format
            // writes null as empty, it yields {""}.
            if (_value != String.Empty)
                xquery.Append(String.Format(" {{\"{0}\"}} ", EscapeStringLiteral(_value)));
            else
                xquery.Append(String.Format(" {{}} "));

            xquery.Append(GetInsertLocation());
            xquery.Append(String.Format(" ({0})[1]", _xpath));

            return xquery.ToString();
        }

        /// <summary>
        /// Doubles double quotes and turns &amp; into &amp;amp; so the value stays one XQuery
        /// string literal. For example, a"b&amp;c becomes a""b&amp;amp;c.
        /// </summary>
        private static String EscapeStringLiteral(String text)
        {
            if (text == null)
                return null;

            return text.Replace("&", "&amp;").Replace("\"", "\"\"");
        }


        /// <summary>
        /// Unlike the node insert, this always ends in into, so the attribute is added to the
        /// element matched by XPath.
        /// </summary>
        private String GetInsertLocation()
        {
            switch (_location)
            {
                case InsertLocation.First:
                    return String.Format(" as first into ");
                case InsertLocation.Last:
                    return String.Format(" as last into ");
                default:
                    return String.Format(" into ");
            }
        }
    }

    /// <summary>
    /// Update Attribute Value 
    /// replace value (//book)[1]/@att with "2"
    /// </summary>
    public class UpdateAttributeXQueryCommand : XQueryCommand
    {
        // Attribute Name
        String _attribute;

        // New Value
        String _value;

        /// <summary>
        /// TheValue stays null here, so Command() would emit with "" unless it is set.
        /// </summary>
        public UpdateAttributeXQueryCommand()
        {
            _xpath = "/";
            _attribute = "";
        }

        public UpdateAttributeXQueryCommand(String xPath, String attributeName, String value)
        {
            _xpath = xPath;
            _attribute = attributeName;
            _value = value;
        }

        public String TheName
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public String TheValue
        {
            get { return _value; }
            set { _value = value; }
        }

        public override String Command()
        {
            StringBuilder xquery = new StringBuilder();

            xquery.Append(String.Format("replace value of ({0})[1]/@{1}", _xpath, _attribute));
            xquery.Append(String.Format(" with \"{0}\"", EscapeStringLiteral(_value)));


            return xquery.ToString();
        }

        private static String EscapeStringLiteral(String text)
        {
            if (text == null)
                return null;

            return text.Replace("&", "&amp;").Replace("\"", "\"\"");
        }
    }

    /// <summary>
    /// Update Element Value 
    /// replace value (//book/title/text())[1] with "2"
    /// </summary>
    public class UpdateElementXQueryCommand : XQueryCommand
    {
        // Element Name
        String _attribute;

        // New Value
        String _value;

        public UpdateElementXQueryCommand()
        {
            _xpath = "/";
            _attribute = "";
        }

        public UpdateElementXQueryCommand(String xPath, String attributeName, String value)
        {
            _xpath = xPath;
            _attribute = attributeName;
            _value = value;
        }

        public String TheName
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public String TheValue
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Appends /text() so that the element's text node is the node replaced. For example, XPath
        /// "//book/title" and TheValue "2" give: replace value of (//book/title/text())[1] with
        /// "2".
        /// </summary>
        public override String Command()
        {
            StringBuilder xquery = new StringBuilder();

            xquery.Append(String.Format("replace value of ({0}/text())[1]", _xpath));
            xquery.Append(String.Format(" with \"{0}\"", EscapeStringLiteral(_value)));

            return xquery.ToString();
        }

        private static String EscapeStringLiteral(String text)
        {
            if (text == null)
                return null;

            return text.Replace("&", "&amp;").Replace("\"", "\"\"");
        }
    }

    /// <summary>
    /// Delete XPath Command
    /// </summary>
    public class DeleteXQueryCommand : XQueryCommand
    {
        public DeleteXQueryCommand()
        {
            _xpath = "";
        }

        public DeleteXQueryCommand(String xpath)
        {
            _xpath = xpath;
        }

        public String XPath
        {
            get { return _xpath; }
            set { _xpath = value; }
        }

        /// <summary>
        /// For example, XPath "//book[1]" gives: delete //book[1]. No [1] is added here, so every
        /// node the path matches is deleted.
        /// </summary>
        public override String Command()
        {
            StringBuilder xquery = new StringBuilder();
            xquery.Append(String.Format("delete {0}", _xpath));
            return xquery.ToString();
        }

    }

    /// <summary>
    /// XPath Exists on Xml Document Command
    /// </summary>
    public class ExistsXQueryCommand : XQueryCommand
    {
        public ExistsXQueryCommand()
        {
            _xpath = "";
        }

        public ExistsXQueryCommand(String xpath)
        {
            _xpath = xpath;
        }

        public String XPath
        {
            get { return _xpath; }
            set { _xpath = value; }
        }

        /// <summary>
        /// Returns XPath unchanged; the builder wraps it in exist(), which gives 1 when the path
        /// matches at least one node and 0 otherwise.
        /// </summary>
        public override String Command()
        {
            StringBuilder xquery = new StringBuilder();
            xquery.Append(String.Format("{0}", _xpath));
            return xquery.ToString();
        }
    }

}
