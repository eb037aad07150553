/*
 * Creates an empty SQLite database file, points DataSource at it through SqlServerStandIn, builds
 * the tables from Schema.sql and seeds two users and one position parameter. Then, as user 2, it
 * calls batchSet, find and GetUserType on WorkFlowStepUser and prints the rows and the types they
 * return.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using COSystemLib;
using COSystemLib.Ado;
using SqlServer;
using WorkFlowLib;

namespace Example
{
    /// <summary>
    /// 示例:在 SQL Server 的替身上设置一个步骤的处理人并查询
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string file = Path.Combine(Path.GetTempPath(), "WorkFlowLib.Example.db");
            // File.Delete does not throw for a missing file; starting from an empty file keeps the
            // fixed UserIDs below from clashing with rows left by a previous run.
            File.Delete(file);
            DataSource.Factory = SqlServerStandIn.Instance;
            DataSource.ConnectionString = "Data Source=" + file;
            foreach (string sql in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")).Split(';'))
            {
                if (sql.Trim() != "")
                    DataSource.Execute(sql, null);
            }
            DataSource.Execute("INSERT INTO System_Users (UserID, UserName, UserStatus, IsDifficulty) VALUES (1, '张三', 1, 0), (2, '李四', 1, 0)", null);
            DataSource.Execute("INSERT INTO System_ParamValue (ParamTypeID, ParamValue, ParamValueName) VALUES ('10400501', '7', '维修工')", null);
            SystemUsers.UserID = 2;

            WorkFlowStepUser stepUser = new WorkFlowStepUser();
            stepUser.batchSet("1", "1", new ArrayList { "1", "7" }, new ArrayList { "0", "1" });
            stepUser.find("1", "1");
            foreach (DataRow row in stepUser.Data.Rows)
                Console.WriteLine(row["UserName"] + " " + row["UserTypeName"]);
            Console.WriteLine("张三,维修工: " + stepUser.GetUserType("张三,维修工"));
        }
    }
}
