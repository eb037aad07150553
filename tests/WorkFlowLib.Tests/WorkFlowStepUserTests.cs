/*
 * xUnit tests that run WorkFlowStepUser on a new SQLite file per test, built from Schema.sql
 * through SqlServerStandIn and seeded with four users and position parameter 7. DataSource and
 * SystemUsers are static and shared, so tests run one at a time. Each test inserts its own rows
 * with Run and compares whole columns as ";"-joined strings produced by Column and StepUsers.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using COSystemLib;
using COSystemLib.Ado;
using SqlServer;
using WorkFlowLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkFlowLib.Tests
{
    /// <summary>
    /// 每个测试一个新的 SQLite 文件,经 SQL Server 替身执行 WorkFlowStepUser 的方法
    /// </summary>
    public class WorkFlowStepUserTests
    {
        private readonly WorkFlowStepUser stepUser = new WorkFlowStepUser();

        public WorkFlowStepUserTests()
        {
            DataSource.Factory = SqlServerStandIn.Instance;
            DataSource.ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            foreach (string sql in File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")).Split(';'))
            {
                if (sql.Trim() != "")
                    Run(sql);
            }
            // Users 1 and 2 are in department 1 and users 3 and 4 in department 2; only user 1 has
            // Business 7, and only user 3 has UserStatus 2.
            Run("INSERT INTO System_Users (UserID, UserName, UserStatus, IsDifficulty, Business, DepartmentID) VALUES " +
                "(1, '张三', 1, 0, 7, 1), (2, '李四', 1, 0, 0, 1), (3, '王五', 2, 0, 0, 2), (4, '赵六', 1, 0, 0, 2)");
            Run("INSERT INTO System_ParamValue (ParamTypeID, ParamValue, ParamValueName) VALUES ('10400501', '7', '维修工')");
        }

        private static void Run(string sql)
        {
            DataSource.Execute(sql, null);
        }

        private static string Column(DataTable table, string name)
        {
            string text = string.Empty;
            foreach (DataRow row in table.Rows)
                text += row[name] + ";";
            return text;
        }

        private static string StepUsers(string where)
        {
            DataTable table = new DataTable();
            DataSource.Query("SELECT UserID, CreateUserID FROM WF_StepUser WHERE " + where + " ORDER BY UserID", null, table);
            // Gives the UserIDs, then the CreateUserIDs: rows (1, 5) and (7, 5) give "1;7;5;5;",
            // and a single row (4, NULL) gives "4;;" because DBNull prints as empty text.
            return Column(table, "UserID") + Column(table, "CreateUserID");
        }

        [Fact]
        public void FindListsPersonsAndPositionsOfTheStep()
        {
            Run("INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType, UserRange, CreateUserID) VALUES " +
                "(1, 2, 1, 0, 0, 2), (1, 2, 7, 1, 1, 2), (1, 3, 2, 0, 0, 2)");

            Assert.Equal(2, stepUser.find("1", "2"));
            DataTable data = stepUser.Data;
            Assert.Equal("张三;维修工;", Column(data, "UserName"));
            Assert.Equal("特定处理人;特定职位;", Column(data, "UserTypeName"));
            Assert.Equal(";全部;", Column(data, "UserRangeName"));
            Assert.Equal("李四;李四;", Column(data, "CreateUserName"));
            Assert.Equal("张三;维修工;", Column(stepUser.findUser("1", "2"), "UserName"));
        }

        [Fact]
        public void BindUserTakesSubProgressThenStepThenProgressUsers()
        {
            Run("INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (1, 2, 1, 0), (1, 2, 3, 0), (1, 2, 7, 1)");
            Run("INSERT INTO WF_SubProgress (SubProgressID, ProgressID, FlowID, StepID, UserID) VALUES (1, 10, 1, 2, 2), (2, 11, 1, 2, 0)");
            Run("INSERT INTO WF_ProgressUser (ProgressID, SubProgressID, FlowID, StepID, UserID) VALUES (12, 3, 1, 2, 4), (12, 4, 1, 2, 4)");

            // Progress 10's sub-progress row names user 2, so only that user is expected. Progress
            // 11's row has UserID 0, so the step users come back, without user 3. Progress 12 has
            // no sub-progress row, so its WF_ProgressUser user 4 is expected once, although that
            // user is listed twice.
            Assert.Equal("李四;", Column(stepUser.BindUser("10", "1", "2"), "UserName"));
            Assert.Equal("张三;维修工;", Column(stepUser.BindUser("11", "1", "2"), "UserName"));
            Assert.Equal("赵六;", Column(stepUser.BindUser("12", "1", "2"), "UserName"));
        }

        [Fact]
        public void BindHouseUserTakesRoomThenPrecinctThenStepUsers()
        {
            Run("INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (1, 2, 7, 1), (1, 2, 2, 0), (1, 2, 4, 0)");
            Run("INSERT INTO CRM_HouseInfo (ID, AncestorID) VALUES (300, '100|200|')");
            Run("INSERT INTO CRM_OperatorHouse (OperatorCode, HouseID, AncestorID) VALUES (1, 200, '100|'), (2, 100, '')");

            // Room 300 lies under houses 100 and 200; operator 1 holds 200 and operator 2 holds
            // 100, so both are expected. User 1's Business 7 gives the position name, and user 2's
            // Business 0 gives 其他.
            DataTable room = stepUser.BindHouseUser("100", "300", "1", "2");
            Assert.Equal("张三;李四;", Column(room, "UserName"));
            Assert.Equal("维修工;其他;", Column(room, "ParamValueName"));
            // With room 0, only user 2, the operator of precinct house 100, is expected; precinct
            // 999 has no operator, so the step's persons 2 and 4 are expected, without position 7.
            Assert.Equal("李四;", Column(stepUser.BindHouseUser("100", "0", "1", "2"), "UserName"));
            Assert.Equal("李四;赵六;", Column(stepUser.BindHouseUser("999", "0", "1", "2"), "UserName"));

            // With parameter 60203006 set to 1 and current department 2, the room call is expected
            // to keep only user 4; DepartmentID stays 2 for any later test in the process.
            Run("INSERT INTO System_ParamValue (ParamTypeID, ParamValue) VALUES ('60203006', '1')");
            SystemUsers.DepartmentID = 2;
            Assert.Equal("赵六;", Column(stepUser.BindHouseUser("100", "300", "1", "2"), "UserName"));
        }

        [Fact]
        public void BatchSetReplacesTheStepUsers()
        {
            Run("INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType) VALUES (1, 2, 4, 0), (1, 3, 4, 0)");
            SystemUsers.UserID = 5;
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // The message batchSet writes to the console is captured, and the finally block
            // restores Console.Out even when the assert fails.
            Console.SetOut(output);
            try
            {
                Assert.Equal(100, stepUser.batchSet("1", "2", new ArrayList { "1", "7" }, new ArrayList { "0", "1" }));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal("成功设置2个人员!", output.ToString().Trim());
            // Step 2 now holds exactly users 1 and 7, both stamped with SystemUsers.UserID 5,
            // while step 3's user 4 is untouched.
            Assert.Equal("1;7;5;5;", StepUsers("StepID = 2"));
            Assert.Equal("4;;", StepUsers("StepID = 3"));
        }

        [Fact]
        public void AddUserAddsOnlyUsersNotYetSet()
        {
            Run("INSERT INTO WF_StepUser (FlowID, StepID, UserID, UserType, CreateUserID) VALUES (1, 2, 1, 0, 9)");

            // User 1 is already set, so only users 2 and 4 are added and counted; they get
            // CreateUserID 5 from the third argument, while user 1 keeps 9, and AddUser below is
            // expected to leave CreateUserID NULL.
            Assert.Equal(2, stepUser.AddUserNew("1", "2", "5", new ArrayList { "1", "2", "4" },
                                                new ArrayList { "0", "0", "0" }, new ArrayList { "0", "0", "0" }));
            Assert.Equal("1;2;4;9;5;5;", StepUsers("StepID = 2"));
            Assert.Equal(100, stepUser.AddUser(1, 3, 4).Code);
            Assert.Equal("4;;", StepUsers("StepID = 3"));
        }

        [Fact]
        public void DeleteRemovesOnlyTheNamedRows()
        {
            Run("INSERT INTO WF_StepUser (FlowID, StepID, UserID) VALUES (1, 2, 1), (1, 2, 2), (1, 3, 1), (1, 3, 2), (1, 3, 4)");

            stepUser.find("1", "3");
            Assert.Equal(100, stepUser.DeleteUser(1, 2, 1).Code);
            Assert.Equal("2;;", StepUsers("StepID = 2"));
            // Ids are numbered 1 to 5 in insert order, so 3 and 5 are step 3's users 1 and 4,
            // which leaves user 2.
            Assert.Equal(100, stepUser.DeleteUserByID("3,5").Code);
            Assert.Equal("2;;", StepUsers("StepID = 3"));

            // With the table gone, the delete hits a database error, which DeleteUser is expected
            // to report as Code -1 with a message rather than throw.
            Run("DROP TABLE WF_StepUser");
            COSystemLib.Base.ReturnCode rc = stepUser.DeleteUser(1, 2, 2);
            Assert.Equal(-1, rc.Code);
            Assert.Equal("删除失败,数据库异常", rc.Summary);
        }

        [Fact]
        public void GetUserTypeTellsPersonsFromPositions()
        {
            Assert.Equal("0,1", stepUser.GetUserType("张三,维修工"));
        }

        [Fact]
        public void IdThatIsNotAWholeNumberIsRefusedBeforeAnySql()
        {
            Run("INSERT INTO WF_StepUser (FlowID, StepID, UserID) VALUES (1, 2, 1)");

            // Ids are expected to be parsed as whole numbers before any SQL runs, so each call
            // throws FormatException and the one row stays.
            Assert.Throws<FormatException>(() => stepUser.find("1 or 1=1", "2"));
            Assert.Throws<FormatException>(() => stepUser.DeleteUserByID("2,1 or 1=1"));
            Assert.Throws<FormatException>(() => stepUser.BindHouseUser("100", "1 or 1=1", "1", "2"));
            Assert.Equal("1;;", StepUsers("StepID = 2"));
        }
    }
}
