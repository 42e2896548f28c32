/*
 * Checks the exact XQuery text each command class builds, and the SQL statement that
 * SQLXQueryCommand wraps around it. No server or connection is needed, since only text is
 * compared.
 */
using System;
using Xunit;

namespace Zalrivex.Xml.XQuery.Tests
{
    /// <summary>
    /// The XQuery text that the command classes build, and the SQL that SQLXQueryCommand holds for it
    /// </summary>
    public class XQueryCommandTests
    {
        [Fact]
        public void CommandsBuildTheirXQuery()
        {
            InsertNodesXQueryCommand insert = new InsertNodesXQueryCommand("/books");
            insert.TheNodes = "<book/>";
            insert.Location = InsertLocation.First;
            InsertAttributeXQueryCommand insertAttribute = new InsertAttributeXQueryCommand();
            insertAttribute.TheName = "lang";
            insertAttribute.TheValue = "en";

            Assert.Equal("/books/book", new SelectXQueryCommand("/books/book").Command());
            Assert.Equal("//book[@id=1]", new ExistsXQueryCommand("//book[@id=1]").Command());
            Assert.Equal("delete /books/book[1]", new DeleteXQueryCommand("/books/book[1]").Command());
            // The double spaces belong to the generated text, so the comparison must keep them.
            Assert.Equal("insert <book/> as first  into  (/books)[1]", insert.Command());
            // The value's quote is doubled and & becomes &amp;, and this constructor writes "as
            // first".
            Assert.Equal("insert attribute cat {\"a\"\"&amp;b\"}  as first into  (//book)[1]",
                new InsertAttributeXQueryCommand("//book", "cat", "a\"&b").Command());
            // Without a target path the default constructor inserts into (/)[1] with no location
            // phrase.
            Assert.Equal("insert attribute lang {\"en\"}  into  (/)[1]", insertAttribute.Command());
        }

        [Fact]
        public void FLOWRSeparatesItsClauses()
        {
            FLOWRXQueryCommand flowr = new FLOWRXQueryCommand("$b", "/books/book", "$b/price > 30", "$b/title", "$b/title");

            Assert.Equal("for $b in /books/book where $b/price > 30 order by $b/title return $b/title", flowr.Command());
        }

        [Theory]
        [InlineData(1, "1")]
        [InlineData("O'Neil", "'O''Neil'")]
        public void SQLXQueryCommandHoldsTheStatement(object id, String sqlId)
        {
            SQLXMLTable table = new SQLXMLTable { TableName = "Books", ColumnName = "Doc", IDcolumn = "ID", ID = id };

            // Apostrophes in the XQuery are doubled inside the SQL literal, and building
            // CommandText works with a null connection.
            Assert.Equal("SELECT Doc.query( '//book[@cat=''x'']' ) FROM Books WHERE ID=" + sqlId,
                new SQLXQueryCommand(new SelectXQueryCommand("//book[@cat='x']"), table, null).CommandText);
            Assert.Equal("SELECT Doc.exist( '/books' ) FROM Books WHERE ID=" + sqlId,
                new SQLXQueryCommand(new ExistsXQueryCommand("/books"), table, null).CommandText);
            Assert.Equal("UPDATE Books SET Doc.modify( 'delete /books/book' )  WHERE ID=" + sqlId,
                new SQLXQueryCommand(new DeleteXQueryCommand("/books/book"), table, null).CommandText);
        }
    }
}
