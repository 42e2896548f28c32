/*
 * Drives the library's commands through System.Data.SqlClient against a TdsServer, then checks the
 * stored document with DoesXPathExist. Each test instance loads the data folder into a new
 * in-memory server, so changes made by one test never reach another. The helpers wrap each command
 * in a SQLXQueryCommand on a fresh connection, and Dispose stops the listener.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SqlServerStandIn;
using Xunit;

namespace Zalrivex.Xml.XQuery.Tests
{
    /// <summary>
    /// The library's jobs through System.Data.SqlClient against the SQL Server stand-in,
    /// a fresh copy of the Books table for each test
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// Port 0 takes a free port. xUnit creates a new instance of the class for every test, so
        /// each test gets its own copy of the data.
        /// </summary>
        private readonly TdsServer _server = new TdsServer(0, Path.Combine(AppContext.BaseDirectory, "data"));
        private readonly SQLXMLTable _books = new SQLXMLTable { TableName = "Books", ColumnName = "Doc", IDcolumn = "ID", ID = 1 };

        public void Dispose()
        {
            _server.Dispose();
        }

        private SqlConnection Connect()
        {
            // Port reports the port that the listener actually bound to.
            return new SqlConnection(String.Format("Server=127.0.0.1,{0};User Id=sa;Password=any;Encrypt=false", _server.Port));
        }

        private object Select(XQueryCommand query)
        {
            return new SQLXQueryCommand(query, _books, Connect()).ExecuteScalar();
        }

        private int Modify(XQueryCommand command)
        {
            return new SQLXQueryCommand(command, _books, Connect()).ExecuteNonQuery();
        }

        private bool Exists(String xpath)
        {
            return XQueryUtilities.DoesXPathExist(xpath, _books, Connect());
        }

        [Fact]
        public void SelectReturnsTheXml()
        {
            Assert.Equal("<title>A Life in Letters</title>", Select(new SelectXQueryCommand("/books/book[@id=2]/title")));
        }

        [Fact]
        public void FLOWRReturnsTheMatchesInOrder()
        {
            FLOWRXQueryCommand flowr = new FLOWRXQueryCommand("$b", "/books/book", "$b/price > 30", "$b/author", "$b/title");

            Assert.Equal("<title>Small Worlds</title><title>A Life in Letters</title>", Select(flowr));
        }

        [Fact]
        public void InsertNodesAddsThem()
        {
            InsertNodesXQueryCommand insert = new InsertNodesXQueryCommand("/books");
            insert.TheNodes = "<book id=\"4\"><title>Night Songs</title></book>";
            insert.Location = InsertLocation.First;

            Assert.Equal(1, Modify(insert));
            // book[1] confirms that InsertLocation.First put the new book ahead of the existing
            // ones.
            Assert.True(Exists("/books/book[1][@id=4]/title"));
        }

        [Fact]
        public void InsertNodesFromTheNodesConstructorGoesInto()
        {
            Assert.Equal(1, Modify(new InsertNodesXQueryCommand("/books", "<book id=\"5\"/>")));
            // With no location given the nodes go into /books and are appended, so the new book is
            // last().
            Assert.True(Exists("/books/book[last()][@id=5]"));
        }

        [Fact]
        public void InsertAttributeAddsItWithItsValue()
        {
            Assert.Equal(1, Modify(new InsertAttributeXQueryCommand("/books/book[@id=2]", "note", "\"A\" & B")));
            Assert.True(Exists("/books/book[@id=2][@note='\"A\" & B']"));
        }

        [Fact]
        public void UpdateAttributeReplacesItsValue()
        {
            Assert.Equal(1, Modify(new UpdateAttributeXQueryCommand("/books/book[@id=2]", "cat", "memoir")));
            Assert.True(Exists("/books/book[@id=2][@cat='memoir']"));
        }

        [Fact]
        public void UpdateElementReplacesItsText()
        {
            Assert.Equal(1, Modify(new UpdateElementXQueryCommand("/books/book[@id=1]/price", "price", "19.99")));
            Assert.True(Exists("/books/book[@id=1][price='19.99']"));
        }

        [Fact]
        public void DeleteRemovesTheNodes()
        {
            // The count is rows updated, not nodes removed, so one row gives 1.
            Assert.Equal(1, Modify(new DeleteXQueryCommand("/books/book[@id=3]")));
            Assert.False(Exists("/books/book[@id=3]"));
            // The other books stay.
            Assert.True(Exists("/books/book[@id=2]"));
        }

        [Fact]
        public void DoesXPathExistAnswersForTheRowOfTheID()
        {
            Assert.True(Exists("/books/book[@cat='science']"));
            Assert.False(Exists("/books/magazine"));
            // No row has ID 7. The exist query then returns no value, and the check reads false.
            _books.ID = 7;
            Assert.False(Exists("/books/book"));
        }

        [Fact]
        public void CreateNodesFromXPathAddsWhatIsMissing()
        {
            SqlConnection connection = Connect();

            Assert.Equal(1, XQueryUtilities.CreateNodesFromXPath("/books/shelf/row", _books, connection));
            Assert.True(Exists("/books/shelf/row"));
            // Adding @isbn puts the attribute on an existing book, so no fourth book appears.
            Assert.Equal(1, XQueryUtilities.CreateNodesFromXPath("/books/book/@isbn", _books, connection));
            Assert.True(Exists("/books/book/@isbn"));
            Assert.False(Exists("/books/book[4]"));
            // A path that already exists returns 0 and adds nothing.
            Assert.Equal(0, XQueryUtilities.CreateNodesFromXPath("/books/book/title", _books, connection));
            Assert.Equal(1, XQueryUtilities.CreateNodesFromXPath("/books/box[1]", _books, connection));
            Assert.True(Exists("/books/box[1]"));
            _books.ID = 7;
            // A missing row also returns 0.
            Assert.Equal(0, XQueryUtilities.CreateNodesFromXPath("shelf/row", _books, connection));
        }

        [Fact]
        public void FillAndFillSchemaGiveTheBooks()
        {
            DataSet filled = new DataSet();
            SQLXmlDataAdapter adapter = Adapter();

            Assert.Equal(6, adapter.Fill(filled));
            // Rows[1] is the second book, whose id is 2.
            Assert.Equal("A Life in Letters", filled.Tables["book"].Rows[1]["title"]);
            Assert.Contains(adapter.FillSchema(new DataSet(), SchemaType.Source), table => table.TableName == "book" && table.Columns.Contains("price"));
        }

        private SQLXmlDataAdapter Adapter()
        {
            return new SQLXmlDataAdapter(new SQLXQueryCommand(new SelectXQueryCommand("/books"), _books, Connect()));
        }

        [Fact]
        public void ExecuteReaderReadsTheElementsAttributes()
        {
            SqlConnection connection = Connect();
            // Selects the edition elements of the books with id 1 and 2. Their attributes number
            // and year become the reader's columns.
            IDataReader reader = new SQLXQueryCommand(new SelectXQueryCommand("/books/book[@id<3]/edition"), _books, connection).ExecuteReader();

            Assert.True(reader.Read());
            Assert.Equal("number", reader.GetName(0));
            // The values come back as strings, yet GetInt32 below converts "2005".
            Assert.Equal("2", reader[0]);
            Assert.Equal(2005, reader.GetInt32(reader.GetOrdinal("year")));
            Assert.True(reader.Read());
            Assert.Equal("1998", reader["year"]);
            Assert.False(reader.Read());
            // The same connection still serves another command after the reader is finished.
            Assert.True(XQueryUtilities.DoesXPathExist("/books", _books, connection));
        }

        [Fact]
        public void AnXQueryTheServerCannotParseRaisesTheLibraryException()
        {
            Exception e = Assert.ThrowsAny<ApplicationException>(() => Select(new SelectXQueryCommand("/books/book[")));

            Assert.Equal("SQLXQueryException", e.GetType().Name);
            Assert.IsType<SqlException>(e.InnerException);
        }
    }
}
