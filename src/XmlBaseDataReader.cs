/*
 * Exposes an XmlReader through IDataReader by treating each element as a record and its attributes
 * as string fields. Read skips ahead to the next element node at any depth and stores that
 * element's depth and attribute count. Every getter then reads an attribute of the current element
 * by position. The typed getters parse that attribute text with XmlConvert, so values must be in
 * XML Schema lexical form. Close and Dispose close the wrapped XmlReader.
 */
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
        /// <summary>
        /// Depth reported by the XmlReader for the current element; nested elements come back as
        /// later records with a greater depth.
        /// </summary>
        private int depth;
        private bool isClosed;
        private int recordsAffected;
        /// <summary>
        /// Attribute count of the current element, which is zero after Read returns false.
        /// </summary>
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
            xmlrdr.Close();
            isClosed = true;
        }

        public DataTable GetSchemaTable()
        {
            throw new System.NotImplementedException();
        }

        public bool NextResult()
        {
            return false;
        }

        /// <summary>
        /// For example, over &lt;books&gt;&lt;book id="3" title="X"/&gt;&lt;/books&gt;, the first
        /// call stops on books with FieldCount 0 and the second on book with FieldCount 2. Text,
        /// comment and end-element nodes are skipped.
        /// </summary>
        public bool Read()
        {
            // The next element is the record, its attributes are the fields
            while (xmlrdr.Read())
            {
                if (xmlrdr.NodeType == XmlNodeType.Element)
                {
                    depth = xmlrdr.Depth;
                    fieldCount = xmlrdr.AttributeCount;
                    return true;
                }
            }

            // The end of the document leaves no current record, so FieldCount drops to zero.
            fieldCount = 0;
            return false;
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
            Close();
        }

        /// <summary>
        /// Moves back to the element afterwards so later positional GetAttribute calls and the next
        /// Read continue from the element.
        /// </summary>
        public String GetName(int i)
        {
            xmlrdr.MoveToAttribute(i);
            String name = xmlrdr.Name;
            xmlrdr.MoveToElement();
            return name;
        }

        public String GetDataTypeName(int i)
        {
            return typeof(String).Name;
        }

        public Type GetFieldType(int i)
        {
            return typeof(String);
        }

        public object GetValue(int i)
        {
            return GetString(i);
        }

        /// <summary>
        /// Copies at most values.Length fields and returns how many were copied; for example, a
        /// 5-slot array on a 2-attribute element returns 2.
        /// </summary>
        public int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, fieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        /// <summary>
        /// A linear, case-sensitive scan of attribute names; a missing name throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetOrdinal(String name)
        {
            for (int i = 0; i < fieldCount; i++)
            {
                if (GetName(i) == name)
                    return i;
            }
            throw new IndexOutOfRangeException(String.Format("No attribute named {0}", name));
        }

        public bool GetBoolean(int i)
        {
            // XmlConvert accepts true, false, 1 and 0, trimmed of whitespace.
            return XmlConvert.ToBoolean(GetString(i));
        }

        public byte GetByte(int i)
        {
            return XmlConvert.ToByte(GetString(i));
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new System.NotImplementedException();
        }

        public char GetChar(int i)
        {
            return XmlConvert.ToChar(GetString(i));
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new System.NotImplementedException();
        }

        public Guid GetGuid(int i)
        {
            return XmlConvert.ToGuid(GetString(i));
        }

        public Int16 GetInt16(int i)
        {
            return XmlConvert.ToInt16(GetString(i));
        }

        public Int32 GetInt32(int i)
        {
            return XmlConvert.ToInt32(GetString(i));
        }

        public Int64 GetInt64(int i)
        {
            return XmlConvert.ToInt64(GetString(i));
        }

        public float GetFloat(int i)
        {
            return XmlConvert.ToSingle(GetString(i));
        }

        public double GetDouble(int i)
        {
            return XmlConvert.ToDouble(GetString(i));
        }

        /// <summary>
        /// An index outside 0 to FieldCount-1 makes GetAttribute throw ArgumentOutOfRangeException.
        /// </summary>
        public String GetString(int i)
        {
            return xmlrdr.GetAttribute(i);
        }

        public Decimal GetDecimal(int i)
        {
            return XmlConvert.ToDecimal(GetString(i));
        }

        /// <summary>
        /// RoundtripKind turns a Z suffix into a UTC value and an offset into local time, and
        /// leaves values without zone information as Unspecified.
        /// </summary>
        public DateTime GetDateTime(int i)
        {
            return XmlConvert.ToDateTime(GetString(i), XmlDateTimeSerializationMode.RoundtripKind);
        }

        public IDataReader GetData(int i)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// A missing attribute is never reported as null here; asking for it by name throws in
        /// GetOrdinal instead.
        /// </summary>
        public bool IsDBNull(int i)
        {
            return false;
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
                return GetValue(i);
            }
        }

        public object this[String name]
        {
            get
            {
                return GetValue(GetOrdinal(name));
            }
        }
    }
}
