/*
 * Static helpers for fitting strings into mapped database columns: one reads a property's declared
 * width from its ColumnAttribute DbType, and the other cuts a string to a given width.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace blazeDBInterface
{
    // Abstract Class for encapsulating common DataBase field operations
    public abstract class AbstractLog
    {
        /// <summary>
        /// Null, empty or short strings come back unchanged; longer ones keep only their first
        /// length characters.
        /// </summary>
        protected static string TruncateToLength(string field, int length)
        {
            if(!string.IsNullOrEmpty(field) && field.Length > length)
                return field.Substring(0, length);
            else
                return field;
        }

        /// <summary>
        /// The field argument must name a property of the entity's runtime type.
        /// </summary>
        protected static int GetLengthProperty(object entity, string field)
        {
            int length = 0;
            object[] columnAttributes = entity.GetType().GetProperty(field).GetCustomAttributes(typeof(ColumnAttribute),true);

            if(columnAttributes.Length == 1)
            {
                string dbtype = ((ColumnAttribute)columnAttributes[0]).DbType;
                int braces_beg = dbtype.IndexOf('(');
                int braces_end = dbtype.IndexOf(')');

                if(braces_beg > 0)
                {
                    // For "VarChar(150) NOT NULL", '(' is at 7 and ')' is at 11, so "150" parses
                    // to 150. "VarChar(MAX)" fails to parse and leaves length at 0. The result is
                    // also 0 with no '(' or without exactly one ColumnAttribute.
                    int.TryParse(dbtype.Substring(braces_beg + 1, braces_end - braces_beg - 1), out length);
                }
            }
            return length;
        }
    }
}
