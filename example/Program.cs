/*
 * Runs four library jobs against row 1 of the Books table and prints each result: a path check, a
 * select, an insert of a book, and a fill of a DataSet. Each job gets its own new SqlConnection
 * from the same connection string. The insert comes before the fill, so the printed book list
 * already includes the added book.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zalrivex.Xml.XQuery;

namespace Zalrivex.Xml.XQuery.Example
{
    /// <summary>
    /// Runs the library's jobs on row 1 of the Books table; start the SQL Server stand-in first (README)
    /// </summary>
    public static class Program
    {
        public static void Main(String[] args)
        {
            // The first command-line argument, when given, replaces the default connection string.
            String connectionString = args.Length > 0 ? args[0] : "Server=127.0.0.1,14330;User Id=sa;Password=any;Encrypt=false";
            // The table, xml column and ID column names go into the generated SQL, and ID 1 picks
            // which row's document every job reads or changes.
            SQLXMLTable books = new SQLXMLTable { TableName = "Books", ColumnName = "Doc", IDcolumn = "ID", ID = 1 };

            bool exists = XQueryUtilities.DoesXPathExist("/books/book", books, new SqlConnection(connectionString));
            Console.WriteLine(String.Format("/books/book exists: {0}", exists));

            SQLXQueryCommand select = new SQLXQueryCommand(new SelectXQueryCommand("/books/book"), books, new SqlConnection(connectionString));
            Console.WriteLine(String.Format("Books: {0}", select.ExecuteScalar()));

            InsertNodesXQueryCommand insert = new InsertNodesXQueryCommand("/books");
            insert.TheNodes = "<book id=\"4\" cat=\"poetry\"><title>Night Songs</title><author>Eve Stone</author><price>12.00</price></book>";
            // Last places the new book after the existing children of /books.
            insert.Location = InsertLocation.Last;
            int rows = new SQLXQueryCommand(insert, books, new SqlConnection(connectionString)).ExecuteNonQuery();
            Console.WriteLine(String.Format("Rows changed by the insert: {0}", rows));

            DataSet dataSet = new DataSet();
            SQLXmlDataAdapter adapter = new SQLXmlDataAdapter(new SQLXQueryCommand(new SelectXQueryCommand("/books"), books, new SqlConnection(connectionString)));
            Console.WriteLine(String.Format("Rows filled: {0}", adapter.Fill(dataSet)));
            // Each book element becomes a row of the table named book, with its attributes and
            // child elements readable as columns by name.
            foreach (DataRow book in dataSet.Tables["book"].Rows)
            {
                Console.WriteLine(String.Format("  {0} {1}: {2}, {3}", book["id"], book["cat"], book["title"], book["price"]));
            }
        }
    }
}
