/*
 * Gives each table-backed business object a BusinessParameters holder of WHERE fragments and
 * @-named values, which the second submit overload turns into a DELETE or an INSERT run through
 * DataSource. The first overload runs the caller's SQL as given and keeps its result in Data. Both
 * overloads turn a DbException into -1 and clear the parameters when they finish, so conditions
 * and values must be added just before the submit that uses them.
 */
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using COSystemLib.Ado;

namespace COSystemLib
{
    public enum OperatorType
    {
        ConditionQuery,
        Insert,
        Delete
    }

    public enum LoggerType
    {
        System
    }

    /// <summary>
    /// 业务对象的条件与参数,每次提交后清空
    /// </summary>
    public class BusinessParameters
    {
        private string conditions = string.Empty;
        private Hashtable values = new Hashtable();

        /// <summary>
        /// 添加条件,如 addConditions("AND", "flowID=1")
        /// </summary>
        public void addConditions(string logic, string condition)
        {
            // Fragments join with spaces: addConditions("AND", "flowID=1") appends " AND
            // flowID=1", which submit places after WHERE 1=1.
            conditions += " " + logic + " " + condition;
        }

        /// <summary>
        /// 添加新增用的参数,name 以 @ 开头
        /// </summary>
        public void addParameter(string name, string value)
        {
            // A repeated name overwrites its earlier value rather than adding the column twice.
            values[name] = value;
        }

        internal string Conditions
        {
            get { return conditions; }
        }

        internal Hashtable Values
        {
            get { return values; }
        }

        internal void clear()
        {
            conditions = string.Empty;
            values = new Hashtable();
        }
    }

    /// <summary>
    /// 业务对象基类,对应一张表
    /// </summary>
    public class BusinessBase
    {
        public BusinessBase(string tableName)
        {
            TableName = tableName;
            Parameters = new BusinessParameters();
        }

        public string TableName { get; private set; }

        public BusinessParameters Parameters { get; private set; }

        /// <summary>
        /// 最近一次条件查询的结果
        /// </summary>
        public DataTable Data { get; private set; }

        /// <summary>
        /// 条件查询,结果放入Data,返回行数;数据库异常返回-1
        /// </summary>
        public int submit(string sql, OperatorType type)
        {
            try
            {
                // Data is replaced before the query runs, so after a DbException it no longer
                // holds the previous result.
                Data = new DataTable();
                return DataSource.Query(sql, null, Data);
            }
            catch (DbException)
            {
                return -1;
            }
            finally
            {
                Parameters.clear();
            }
        }

        /// <summary>
        /// 按条件删除或按参数新增,返回影响的行数;数据库异常返回-1
        /// </summary>
        public int submit(OperatorType type, LoggerType logger)
        {
            string sql;
            if (type == OperatorType.Delete)
            {
                // Without conditions the statement stays WHERE 1=1 and deletes every row of the
                // table.
                sql = "DELETE FROM " + TableName + " WHERE 1=1" + Parameters.Conditions;
            }
            else
            {
                string names = string.Empty;
                foreach (string name in Parameters.Values.Keys)
                    names += "," + name;
                // With values @FlowID and @UserID, names is ",@FlowID,@UserID" and the SQL is
                // INSERT INTO T (FlowID,UserID) VALUES (@FlowID,@UserID); both lists come from the
                // same pass over the keys, so columns and values line up.
                sql = "INSERT INTO " + TableName + " (" + names.Substring(1).Replace("@", "") + ") VALUES (" + names.Substring(1) + ")";
            }
            try
            {
                Trace.WriteLine(sql, logger.ToString());
                return DataSource.Execute(sql, Parameters.Values);
            }
            catch (DbException)
            {
                return -1;
            }
            finally
            {
                Parameters.clear();
            }
        }
    }
}
