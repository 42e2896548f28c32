/*
 * Turns an XQueryCommand and an SQLXMLTable into one SQL statement scoped to a single keyed row.
 * Select and FLOWR commands become SELECT column.query(...), and Exists becomes SELECT
 * column.exist(...). The insert, update and delete commands become UPDATE table SET
 * column.modify(...). Each statement ends with a WHERE on the table's key column, and the XQuery
 * text sits inside single quotes after any single quotes in it are doubled.
 */
using System;
using System.Text;
using System.Xml.XPath;

namespace Zalrivex.Xml.XQuery
{
    /// <summary>
    /// Builds the SQL statement that runs the passed XQueryCommand
    /// against the Xml column of a table
    /// </summary>
    internal class XQuerySQLBuilder
    {

        /// <summary>
        /// Gets XQuery Statement from an XQuery Command
        /// </summary>
        /// <returns></returns>
        public static String GetCommand(XQueryCommand xqCommand, SQLXMLTable theTable)
        {
            StringBuilder xqlCommand = new StringBuilder();

            // Matching is by exact type, so a subclass of any command class falls through to the
            // empty string at the end.
            Type commandType = xqCommand.GetType();

            // In each branch ID must be set, because a null ID throws NullReferenceException at
            // GetType. A string ID is quoted with its single quotes doubled, so a'b becomes
            // 'a''b'; any other value is written in its ToString form.
            if (commandType == typeof(SelectXQueryCommand) || commandType == typeof(FLOWRXQueryCommand)) {

                xqlCommand.Append(String.Format("SELECT "));
                // For example, ColumnName Doc, TableName Books, IDcolumn Id, ID 5 and XPath
                // /books/book give: SELECT Doc.query( '/books/book' ) FROM Books WHERE Id=5.
                xqlCommand.Append(String.Format("{0}.query( '{1}' ) ", theTable.ColumnName, EscapeQuotes(xqCommand.Command())));
                xqlCommand.Append(String.Format("FROM {0}", theTable.TableName));

                // Handle String or Int IDs
                if (theTable.ID.GetType() == typeof(String))
                    xqlCommand.Append(String.Format(" WHERE {0}='{1}'", theTable.IDcolumn, EscapeQuotes((String)theTable.ID)));
                else
                    xqlCommand.Append(String.Format(" WHERE {0}={1}", theTable.IDcolumn, theTable.ID));

                return xqlCommand.ToString();
            }

            if (commandType == typeof(ExistsXQueryCommand))
            {
                xqlCommand.Append(String.Format("SELECT "));
                xqlCommand.Append(String.Format("{0}.exist( '{1}' ) ", theTable.ColumnName, EscapeQuotes(xqCommand.Command())));
                xqlCommand.Append(String.Format("FROM {0}", theTable.TableName));

                // Handle String or Int IDs
                if (theTable.ID.GetType() == typeof(String))
                    xqlCommand.Append(String.Format(" WHERE {0}='{1}'", theTable.IDcolumn, EscapeQuotes((String)theTable.ID)));
                else
                    xqlCommand.Append(String.Format(" WHERE {0}={1}", theTable.IDcolumn, theTable.ID));

                return xqlCommand.ToString();
            }

            if (commandType == typeof(InsertNodesXQueryCommand) ||
                commandType == typeof(InsertAttributeXQueryCommand) ||
                commandType == typeof(DeleteXQueryCommand) ||
                commandType == typeof(UpdateAttributeXQueryCommand) ||
                commandType == typeof(UpdateElementXQueryCommand))
            {

                xqlCommand.Append(String.Format("UPDATE {0} ", theTable.TableName));
                // For example, a delete of //book[1] with ID 5 gives: UPDATE Books SET Doc.modify(
                // 'delete //book[1]' )  WHERE Id=5, with two spaces before WHERE.
                xqlCommand.Append(String.Format("SET {0}.modify( '{1}' ) ", theTable.ColumnName, EscapeQuotes(xqCommand.Command())));
                // Handle String or Int IDs
                if (theTable.ID.GetType() == typeof(String))
                    xqlCommand.Append(String.Format(" WHERE {0}='{1}'", theTable.IDcolumn, EscapeQuotes((String)theTable.ID)));
                else
                    xqlCommand.Append(String.Format(" WHERE {0}={1}", theTable.IDcolumn, theTable.ID));

                return xqlCommand.ToString();
            }
            else
                return "";
        }

        /// <summary>
        /// Doubles single quotes so the text stays inside its SQL string literal
        /// </summary>
        private static String EscapeQuotes(String text)
        {
            // Null passes through, and String.Format then writes it as empty text.
            if (text == null)
                return null;

            return text.Replace("'", "''");
        }

    }
}
