/*
 * Runs each statement on its own connection, which is created from Factory, given
 * ConnectionString, opened, and disposed when the call returns, so Factory and ConnectionString
 * must be set before the first call. Query loads the reader into the caller's table and returns
 * its row count; Execute returns the provider's affected-row count. Hashtable entries become named
 * command parameters.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace COSystemLib.Ado
{
    /// <summary>
    /// 数据库访问:所有查询与执行都经由此处
    /// </summary>
    public static class DataSource
    {
        /// <summary>
        /// 数据库提供程序,由调用程序设置一次
        /// </summary>
        public static DbProviderFactory Factory { get; set; }

        /// <summary>
        /// 数据库连接字符串,由调用程序设置一次
        /// </summary>
        public static string ConnectionString { get; set; }

        /// <summary>
        /// 查询数据填入table,返回行数
        /// </summary>
        public static int Query(string sql, Hashtable parameters, DataTable table)
        {
            using (DbConnection connection = Factory.CreateConnection())
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                // Load adds to the rows the table already holds, so the returned count includes
                // them; callers pass a new DataTable.
                table.Load(reader);
            }
            return table.Rows.Count;
        }

        /// <summary>
        /// 执行语句,返回影响的行数
        /// </summary>
        public static int Execute(string sql, Hashtable parameters)
        {
            using (DbConnection connection = Factory.CreateConnection())
            using (DbCommand command = CreateCommand(connection, sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static DbCommand CreateCommand(DbConnection connection, string sql, Hashtable parameters)
        {
            connection.ConnectionString = ConnectionString;
            connection.Open();
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            if (parameters != null)
            {
                foreach (DictionaryEntry entry in parameters)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = (string)entry.Key;
                    // ADO.NET providers treat a parameter whose Value is null as not supplied, so
                    // null goes out as DBNull, that is, SQL NULL.
                    parameter.Value = entry.Value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }
    }
}
