// Stand-in for the host's database layer (Csla.WORMapper, DatabaseHelper, SQLFilterBuilder):
// rows of the table named like the class, read from SQLite with Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;
using ValviVik.CribMaster.BOL;

namespace Csla.WORMapper
{
    public abstract class WORMapperBusinessBase<T> where T : WORMapperBusinessBase<T>, new()
    {
        // The filter is SQL; each {n} in it is bound to args[n]. Columns fill the properties of the same name.
        public static List<T> GetReadOnlyList(string filter, string orderBy, object[] args)
        {
            List<T> rows = new List<T>();
            using (SqliteConnection connection = new SqliteConnection(DatabaseHelper.ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                for (int i = 0; args != null && i < args.Length; i++)
                {
                    filter = filter.Replace("{" + i + "}", "@p" + i);
                    command.Parameters.AddWithValue("@p" + i, args[i]);
                }
                command.CommandText = String.Format("SELECT * FROM {0} WHERE {1}", typeof(T).Name, filter);
                if (!String.IsNullOrEmpty(orderBy))
                    command.CommandText += " ORDER BY " + orderBy;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T row = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            PropertyInfo property = typeof(T).GetProperty(reader.GetName(i));
                            if (property != null && !reader.IsDBNull(i))
                                property.SetValue(row, Convert.ChangeType(reader.GetValue(i), property.PropertyType));
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        public static T GetFirst(string filter)
        {
            return GetReadOnlyList(filter, null, null).FirstOrDefault();
        }
    }
}

namespace ValviVik.CribMaster.BOL
{
    public static class DatabaseHelper
    {
        public const string LikeCharacter = "%";

        // Set by the host: the SQLite connection string of the crib's database.
        public static string ConnectionString;
    }
}

namespace ValviVik.SystemControl.Framework.Expressions
{
    public class SQLFilterBuilder
    {
        StringBuilder _filter;

        public SQLFilterBuilder() : this("")
        {
        }

        public SQLFilterBuilder(string filter)
        {
            _filter = new StringBuilder(filter);
        }

        public void Append(string text)
        {
            _filter.Append(text);
        }

        public void AppendFormat(string format, params object[] args)
        {
            _filter.AppendFormat(format, args);
        }

        public override string ToString()
        {
            return _filter.ToString();
        }
    }
}
