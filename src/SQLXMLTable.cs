/*
 * Describes the one table row an XQuery runs against. It holds the table, its xml column, and the
 * key column and value that XQuerySQLBuilder writes into the WHERE clause. A string ID is quoted
 * there, and any other ID is written as is.
 */
using System;


namespace Zalrivex.Xml.XQuery
{
    public class SQLXMLTable
    {
        private String _tableName;
        private String _columnName;
        private object _id;
        private String _idcolumn;

        public String TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        public String ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        public object ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public String IDcolumn
        {
            get { return _idcolumn; }
            set { _idcolumn = value; }
        }

    }
}
