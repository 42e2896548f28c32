using System;
using System.Xml;
using System.Xml.XPath;
using System.Data.SqlClient;

using Zalrivex;

namespace Zalrivex.Xml.XQuery
{
    /// <summary>
    /// General XQuery Utilities meant to be a set of functions to help insert
    /// Xml Data into a SQL Server Instance.
    /// </summary>
    public class XQueryUtilities
    {
        /// <summary>
        /// No matching row gives null and so false. A NULL xml column comes back as DBNull, which
        /// the bool cast rejects. The command is not disposed, so the connection stays open.
        /// </summary>
        public static bool DoesXPathExist(String xpath, SQLXMLTable sqlTable, SqlConnection sqlConnection)
        {
            bool theResult = false;

            // Create the Command Object that checks for the Existence of an xpath 
            ExistsXQueryCommand theCheck = new ExistsXQueryCommand(xpath);
            // Get the SQLXQueryCommand to do the work against the SQL Server Instance
            SQLXQueryCommand xmlCheck = new SQLXQueryCommand(theCheck, sqlTable, sqlConnection);

            // Check it!
            object xmlResult = xmlCheck.ExecuteScalar();
            if (xmlResult != null)
                theResult = (bool)xmlResult;

            return theResult;
        }

        /// <summary>
        /// Inserts the missing part of xpath under its existing part with a single UPDATE. Returns
        /// its row count, or 0 when nothing is missing.
        /// </summary>
        public static int CreateNodesFromXPath(String xpath, SQLXMLTable sqlTable, SqlConnection sqlConnection)
        {
            int rows = 0;
            // Example: for "/a/b/c" with only /a present, missingPath is "b/c/". Its trailing
            // slash stands in for the separator, so existingPath is the first 6-4=2 characters,
            // "/a".
            String missingPath = GetMissingPath(xpath, sqlTable, sqlConnection);
            // A path with no leading slash is one shorter than its missing part when all of it is missing
            String existingPath = xpath.Substring(0, Math.Max(0, xpath.Length - missingPath.Length));

            // Handles the case when the xpath exists in the document....
            if (existingPath.Length == 0)
                existingPath = "/";

            // Stays empty when nothing is missing, so no insert runs and 0 is returned.
            String nodesToInsert = "";

            // Example: for "/a/@x" with /a present, this runs insert attribute x {""}  as first
            // into  (/a)[1].
            if (missingPath.StartsWith("@"))
            {
                // Only the attribute is missing: add it to the existing element
                InsertAttributeXQueryCommand insertAttributeCommand = new InsertAttributeXQueryCommand(existingPath, missingPath.Trim('@', '/'));
                rows = new SQLXQueryCommand(insertAttributeCommand, sqlTable, sqlConnection).ExecuteNonQuery();
            }
            else if (missingPath.Length > 0)
            {
                 // Example: "b/c/" becomes <b><c></c></b>, inserted into (/a)[1].
                 nodesToInsert = GetNodeTextFromXPath(missingPath); 
            }


            if (nodesToInsert.Length > 0)
            {
                // Insert Missing xpath nodes using InsertNodesXQueryCommand
                InsertNodesXQueryCommand insertNodesCommand = new InsertNodesXQueryCommand(existingPath);
                insertNodesCommand.TheNodes = nodesToInsert;
                // Get the SQLXQueryCommand to do the work of Inserting Nodes against the SQL Server Instance
                SQLXQueryCommand xmlInsert = new SQLXQueryCommand(insertNodesCommand, sqlTable, sqlConnection);
                rows = xmlInsert.ExecuteNonQuery();
            }

            return rows;
        }

        /// <summary>
        /// Returns the XML representation of an xpath expression with any filters, and @ attributes
        /// Currently only handles 1 filter expression...
        /// For example: book[@cat='biography'] results in 
        /// <book cat="biography"></book>
        /// </summary>
        /// <param name="xpath"></param>
        /// <returns></returns>
        private static String GetNodeTextFromXPath(String xpath)
        {
            string result = "";
            // Only the first predicate of a step is read. A '[' with no matching ']' makes
            // Substring throw, and a '[' at position 0 leaves the step as a plain element name.
            string[] xparray = xpath.Split('/');
            int i = xparray.GetUpperBound(0);

            // Traverse Array elements from end to start
            for (; i >= 0; i--)
            {
                // Incremental String Constructs
                String NodeText = "";
                String NodeText_Close = "";
                String attribText = "";


                // Start Tag - insert nodetext, strip intermediate nodes
                // Close Tag - insert close tag
                if (xparray[i].Length == 0)
                {
                    continue;
                }
                else
                {


                    // Parse Attributes into NodeText
                    if (xparray[i].StartsWith("@"))
                    {
                        // An attribute step is folded into the element step before it. Example:
                        // b/@x/ gives <b x=""></b>. An attribute as the first step would index
                        // below zero.
                        attribText = String.Format("{0}=\"\"", xparray[i].Substring(1));
                        // Move to Next Element, which contains the element name and search expression
                        i--;

                        int attribStart = xparray[i].IndexOf("[");
                        if (attribStart > 0)
                        {
                            String attrib = xparray[i].Substring(attribStart + 1);
                            attrib = attrib.Substring(0, attrib.IndexOf("]"));
                            int attribpos = attrib.IndexOf("=");
                            String attribName = attrib.Substring(0, Math.Max(attribpos, 0)).TrimStart('@');
                            String attribValue = attrib.Substring(attribpos + 1);
                            String attribElement = xparray[i].Substring(0, attribStart);
                            // A predicate with no '=' (a position or a test) adds no attribute
                            String filterText = attribpos > 0 ? String.Format("{0}={1}", attribName, attribValue) : "";
                            // Example: book[@cat='bio']/@x gives <book cat='bio' x="">.
                            NodeText = String.Format("<{0} {1} {2}>", attribElement, filterText, attribText);
                            NodeText_Close = String.Format("</{0}>", attribElement);

                        }
                        else
                        {
                            NodeText = String.Format("<{0} {1}>", xparray[i], attribText);
                            NodeText_Close = String.Format("</{0}>", xparray[i]);
                        }
                    }
                    else
                    {
                        // No Attribute on Element - determine element name + search expression and parse out
                        int attribStart = xparray[i].IndexOf("[");
                        if (attribStart > 0)
                        {
                            String attrib = xparray[i].Substring(attribStart + 1);
                            attrib = attrib.Substring(0, attrib.IndexOf("]"));
                            int attribpos = attrib.IndexOf("=");
                            String attribName = attrib.Substring(0, Math.Max(attribpos, 0)).TrimStart('@');
                            String attribValue = attrib.Substring(attribpos + 1);
                            String attribElement = xparray[i].Substring(0, attribStart);
                            // Example: book[@cat='bio'] gives <book cat='bio'></book>. The single
                            // quotes are doubled later for SQL.
                            attribText = attribpos > 0 ? String.Format("{0}={1}", attribName, attribValue) : "";
                            NodeText = String.Format("<{0} {1}>", attribElement, attribText);
                            NodeText_Close = String.Format("</{0}>", attribElement);
                        }
                        else
                        {
                            // Plain Old Element - just concat the element into NodeText and NodeTextClose
                            NodeText = String.Format("<{0}>", xparray[i]);
                            NodeText_Close = String.Format("</{0}>", xparray[i]);
                        }

                    }

                    // Construct Result in Reverse Order...
                    result = String.Format("{0}{1}{2}", NodeText, result, NodeText_Close);

                }
            }
            return result;
        }

        /// <summary>
        /// Checks each prefix of xpath with its own DoesXPathExist round trip. Returns the first
        /// missing step and all steps after it, each followed by "/", or "" when all exist.
        /// </summary>
        private static String GetMissingPath(String xpath, SQLXMLTable sqlTable, SqlConnection sqlConnection)
        {
            // Result of missing xpath fragments - for class calls
            string result = "";
            // WhileLoop String Builder
            string datatopsearch = "";
            string[] xparray = xpath.Split('/');


            int upperBound = xparray.GetUpperBound(0);
            for (int idx = 0; idx <= upperBound; ++idx)
            {
                // Empty segments are skipped, so "//a" is checked as "/a".
                if (xparray[idx].Trim().Length > 0)
                {
                    if (datatopsearch.Length > 0)
                    {
                        if (datatopsearch.EndsWith("/") == false)
                            datatopsearch = datatopsearch + "/";
                    }
                    else
                    {
                        // Every prefix starts with "/", so a relative "a/b" is checked as "/a".
                        if (datatopsearch.EndsWith("/") == false)
                            datatopsearch = datatopsearch + "/";
                    }

                    datatopsearch = datatopsearch + xparray[idx];

                    if (DoesXPathExist(datatopsearch, sqlTable, sqlConnection) == false)
                    {
                        // Only a missing final attribute step is returned alone. It then goes to
                        // its existing parent element.
                        if (idx == upperBound && xparray[idx].StartsWith("@"))
                        {
                            // Only the attribute is missing, its parent element exists
                            result = xparray[idx] + "/";
                        }
                        else
                        {
                            for (int i = idx; i <= upperBound; i++)
                            {
                                result = result + xparray[i] + "/";
                                // Moves idx past upperBound, so the outer loop ends after the
                                // first missing step.
                                idx++;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
