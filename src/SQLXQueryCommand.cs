/*
 * Runs SQL text against a SqlConnection through the IDbCommand interface. The text is either given
 * directly or built by XQuerySQLBuilder from an XQueryCommand and an SQLXMLTable. Each Execute
 * method makes a fresh SqlCommand from CommandText and Connection, opens the connection if it is
 * not already open, and leaves it open afterwards. A failure inside the try is rethrown as
 * SQLXQueryException with the cause as inner exception. ExecuteNonQuery fits the modify() updates,
 * ExecuteScalar the exist() checks, and ExecuteReader the query() selects, whose xml value is read
 * as attribute records. Dispose closes and disposes the connection this command holds.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Xml;

namespace Zalrivex.Xml.XQuery
{
    /// <summary>
    /// SQLXQueryCommand allows for the execution of an XQueryCommand
    /// against a SQL Server Data Store.
    /// </summary>
    public class SQLXQueryCommand : Component, IDbCommand, ICloneable
    {
        /// <summary>
        /// Set at the end of Dispose(bool), so a second call skips the connection cleanup.
        /// </summary>
        private bool disposed;
        private String commandText;
        /// <summary>
        /// Typed as IDbConnection, but every Execute method casts it to SqlConnection.
        /// </summary>
        private IDbConnection connection;
        private UpdateRowSource updatedRowSource;
        private IDataParameterCollection parameters;
        private System.Data.CommandType commandType;
        private int commandTimeout;
        private IDbTransaction transaction;

        public void Prepare()
        {
            throw new System.NotImplementedException();
        }

        public void Cancel()
        {
            throw new System.NotImplementedException();
        }

        public IDbDataParameter CreateParameter()
        {
            throw new System.NotImplementedException();
        }

        public IDbTransaction Transaction
        {
            get {return transaction;}
            set {transaction = value;}
        }

        public int CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }

        public System.Data.CommandType  CommandType
        {
            get { return commandType; }
            set { commandType = value; }
        }

        public IDataParameterCollection Parameters
        {
            get {return parameters;}
        }

        public UpdateRowSource UpdatedRowSource
        {
            get {return updatedRowSource;}
            set {updatedRowSource = value;}
        }

        public SQLXQueryCommand()
        {
        }

        public SQLXQueryCommand(String theCommand)
        {
            commandText = theCommand;
        }

        public SQLXQueryCommand(String theCommand, SqlConnection theConnection)
        {
            commandText = theCommand;
            connection = theConnection;
        }

        /// <summary>
        /// CommandText comes from XQuerySQLBuilder. A command type the builder does not handle
        /// leaves it as an empty string.
        /// </summary>
        public SQLXQueryCommand(XQueryCommand theCommand, SQLXMLTable theTable, SqlConnection theConnection)
        {
            commandText = XQuerySQLBuilder.GetCommand(theCommand, theTable);
            connection = theConnection;
        }


        public int ExecuteNonQuery()
        {
            // The cast is outside the try, so a connection that is not a SqlConnection throws
            // InvalidCastException unwrapped.
            SqlCommand comm = new SqlCommand(commandText, (SqlConnection) connection);

            try
            {
                // Opens only when needed and never closes here, so several commands can share one
                // open connection until Dispose closes it. A null Connection fails at this check
                // and is wrapped below.
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // Returns the row count SQL Server reports for the UPDATE ... modify() statement,
                // for example 1 when the keyed row exists and 0 when no row has that key.
                return comm.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                // Opening the connection and running the statement both fail into this wrapper,
                // with the cause kept as InnerException.
                throw new SQLXQueryException("Execute Scaler Exception", e);
            }
            finally
            {
                // Only the SqlCommand is disposed; the connection is left open for the next call.
                if (comm != null)
                    comm.Dispose();
            }


        }

        public IDataReader ExecuteReader()
        {


            SqlCommand comm = new SqlCommand(commandText, (SqlConnection) connection);

            try
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // Execute and get a SQL Data Reader in return (only 1 row expected, Xml document...)
                // closed once its Xml is read, so the connection is free for the next command
                using (SqlDataReader rdr = comm.ExecuteReader())
                {
                    // Only the first row is read, so if several rows share the key, only the first
                    // row's xml is returned. If there is no row, Read returns false and GetSqlXml
                    // throws, which is wrapped below.
                    rdr.Read();
                    // Column 0 must be of SQL xml type, as the query() select built by
                    // XQuerySQLBuilder produces.
                    XmlReader xmlrdr = rdr.GetSqlXml(0).CreateReader();
                    // XmlDataReader treats each element of this xml as a record and its attributes
                    // as fields.
                    return new XmlDataReader(xmlrdr);
                }
            }
            catch (Exception e)
            {
                throw new SQLXQueryException("Execute Scaler Exception", e);
            }
            finally
            {
                if (comm != null)
                    comm.Dispose();
            }
        }


        /// <summary>
        /// Always throws; only the parameterless ExecuteReader is offered.
        /// </summary>
        public IDataReader ExecuteReader(System.Data.CommandBehavior behavior)
        {
            throw new NotImplementedException("Use ExecuteNonQuery to Insert, Update, Delete, Use ExecuteScalar to Get a XML Result Set");
        }


        public object ExecuteScalar()
        {

            SqlCommand comm = new SqlCommand(commandText, (SqlConnection) connection);

            try
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // For an exist() select this is the bit result as a bool. It is null when no row
                // matches the key, which DoesXPathExist reads as false.
                return comm.ExecuteScalar();
            }
            catch (Exception e)
            {
                throw new SQLXQueryException("Execute Scaler Exception", e);
            }
            finally
            {
                if (comm != null)
                    comm.Dispose();
            }
        }
        public IDbConnection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        public String CommandText
        {
            get { return commandText; }
            set { commandText = value; }
        }

        public object Clone()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the cleanup with disposing true and suppresses finalization.
        /// </summary>
        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// On the first call with disposing true, closes an open connection, disposes it and clears
        /// the field. A connection passed in by the caller cannot be used after this.
        /// base.Dispose() and the flag assignment run on every call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (connection != null)
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }

                        connection.Dispose();
                        connection = null;
                    }
                }
            }

            base.Dispose();
            this.disposed = true;
        }
    }
}
