/*
 * Reads and writes a MySQL database through one connection built from the NEWPMSEntities
 * connection string. Command opens that connection on first use and turns {0}, {1}… in the text
 * into bound parameters @p0, @p1…. It leaves the connection open until Dispose. The table
 * properties and the procedure call all go through ExecuteStoreQuery, which maps each row to a
 * scalar or to an object by column name. AddToSYS_usermenu only queues rows, and SaveChanges later
 * inserts them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using MySqlConnector;

namespace dblib
{
    /// <summary>
    ///NEWPMS 資料庫 (連線字串 NEWPMSEntities)
    ///</summary>
    public class NEWPMSEntities : IDisposable
    {
        MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["NEWPMSEntities"].ConnectionString);
        List<object> added = new List<object>();

        /// <summary>
        /// Each read of these properties runs its query again and returns a fresh, fully loaded
        /// list.
        /// </summary>
        public IEnumerable<SYS_userdat> SYS_userdat { get { return ExecuteStoreQuery<SYS_userdat>("select * from SYS_userdat"); } }
        public IEnumerable<SYS_usermenu> SYS_usermenu { get { return ExecuteStoreQuery<SYS_usermenu>("select * from SYS_usermenu"); } }
        public IEnumerable<LINE_clientdoc> LINE_clientdoc { get { return ExecuteStoreQuery<LINE_clientdoc>("select * from LINE_clientdoc"); } }

        public void AddToSYS_usermenu(SYS_usermenu menu)
        {
            added.Add(menu);
        }

        public int SaveChanges()
        {
            foreach (object row in added)
            {
                var props = row.GetType().GetProperties();
                // Names and values come from the same props array, so they line up. For
                // SYS_usermenu, with its properties in declared order, this gives insert into
                // SYS_usermenu (MsgId,USER_ID,PROC_NAME,PROC_TEXT) values ({0},{1},{2},{3}), and
                // Command then turns that into @p0…@p3.
                ExecuteStoreCommand(string.Format("insert into {0} ({1}) values ({2})", row.GetType().Name,
                    string.Join(",", props.Select(p => p.Name)), string.Join(",", props.Select((p, i) => "{" + i + "}"))),
                    props.Select(p => p.GetValue(row, null)).ToArray());
            }
            // The count is of queued objects, not of rows the server reports. If an insert throws,
            // the list is not cleared, so every queued object stays queued, including ones already
            // written.
            int count = added.Count;
            added.Clear();
            return count;
        }

        public IEnumerable<int?> SYS_圖像檔更新(string USER_ID, string IMG)
        {
            // USER_ID and IMG are sent as the parameters @p0 and @p1. The first column of each
            // result row is read as int, and NULL gives null.
            return ExecuteStoreQuery<int?>("call `SYS_圖像檔更新`({0}, {1})", USER_ID, IMG);
        }

        /// <summary>The rows: the first column's value for a simple T, else a T whose properties take the columns of their names.</summary>
        public IEnumerable<T> ExecuteStoreQuery<T>(string commandText, params object[] parameters)
        {
            List<T> rows = new List<T>();
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            using (DbCommand cmd = Command(commandText, parameters))
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A T whose type code is not Object (numbers, string, DateTime, decimal and
                    // the like) is read from column 0 only, and any other columns are ignored. For
                    // int? the type is int, so Convert.ChangeType gets a non-nullable target.
                    if (Type.GetTypeCode(type) != TypeCode.Object)
                    {
                        // A NULL in that column gives default(T): null for int? or string, and 0
                        // for int.
                        rows.Add(reader.IsDBNull(0) ? default(T) : (T)Convert.ChangeType(reader.GetValue(0), type));
                        continue;
                    }
                    T row = Activator.CreateInstance<T>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // A column with no property of the same case-sensitive name is skipped. A
                        // NULL column leaves its property at the default value.
                        var prop = type.GetProperty(reader.GetName(i));
                        if (prop != null && !reader.IsDBNull(i))
                        {
                            prop.SetValue(row, Convert.ChangeType(reader.GetValue(i), prop.PropertyType), null);
                        }
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        public int ExecuteStoreCommand(string commandText, params object[] parameters)
        {
            using (DbCommand cmd = Command(commandText, parameters))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        DbCommand Command(string commandText, object[] parameters)
        {
            // The connection stays open for later calls. ExecuteStoreQuery fills its list before
            // returning, so its reader is closed before the next command runs on this connection.
            if (conn.State != System.Data.ConnectionState.Open)
            {
                conn.Open();
            }
            MySqlCommand cmd = conn.CreateCommand();
            // Each {i} in the text becomes @pi, so "call p({0}, {1})" with two values becomes
            // "call p(@p0, @p1)". A literal brace in commandText must be doubled, because the text
            // passes through string.Format.
            cmd.CommandText = string.Format(commandText, parameters.Select((p, i) => (object)("@p" + i)).ToArray());
            for (int i = 0; i < parameters.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, parameters[i] ?? DBNull.Value);
            }
            return cmd;
        }

        public void Dispose()
        {
            conn.Dispose();
        }
    }

    public class SYS_userdat
    {
        public string MsgId { get; set; }
        public string USER_ID { get; set; }
        public string USER_PASSWD { get; set; }
        public string USER_NAME { get; set; }
        public string USER_DEPT { get; set; }
        public string USER_MEMO { get; set; }
        public short USER_PREM { get; set; }
        public string CREATE_ID { get; set; }
        public DateTime CREATE_DT { get; set; }
        public string NO_STORE { get; set; }
        public string CANCEL { get; set; }
        public string TEL1 { get; set; }
        public string TEL2 { get; set; }
        public string EMAIL { get; set; }
        public string IMG { get; set; }
        public string Client_ID { get; set; }
    }

    public class SYS_usermenu
    {
        public string MsgId { get; set; }
        public string USER_ID { get; set; }
        public string PROC_NAME { get; set; }
        public string PROC_TEXT { get; set; }
    }

    public class LINE_clientdoc
    {
        public string Client_ID { get; set; }
        public string Client_Secret { get; set; }
        public string Client_NAME { get; set; }
        public string REMARK { get; set; }
        public string CREATE_ID { get; set; }
        public DateTime CREATE_DT { get; set; }
    }

    public class cSYS_PROCDAT
    {
        public string PROC_NAME { get; set; }
        public string PROC_TEXT { get; set; }
        public string SYS_GROUP { get; set; }
    }

    public class cPOS_NM_STORE
    {
        public string MsgId { get; set; }
        public string NO_STORE { get; set; }
        public string NM_STORE { get; set; }
        public string KEY_TEXT { get; set; }
    }
}
