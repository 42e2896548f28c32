/*
 * Fills a DataSet from the xml value returned by the select command, letting DataSet.ReadXml infer
 * tables, columns and rows from the document. Fill and FillSchema both reset the DataSet, pull an
 * XmlReader from GetXmlReader and load it. Fill returns the total row count over all inferred
 * tables, and FillSchema returns the tables themselves. Only the select command's CommandText and
 * Connection are used here. The insert, update and delete commands are just stored, and Update,
 * GetFillParameters and TableMappings throw InvalidOperationException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.Xml;

namespace Zalrivex.Xml.XQuery
{
    /// <summary>
    /// Fills a DataSet from the Xml document returned by the select command
    /// </summary>
    public class SQLXmlDataAdapter : DataAdapter
    {
        /// <summary>
        /// Only its CommandText and Connection are read; its own Execute methods are not called
        /// from this adapter.
        /// </summary>
        private SQLXQueryCommand _selectCommand;
        private SQLXQueryCommand _insertCommand;
        private SQLXQueryCommand _updateCommand;
        private SQLXQueryCommand _deleteCommand;

 
        public SQLXmlDataAdapter()
        {

        }

        public SQLXmlDataAdapter(SQLXQueryCommand selectCommand)
        {
            _selectCommand = selectCommand;
        }
 

        public SQLXmlDataAdapter(String selectCommand) 
        {
            _selectCommand = new SQLXQueryCommand(selectCommand);
        }


        public SQLXmlDataAdapter(String selectCommand, SqlConnection theConnection)
        {
            _selectCommand = new SQLXQueryCommand(selectCommand, theConnection);
        }

        public SQLXQueryCommand SelectCommand
        {
            get { return _selectCommand; }
            set { _selectCommand = value; }
        }

        public SQLXQueryCommand InsertCommand
        {
            get { return _insertCommand; }
            set { _insertCommand = value; }
        }

        public SQLXQueryCommand UpdateCommand
        {
            get { return _updateCommand; }
            set { _updateCommand = value; }
        }

        public SQLXQueryCommand DeleteCommand
        {
            get { return _deleteCommand; }
            set { _deleteCommand =  value; }
        }

        /// <summary>
        /// Loads the rows as well as the schema, because ReadXml reads the whole document just as
        /// Fill does.
        /// </summary>
        public override DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType)
        {
            // Reset drops every table, relation and constraint, so the result reflects only this
            // xml and nothing from an earlier fill.
            ClearDataSet(dataSet);

            dataSet.ReadXml(GetXmlReader());

            // Copies the tables into an array in DataSet order; an xml value with no elements to
            // infer from gives an empty array.
            DataTable[] ret = new System.Data.DataTable[dataSet.Tables.Count];
            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                ret[i] = dataSet.Tables[i];
            }

            return ret;
  

        }

        public override int Fill(DataSet dataSet)
        {

            ClearDataSet(dataSet);

            dataSet.ReadXml(GetXmlReader());

            int RowCount = 0;

            // Sums rows across every inferred table. For example, xml that infers a book table
            // with 3 rows and an author table with 2 rows returns 5.
            foreach (DataTable dt in dataSet.Tables)
            {
                RowCount += dt.Rows.Count;
            }

            return RowCount;
            
        }

        /// <summary>
        /// Runs the select text directly, reads column 0 of the first row as SQL xml and returns a
        /// reader over it. The connection is opened without checking its state, so it must be
        /// closed on entry; opening an already open SqlConnection throws.
        /// </summary>
        internal XmlReader GetXmlReader()
        {
            // Create a SqlCommand with the 'CommandText' and the connection in 'Connection'
            try
            {

                SqlCommand comm = new SqlCommand(_selectCommand.CommandText, (SqlConnection) _selectCommand.Connection);
                using (comm)
                {
                    _selectCommand.Connection.Open();

                    // Execute and get a SQL Data Reader in return (only 1 row expected, Xml document...)
                    SqlDataReader rdr = comm.ExecuteReader();

                    // If the select returns no row, Read returns false and the GetSqlXml call that
                    // follows throws.
                    rdr.Read();

                    // Create SQL XML
                    XmlReader xmlrdr = rdr.GetSqlXml(0).CreateReader();

                    // Load the Data Set with the Returned SQL XML Document
                    return xmlrdr;

                }
            }
            finally
            {
                // Close, not dispose, so the caller's connection can be opened again
                _selectCommand.Connection.Close();
            }


        }


        internal void ClearDataSet(DataSet dataSet)
        {
            dataSet.Reset();
        }

        #region IDataAdapter Members

        public override IDataParameter[] GetFillParameters()
        {
            throw new InvalidOperationException("XmlClient Provider does not support this function");
        }

        #endregion


        /// <summary>
        /// The adapter is read-only: changed rows in the DataSet cannot be written back through it.
        /// </summary>
        public override int Update(DataSet dataSet)
        {
            throw new InvalidOperationException("XmlClient Provider does not support updating, reading only.");
        }

        public DataTableMappingCollection TableMappings
        {
            get
            {
                throw new InvalidOperationException("XmlClient Provider does not support this property");
            }
        }
    }
}
