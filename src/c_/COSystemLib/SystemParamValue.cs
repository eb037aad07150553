/*
 * Looks up one value in System_ParamValue by type id, passed as a bound parameter, and falls back
 * to defaultValue when no row matches.
 */
using System;
using System.Collections;
using System.Data;
using COSystemLib.Ado;

namespace COSystemLib
{
    /// <summary>
    /// 系统参数值 System_ParamValue
    /// </summary>
    public class SystemParamValue : BusinessBase
    {
        public SystemParamValue()
            : base("System_ParamValue")
        {
        }

        /// <summary>
        /// 取参数类型的参数值,没有时返回defaultValue
        /// </summary>
        public string getParamValue(string paramTypeID, string defaultValue)
        {
            Hashtable parameters = new Hashtable();
            parameters["@ParamTypeID"] = paramTypeID;
            DataTable table = new DataTable();
            // When several rows share the type, the first one read wins; a DBNull ParamValue gives
            // an empty string through Convert.ToString, not defaultValue.
            if (DataSource.Query("SELECT ParamValue FROM " + TableName + " WHERE ParamTypeID=@ParamTypeID", parameters, table) > 0)
                return Convert.ToString(table.Rows[0]["ParamValue"]);
            return defaultValue;
        }
    }
}
