using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;

namespace Zalrivex.Xml.XQuery
{
    ///<summary>
    /// Base data reader wrapping an XmlReader
    ///</summary>
    internal class XmlBaseDataReader : IDataReader
    {
        private int depth;
        private bool isClosed;
        private int recordsAffected;
        private int fieldCount;
        private XmlReader xmlrdr;

        public XmlBaseDataReader(XmlReader xml)
        {
            xmlrdr = xml;
        }

        public XmlReader GetXmlReader()
        {
            return xmlrdr;
        }

        public void Close()
        {
            throw new System.NotImplementedException();
        }

        public DataTable GetSchemaTable()
        {
            throw new System.NotImplementedException();
        }

        public bool NextResult()
        {
            throw new System.NotImplementedException();
        }

        public bool Read()
        {
            throw new System.NotImplementedException();
        }

        public int Depth
        {
            get
            {
                return depth;
            }
        }

        public bool IsClosed
        {
            get
            {
                return isClosed;
            }
        }

        public int RecordsAffected
        {
            get
            {
                return recordsAffected;
            }
        }

        public void Dispose()
        {
            throw new System.NotImplementedException();
        }

        public String GetName(int i)
        {
            throw new System.NotImplementedException();
        }

        public String GetDataTypeName(int i)
        {
            throw new System.NotImplementedException();
        }

        public Type GetFieldType(int i)
        {
            throw new System.NotImplementedException();
        }

        public object GetValue(int i)
        {
            throw new System.NotImplementedException();
        }

        public int GetValues(object[] values)
        {
            throw new System.NotImplementedException();
        }

        public int GetOrdinal(String name)
        {
            throw new System.NotImplementedException();
        }

        public bool GetBoolean(int i)
        {
            throw new System.NotImplementedException();
        }

        public byte GetByte(int i)
        {
            throw new System.NotImplementedException();
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new System.NotImplementedException();
        }

        public char GetChar(int i)
        {
            throw new System.NotImplementedException();
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new System.NotImplementedException();
        }

        public Guid GetGuid(int i)
        {
            throw new System.NotImplementedException();
        }

        public Int16 GetInt16(int i)
        {
            throw new System.NotImplementedException();
        }

        public Int32 GetInt32(int i)
        {
            throw new System.NotImplementedException();
        }

        public Int64 GetInt64(int i)
        {
            throw new System.NotImplementedException();
        }

        public float GetFloat(int i)
        {
            throw new System.NotImplementedException();
        }

        public double GetDouble(int i)
        {
            throw new System.NotImplementedException();
        }

        public String GetString(int i)
        {
            throw new System.NotImplementedException();
        }

        public Decimal GetDecimal(int i)
        {
            throw new System.NotImplementedException();
        }

        public DateTime GetDateTime(int i)
        {
            throw new System.NotImplementedException();
        }

        public IDataReader GetData(int i)
        {
            throw new System.NotImplementedException();
        }

        public bool IsDBNull(int i)
        {
            throw new System.NotImplementedException();
        }

        public int FieldCount
        {
            get
            {
                return fieldCount;
            }
        }

        public object this[int i]
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        public object this[String name]
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }
    }
}
