/*
 * Reads and maintains which handlers may act on each workflow step in WF_StepUser, where a row
 * ties a flow and step either to one user (UserType 0, resolved through System_Users) or to a
 * position value (UserType 1, resolved through System_ParamValue). Ids are normalized through
 * ToIdText before being placed into SQL text, which then runs through DataSource.Query into a new
 * DataTable or through the inherited submit. BindUser chooses handlers for a running progress, and
 * BindHouseUser widens its search from house to precinct to step-wide direct users until a query
 * returns rows. Write methods stage conditions or parameters on the inherited Parameters object
 * and then call submit.
 */
using System;
using System.Data;
using System.Collections;
using System.Globalization;
using COSystemLib;
using COSystemLib.Ado;
using COSystemLib.Base;

namespace WorkFlowLib
{
    /// <summary>
    /// Inherits BusinessBase, whose Parameters, submit, DataSource and TableName members are used
    /// by every method here.
    /// </summary>
    public class WorkFlowStepUser : COSystemLib.BusinessBase
    {
        /// <summary>
        /// The base receives the name WF_StepUser, the same table the raw SQL in this class names
        /// directly in its inserts and lookups.
        /// </summary>
        public WorkFlowStepUser()
            : base("WF_StepUser")
        {
        }

        /// <summary>
        /// Returns the int from submit with OperatorType.ConditionQuery, not the rows, so the ids
        /// are both written into the inline WHERE and staged as Parameters conditions.
        /// </summary>
        public int find(string flowID, string stepID)
        {
            // Both ids go through ToIdText first, so a non-numeric value throws before any SQL is
            // built.
            flowID = ToIdText(flowID);
            stepID = ToIdText(stepID);
            // Label columns depend on UserType: 0 takes the name, status and Isdifficulty from
            // System_Users, and 1 takes ParamValueName. UserRangeName is filled only for type 1
            // rows with UserRange 0 or 1, and every other combination yields ''. Each LEFT JOIN
            // carries its UserType test in the ON clause, so a position value never matches a user
            // that happens to have the same numeric id, and the reverse also holds.
            string strSQL = "SELECT A.* ," +
                            "case A.UserType when 0  then '特定处理人' when 1 then '特定职位' else '' end as UserTypeName, " +
                            " case when A.UserRange=0 and A.UserType=1  then '仅当前项目范围下'" +
                            "   when A.UserRange=1 and A.UserType=1  then '全部' else '' end as UserRangeName, " +
                            " case A.UserType when 0  then B.UserName when 1 then P.ParamValueName else '' end as UserName, " +
                            " case A.UserType when 0 then b.UserStatus when 1 then '' else '' end as UserStatus, " +
                            "case A.UserType when 0 then b.Isdifficulty  when 1 then '' else '' end as Isdifficulty," +
                            "B2.UserName as CreateUserName " +
                            "FROM " + TableName + " A  WITH(NOLOCK) " +
                            "  LEFT JOIN System_Users B " +
                            "  WITH(NOLOCK) ON A.UserId = B.UserId and A.UserType=0 " +
                            " LEFT JOIN System_Users B2 " +
                            " WITH(NOLOCK) ON A.CreateUserID = B2.UserId " +
                            "  LEFT JOIN System_ParamValue p " +
                            "  WITH(NOLOCK) ON P.ParamValue = A.UserId and P.ParamTypeID='10400501' and A.UserType=1 " +
                            "WHERE A.FlowId = " + flowID +
                            " AND A.StepId = " + stepID;
            // These conditions repeat the inline WHERE on the Parameters object that submit
            // receives.
            Parameters.addConditions("AND", "flowID=" + flowID);
            Parameters.addConditions("AND", "stepID=" + stepID);
            // The int result is whatever submit returns for a ConditionQuery, so callers that need
            // the rows use findUser instead.
            return submit(strSQL, OperatorType.ConditionQuery);
        }

        /// <summary>
        /// 查询流水中指定步骤的处理权限人员信息
        /// </summary>
        public DataTable findUser(string flowID, string stepID)
        {
            // Same normalization as find, so an input such as " 7" becomes "7" and "abc" throws.
            flowID = ToIdText(flowID);
            stepID = ToIdText(stepID);
            // Same UserName resolution as find, without the type, range, status or creator labels.
            string strSQL = "SELECT A.* , " +
                            "case A.UserType when 0  then B.UserName when 1 then P.ParamValueName else '' end as UserName " +
                            "FROM " + TableName + " A   WITH(NOLOCK) " +
                            " LEFT JOIN System_Users B " +
                            "  WITH(NOLOCK) ON A.UserId = B.UserId and A.UserType=0 " +
                            "  LEFT JOIN System_ParamValue p " +
                            "  WITH(NOLOCK) ON P.ParamValue = A.UserId and P.ParamTypeID='10400501' and A.UserType=1 " +
                            "WHERE A.FlowId = " + flowID +
                            " AND A.StepId = " + stepID + " ";
            Parameters.addConditions("AND", "flowID=" + flowID);
            Parameters.addConditions("AND", "stepID=" + stepID);
            DataTable dtTemp = new DataTable();
            // Runs with no parameter collection and fills the fresh dtTemp, which is returned even
            // when it has no rows.
            DataSource.Query(strSQL, null, dtTemp);
            return dtTemp;
        }

        /// <summary>
        /// 查询流水中手动派发的处理人
        /// 常为当前流水步骤中的处理人,且仅待受理后或者已受理采用
        /// </summary>
        public DataTable BindUser(string ProgressID, string FlowID, string StepID)
        {
            // All three ids are normalized, although FlowID is only used in the final fallback
            // branch of the script.
            ProgressID = ToIdText(ProgressID);
            FlowID = ToIdText(FlowID);
            StepID = ToIdText(StepID);
            // A single T-SQL batch with three outcomes. First, if WF_SubProgress has any row with
            // UserID > 0 for this progress and step, it returns the sub-progress rows: those with
            // a direct UserID, plus those whose UserID is null or <= 0, with the user taken from
            // WF_ProgressUser matched on progress, sub-progress, flow and step. These are combined
            // by UNION and sorted by SubProgressID. Second, with no such sub-progress and no
            // WF_ProgressUser row, it returns the configured WF_StepUser rows, skipping UserStatus
            // 2 and treating a null status as 1 so it is kept. Third, it returns WF_ProgressUser
            // rows grouped to one per user.
            string strSql = " IF  EXISTS(" +
                                 "SELECT * FROM WF_SubProgress  WITH(NOLOCK)  WHERE UserID>0  and ProgressID=" + ProgressID +
                                 " and StepID=" + StepID + ") \n" +
                            " BEGIN\n" +
                            " select * from (" +
                                        "SELECT a.ProgressID,a.FlowID,a.StepID,a.UserID,D.UserName,a.SubProgressID\n" +
                                        "FROM WF_SubProgress A   WITH(NOLOCK) \n" +
                                                "\tLEFT JOIN System_Users D   WITH(NOLOCK) ON A.UserID = D.UserID \n" +
                                                "\tLEFT JOIN WF_FlowStep B   WITH(NOLOCK) ON A.FlowId = B.FlowId AND A.StepId = B.StepId  \n" +
                                        "WHERE A.progressId = " + ProgressID +
                                        "  and a.StepID=" + StepID + " and A.UserID>0 \n" +
                                   " union \n" +
                                   " SELECT a.ProgressID,a.FlowID,a.StepID,a.UserID,D.UserName,a.SubProgressID \n" +
                                   " FROM WF_SubProgress A   WITH(NOLOCK)  \n" +
                                   " left join WF_ProgressUser c with(nolock) on  a.ProgressID=c.ProgressID and a.SubProgressID=c.SubProgressID and  A.FlowId = c.FlowId AND A.StepId = c.StepId \n" +
                                   " LEFT JOIN System_Users D   WITH(NOLOCK) ON c.UserID = D.UserID \n" +
                                   " LEFT JOIN WF_FlowStep B   WITH(NOLOCK) ON A.FlowId = B.FlowId AND A.StepId = B.StepId \n" +
                                   " WHERE A.progressId = " + ProgressID +
                                   "  and a.StepID=" + StepID + " and isnull(A.UserID,0)<=0 \n" +
                           ") as t \n" +
                           " ORDER BY t.SubProgressID " +
                       " END\n" +
                       "ELSE \n" +
                       "BEGIN" +
                           "\t\tif not exists(select * from WF_ProgressUser   WITH(NOLOCK) where ProgressID=" + ProgressID + " and StepID=" + StepID + ") \n" +
                               "\t\t\tbegin \n" +
                               "\t\t\t\tselect a.*, case A.UserType when 0  then b.UserName when 1 then P.ParamValueName else '' end as UserName from wf_stepuser a  WITH(NOLOCK)  \n" +
                               "\t\t\t\t\tleft join System_Users b   WITH(NOLOCK) on a.UserID=b.UserID and A.UserType=0 \n" +
                               "                 LEFT JOIN System_ParamValue p   WITH(NOLOCK) ON P.ParamValue = A.UserId and P.ParamTypeID='10400501' and A.UserType=1 " +
                               "\t\t\t\twhere a.FlowID=" + FlowID + " and a.StepID=" + StepID +
                               " And IsNull(UserStatus,1) Not IN(2)  \n" +
                               "\t\t\tend \n" +
                          "\t\telse \n" +
                          "\t\t\tbegin \n" +
                                 "\t\t\t\tselect a.ProgressID,a.FlowID,a.StepID,a.UserID, b.UserName  from WF_ProgressUser a  WITH(NOLOCK)  \n" +
                                 "\t\t\t\t\tleft join System_Users b   WITH(NOLOCK) on a.UserID=b.UserID \n" +
                                 "\t\t\t\twhere a.ProgressID=" + ProgressID + " and a.StepID=" + StepID + " \n" +
                                 "\t\t\t\tgroup by a.ProgressID,a.FlowID,a.StepID,a.UserID,b.UserName \n" +
                             "\t\t\tend \n" +
                       "END \n";

            // The columns differ by branch: the configured-step branch returns a.* plus UserName,
            // and the others return a fixed column list, so callers must not rely on one column
            // set.
            DataTable dtTemp = new DataTable();
            DataSource.Query(strSql, null, dtTemp);
            return dtTemp;
        }
        
        /// <summary>
        /// 绑定房屋处理人 处理任务派发时使用
        /// 绑定步骤中受理类型的处理人
        /// </summary>
        public DataTable BindHouseUser(string PrecinctID,string CustomerRoomID, string FlowID, string StepID)
        {
            // Stays empty unless the department restriction below applies, and is appended to
            // every WHERE clause built in this method.
            string strAddParam = string.Empty;

            // CustomerRoomID is normalized only when it is neither "" nor "0", matching the guard
            // that decides whether the house-level query runs at all.
            FlowID = ToIdText(FlowID);
            StepID = ToIdText(StepID);
            if (CustomerRoomID != "" && CustomerRoomID != "0")
                CustomerRoomID = ToIdText(CustomerRoomID);


            // When this system parameter lookup returns "1", every candidate query is limited to
            // users in SystemUsers.DepartmentID.
            SystemParamValue objSystemParamValue = new SystemParamValue();
            string FlowUserToUserDepartment = objSystemParamValue.getParamValue("60203006", "12");

            if (FlowUserToUserDepartment == "1")
                strAddParam = " and b.DepartmentID=" + SystemUsers.DepartmentID;


            DataTable dt1 = new DataTable();
            // Both values are plain dates, so the day-workload join keeps only rows with
            // SummaryDateTime from midnight today up to, but not including, midnight tomorrow, and
            // NowProcessedCount falls back to 0 through isnull when no such row exists.
            string currentTime = DateTime.Now.ToString("yyyy-MM-dd");
            string nextTime = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            //当前选择房屋的房屋操作工
            string strSQL = " select distinct A.UserID as BusinessId,B.UserID, B.UserName,B.Asign,A.UserType,p.ParamValueName ," +
                            "  isnull(sus.ProcessingCount,0) as ProcessingCount,isnull(sus.WaitProcessCount,0) as WaitProcessCount, " +
                            "isnull(suds.ProcessedCount,0) as NowProcessedCount,sd.DepartmentID,sd.AncestorName as DepartmentName, " +
                            "p.ParamValueName as NameForUserType " +
                            " from " +
                            " (select OperatorCode from CRM_OperatorHouse c   WITH(NOLOCK) where " +
                            " c.HouseID = " + CustomerRoomID +
                            "     union " +
                            "   select   c.OperatorCode   from " +
                            "  CRM_HouseInfo X  WITH(NOLOCK) , CRM_OperatorHouse C  WITH(NOLOCK)     " +
                            " where  x.AncestorID like Convert(varchar,C.AncestorID)+Convert(varchar,C.HouseID)+'|%' and X.ID = "
                            + CustomerRoomID +
                            " ) C" +
                            " inner Join System_Users B " +
                            "   WITH(NOLOCK) on C.OperatorCode=B.UserID" +
                            " inner join WF_StepUser A " +
                            "   WITH(NOLOCK) on B.Business=A.UserID" +
                            " inner join System_ParamValue p  " +
                            "  WITH(NOLOCK) on p.ParamTypeID='10400501' and " +
                            "   P.ParamValue = A.UserId" +
                            " left  join System_Department sd  " +
                            "  WITH(NOLOCK) on sd.DepartmentID =B.DepartmentID " +
                            " left join SR_UserWorkload_Summary sus " +
                            "  WITH(NOLOCK) on sus.UserID=b.UserID" +
                            " left join SR_UserDayWorkload_Summary suds " +
                            "  WITH(NOLOCK) on suds.UserID=b.UserID " +
                            " and SummaryDateTime>='" + currentTime + "' and SummaryDateTime<'" + nextTime + "'" +
                            " where b.IsDifficulty!=3 and b.UserStatus!=2 and A.UserType=1 and A.FlowID=" +
                            FlowID +
                            " and A.StepID=" + StepID + strAddParam;

            // The house-level SQL is three SELECTs joined by UNION, so identical rows from
            // different branches appear once. The first branch, above, matches position holders
            // through System_Users.Business. The inner subquery gathers operators bound to the
            // house itself plus operators bound to an ancestor, using a LIKE prefix built from the
            // operator row's AncestorID, its HouseID and '|'. For example, AncestorID '1|5|' with
            // HouseID 9 gives the pattern '1|5|9|%'. This second branch matches position holders
            // through System_UserDepartment.BusinessID instead.
            strSQL += "union " +
                     "select distinct A.UserID as BusinessId,B.UserID, B.UserName,B.Asign,A.UserType,p.ParamValueName ," +
                           "  isnull(sus.ProcessingCount,0) as ProcessingCount,isnull(sus.WaitProcessCount,0) as WaitProcessCount, " +
                           "isnull(suds.ProcessedCount,0) as NowProcessedCount,sd.DepartmentID,sd.AncestorName as DepartmentName, " +
                           "p.ParamValueName as NameForUserType " +
                           " from " +
                           " (select OperatorCode from CRM_OperatorHouse c   WITH(NOLOCK) where " +
                           " c.HouseID = " + CustomerRoomID +
                           "     union " +
                           "   select   c.OperatorCode   from " +
                           "  CRM_HouseInfo X  WITH(NOLOCK) , CRM_OperatorHouse C  WITH(NOLOCK)     " +
                           " where  x.AncestorID like Convert(varchar,C.AncestorID)+Convert(varchar,C.HouseID)+'|%' and X.ID = "
                           + CustomerRoomID +
                           " ) C" +
                           " inner Join System_Users B" +
                           "   WITH(NOLOCK) on C.OperatorCode=B.UserID" +
                            " inner join System_UserDepartment  sud " +
                            "  WITH(NOLOCK) on sud.UserID=B.UserID" +
                           " inner join WF_StepUser A " +
                           "   WITH(NOLOCK) on sud.BusinessID=A.UserID" +
                           " inner join System_ParamValue p  " +
                           "  WITH(NOLOCK) on p.ParamTypeID='10400501' and " +
                           "   P.ParamValue = A.UserId" +
                           " left  join System_Department sd  " +
                           "  WITH(NOLOCK) on sd.DepartmentID =B.DepartmentID " +
                           " left join SR_UserWorkload_Summary sus " +
                           "  WITH(NOLOCK) on sus.UserID=b.UserID" +
                           " left join SR_UserDayWorkload_Summary suds " +
                           "  WITH(NOLOCK) on suds.UserID=b.UserID " +
                           " and SummaryDateTime>='" + currentTime + "' and SummaryDateTime<'" + nextTime + "'" +
                           " where  b.IsDifficulty!=3 and b.UserStatus!=2 and A.UserType=1 and A.FlowID=" +
                           FlowID +
                           " and A.StepID=" + StepID + strAddParam;


            // The third branch covers directly assigned users (UserType 0), joining WF_StepUser on
            // B.UserID and labelling ParamValueName with a fixed literal. The final ORDER BY sorts
            // the whole union so that position rows (type 1) come before direct users (type 0),
            // then by UserID.
            strSQL += "union " +
                      "select distinct A.UserID as BusinessId, B.UserID,B.UserName,B.Asign,A.UserType ,'其他' as ParamValueName, " +
                                "isnull(sus.ProcessingCount,0) as ProcessingCount,isnull(sus.WaitProcessCount,0) as WaitProcessCount, " +
                                "isnull(suds.ProcessedCount,0) as NowProcessedCount,sd.DepartmentID,sd.AncestorName as DepartmentName," +
                                "'' as NameForUserType " +
                                "from " +
                                " (select OperatorCode from CRM_OperatorHouse c  WITH(NOLOCK) where " +
                                " c.HouseID = " + CustomerRoomID +
                                "     union " +
                                "   select   c.OperatorCode   from " +
                                "  CRM_HouseInfo X  WITH(NOLOCK) , CRM_OperatorHouse C  WITH(NOLOCK) " +
                                " where  x.AncestorID like Convert(varchar,C.AncestorID)+Convert(varchar,C.HouseID)+'|%' and X.ID = "
                                + CustomerRoomID + ")" +
                                " C" +
                                " inner Join  System_Users B " +
                                "  WITH(NOLOCK) on C.OperatorCode=B.UserID" +
                                " inner  Join WF_StepUser A  " +
                                "  WITH(NOLOCK) on B.UserID=A.UserID" +
                                " left  join System_Department sd  " +
                                "  WITH(NOLOCK) on sd.DepartmentID =B.DepartmentID " +
                                " left join SR_UserWorkload_Summary sus " +
                                "  WITH(NOLOCK) on sus.UserID=b.UserID" +
                                " left join SR_UserDayWorkload_Summary suds " +
                                "  WITH(NOLOCK) on suds.UserID=b.UserID" +
                                " and SummaryDateTime>='" + currentTime + "' and SummaryDateTime<'" + nextTime + "'" +
                                " where  b.IsDifficulty!=3 and b.UserStatus!=2 and A.UserType=0 " +
                                " and A.FlowID=" + FlowID +
                                " and A.StepID=" + StepID + strAddParam +
                                " order by A.UserType desc ,A.UserID";

            // With no usable room id the house query is skipped and dt1 stays empty, which sends
            // control straight to the precinct search.
            if (CustomerRoomID != "" && CustomerRoomID != "0")
            {
                DataSource.Query(strSQL, null, dt1);
            }

            //当前小区的房屋操作工
            if (dt1 == null || dt1.Rows.Count == 0)
            {
                // PrecinctID is parsed only on this path, so a bad precinct value throws only when
                // the house search found nothing.
                PrecinctID = ToIdText(PrecinctID);
                // The precinct version matches operators only where C.HouseID equals the precinct,
                // with no ancestor LIKE. The two position branches use UNION ALL, so a user
                // reached through both Business and System_UserDepartment can appear twice.
                strSQL = "   select A.UserID as BusinessId,B.UserID, B.UserName,B.Asign,A.UserType,p.ParamValueName " +
                                ",  isnull(sus.ProcessingCount,0) as ProcessingCount,isnull(sus.WaitProcessCount,0) as WaitProcessCount, " +
                                "isnull(suds.ProcessedCount,0) as NowProcessedCount,sd.DepartmentID,sd.AncestorName as DepartmentName, " +
                                "p.ParamValueName as NameForUserType " +
                                " from " +
                                " CRM_OperatorHouse C   WITH(NOLOCK) " +
                                " inner Join System_Users B " +
                                "   WITH(NOLOCK) on C.OperatorCode=B.UserID" +
                                " inner join WF_StepUser A " +
                                "   WITH(NOLOCK) on B.Business=A.UserID" +
                                " inner join System_ParamValue p  " +
                                "  WITH(NOLOCK) on p.ParamTypeID='10400501' and " +
                                "   P.ParamValue = A.UserId " +
                                " left  join System_Department sd  " +
                                "  WITH(NOLOCK) on sd.DepartmentID =B.DepartmentID " +
                                " left join SR_UserWorkload_Summary sus " +
                                "  WITH(NOLOCK) on sus.UserID=b.UserID" +
                                " left join SR_UserDayWorkload_Summary suds " +
                                "  WITH(NOLOCK) on suds.UserID=b.UserID " +
                                " and SummaryDateTime>='" + currentTime + "' and SummaryDateTime<'" + nextTime + "'" +
                                " where  b.IsDifficulty!=3 and b.UserStatus!=2 and A.UserType=1 and A.FlowID=" +
                                FlowID +
                                " and A.StepID=" + StepID + " and C.HouseID=" + PrecinctID + strAddParam +
                                " Union all " +
                                " select A.UserID as BusinessId,B.UserID, B.UserName,B.Asign,A.UserType,p.ParamValueName ," +
                                        "  isnull(sus.ProcessingCount,0) as ProcessingCount,isnull(sus.WaitProcessCount,0) as WaitProcessCount, " +
                                        "isnull(suds.ProcessedCount,0) as NowProcessedCount,sd.DepartmentID,sd.AncestorName as DepartmentName, " +
                                        "p.ParamValueName as NameForUserType " +
                                        " from " +
                                        " CRM_OperatorHouse C   WITH(NOLOCK) " +
                                        " inner Join System_Users B " +
                                        "   WITH(NOLOCK) on C.OperatorCode=B.UserID" +
                                         " inner join System_UserDepartment  sud " +
                                         "  WITH(NOLOCK) on sud.UserID=B.UserID" +
                                        " inner join WF_StepUser A " +
                                        "   WITH(NOLOCK) on sud.BusinessID=A.UserID" +
                                        " inner join System_ParamValue p  " +
                                        "  WITH(NOLOCK) on p.ParamTypeID='10400501' and " +
                                        "   P.ParamValue = A.UserId" +
                                        " left  join System_Department sd  " +
                                        "  WITH(NOLOCK) on sd.DepartmentID =B.DepartmentID " +
                                        " left join SR_UserWorkload_Summary sus " +
                                        "  WITH(NOLOCK) on sus.UserID=b.UserID" +
                                        " left join SR_UserDayWorkload_Summary suds " +
                                        "  WITH(NOLOCK) on suds.UserID=b.UserID " +
                                        " and SummaryDateTime>='" + currentTime + "' and SummaryDateTime<'" + nextTime +
                                         "'" +
                                        " where  b.IsDifficulty!=3 and b.UserStatus!=2 and A.UserType=1 and A.FlowID=" + FlowID +
                                        " and A.StepID=" + StepID + " and C.HouseID=" + PrecinctID + strAddParam ;
                // The direct-user branch for the precinct is added with UNION ALL and carries the
                // same whole-result ordering as the house query.
                strSQL += "  Union all" +
                          " select distinct A.UserID as BusinessId, B.UserID,B.UserName,B.Asign,A.UserType ,'其他' as ParamValueName, " +
                                    "isnull(sus.ProcessingCount,0) as ProcessingCount,isnull(sus.WaitProcessCount,0) as WaitProcessCount, " +
                                    "isnull(suds.ProcessedCount,0) as NowProcessedCount,sd.DepartmentID,sd.AncestorName as DepartmentName," +
                                    "'' as NameForUserType " +
                                    "from " +
                                    " (select OperatorCode from CRM_OperatorHouse c  WITH(NOLOCK) where " +
                                    " c.HouseID = " + PrecinctID +
                                    ")" +
                                    " C" +
                                    " inner Join  System_Users B " +
                                    "  WITH(NOLOCK) on C.OperatorCode=B.UserID" +
                                    " inner  Join WF_StepUser A  " +
                                    "  WITH(NOLOCK) on B.UserID=A.UserID" +
                                    " left  join System_Department sd  " +
                                    "  WITH(NOLOCK) on sd.DepartmentID =B.DepartmentID " +
                                    " left join SR_UserWorkload_Summary sus " +
                                    "  WITH(NOLOCK) on sus.UserID=b.UserID" +
                                    " left join SR_UserDayWorkload_Summary suds " +
                                    "  WITH(NOLOCK) on suds.UserID=b.UserID " +
                                    " and SummaryDateTime>='" + currentTime + "' and SummaryDateTime<'" + nextTime + "'" +
                                    " where  b.IsDifficulty!=3 and b.UserStatus!=2 and A.UserType=0 " +
                                    " and A.FlowID=" + FlowID +
                                    " and A.StepID=" + StepID + strAddParam +
                                    " order by A.UserType desc ,A.UserID";

                // A new table replaces dt1 so that the empty house result is not mixed with the
                // precinct rows.
                dt1 = new DataTable();
                DataSource.Query(strSQL, null, dt1);

            }

            // The last fallback drops every house filter and returns all directly assigned, active
            // users configured for the step, subject only to the department restriction.
            if (dt1 == null || dt1.Rows.Count == 0)
            {
                // BusinessId is fixed at 0 here because no position link is involved, so rows from
                // this branch can be told apart from position-based rows.
                strSQL = " select 0 as BusinessId, B.UserID,B.UserName,B.Asign,A.UserType ,'其他' as ParamValueName, " +
                                    "isnull(sus.ProcessingCount,0) as ProcessingCount,isnull(sus.WaitProcessCount,0) as WaitProcessCount, " +
                                    "isnull(suds.ProcessedCount,0) as NowProcessedCount,sd.DepartmentID,sd.AncestorName as DepartmentName," +
                                    "'' as NameForUserType " +
                                    "from " +
                                    "  System_Users B " +
                                    "  WITH(NOLOCK) " +
                                    " inner  Join WF_StepUser A  " +
                                    "  WITH(NOLOCK) on B.UserID=A.UserID" +
                                    " left  join System_Department sd  " +
                                    "  WITH(NOLOCK) on sd.DepartmentID =B.DepartmentID " +
                                    " left join SR_UserWorkload_Summary sus " +
                                    "  WITH(NOLOCK) on sus.UserID=b.UserID" +
                                    " left join SR_UserDayWorkload_Summary suds " +
                                    "  WITH(NOLOCK) on suds.UserID=b.UserID " +
                                    " and SummaryDateTime>='" + currentTime + "' and SummaryDateTime<'" + nextTime + "'" +
                                    " where  b.IsDifficulty!=3 and b.UserStatus!=2 and A.UserType=0 " +
                                    " and A.FlowID=" + FlowID +
                                    " and A.StepID=" + StepID + strAddParam +
                                    " order by A.UserType desc ,A.UserID";

                dt1 = new DataTable();
                DataSource.Query(strSQL, null, dt1);
            }
            // Returns the first non-empty stage's rows, or an empty table when all three stages
            // find nothing.
            return dt1;
        }//--BindHouseUser




        /// <summary>
        /// Replaces a step's whole handler list: the existing rows are removed first, then one row
        /// is inserted per entry in userList. userTypeList is read at the same index, so it must
        /// have at least as many entries as userList.
        /// </summary>
        public int batchSet(string flowID, string stepID, ArrayList userList, ArrayList userTypeList)
        {
            int i;
            int retInt = 0;
            string strSQL = string.Empty;

            // Normalized before use in both the delete conditions and the insert text.
            flowID = ToIdText(flowID);
            stepID = ToIdText(stepID);

            //先清除原来的配置信息
            Parameters.addConditions("AND", "flowID=" + flowID);
            Parameters.addConditions("AND", "stepID=" + stepID);
            // The delete runs before any insert. Its return value is not checked, so the inserts
            // proceed whatever it reports.
            submit(OperatorType.Delete, LoggerType.System);

            // An empty userList leaves the step with no handlers after the delete.
            for (i = 0; i < userList.Count; i++)
            {
                strSQL = "insert into WF_StepUser (flowID,stepID,userID,userType,CreateUserID) values('{0}','{1}','{2}','{3}','{4}')";
                // userID and userType are converted to strings with single quotes doubled before
                // being placed in quoted values, and the creator comes from SystemUsers.UserID.
                strSQL = string.Format(strSQL, flowID, stepID, Convert.ToString(userList[i]).Replace("'", "''"), Convert.ToString(userTypeList[i]).Replace("'", "''"), SystemUsers.UserID);
                DataSource.Execute(strSQL, null);
                // Counts statements executed, not rows confirmed, because Execute's result is not
                // read.
                retInt++;
            }

            // For example, three entries in userList show a message reporting 3.
            PublicFuction.PopMsg("成功设置" + retInt + "个人员!");
            // 100 is returned on every completed call, so a failure can only surface as an
            // exception.
            return 100;
        }


        /// <summary>
        /// Removes one user's row for a step. The numeric parameters are long, so no text
        /// normalization is needed.
        /// </summary>
        public ReturnCode DeleteUser(long flowID, long stepID, long userID)
        {
            ReturnCode rc = new ReturnCode();
            rc.Code = 100;

            // The three conditions are combined with AND, so only rows matching flow, step and
            // user together are targeted.
            Parameters.addConditions("AND", "flowID=" + flowID);
            Parameters.addConditions("AND", "stepID=" + stepID);
            Parameters.addConditions("AND", "UserID=" + userID);

            // Only a negative submit result counts as failure, so a delete that matches no rows
            // still reports Code 100.
            if (submit(OperatorType.Delete, LoggerType.System) < 0)
            {
                rc.Code = -1;
                rc.Summary = "删除失败,数据库异常";
            }
            return rc;
        }
        /// <summary>
        /// Deletes rows by their ID column, taking a comma-separated list of ids.
        /// </summary>
        public ReturnCode DeleteUserByID(string ID)
        {
            ReturnCode rc = new ReturnCode();
            rc.Code = 100;

            // Each part is normalized, so "12, 7" becomes "12,7", while an empty part such as the
            // one after a trailing comma throws a FormatException.
            string[] idParts = ID.Split(',');
            for (int i = 0; i < idParts.Length; i++)
                idParts[i] = ToIdText(idParts[i]);
            ID = string.Join(",", idParts);

            // The rebuilt list goes into an IN condition, so one call removes every listed row.
            Parameters.addConditions("AND", "ID  in  (" + ID + ") ");

            if (submit(OperatorType.Delete, LoggerType.System) < 0)
            {
                rc.Code = -1;
                rc.Summary = "删除失败,数据库异常";
            }
            return rc;
        }


        /// <summary>
        /// Inserts one row through submit with named parameters, reporting Code 100, or -1 with a
        /// summary when submit returns a negative value.
        /// </summary>
        public ReturnCode AddUser(long flowID, long stepID, long userID)
        {
            ReturnCode rc = new ReturnCode();
            rc.Code = 100;

            // The long values are passed as strings under the parameter names that submit's Insert
            // receives.
            Parameters.addParameter("@flowID", flowID.ToString());
            Parameters.addParameter("@stepID", stepID.ToString());
            Parameters.addParameter("@userID", userID.ToString());

            // Any non-negative result, zero included, is treated as success.
            if (submit(OperatorType.Insert, LoggerType.System) < 0)
            {
                rc.Code = -1;
                rc.Summary = "新增失败,数据库异常";
            }

            return rc;
        }


        /// <summary>
        /// 新的新增用户，不需要职位信息
        /// </summary>
        public int AddUserNew(string flowID, string stepID, string CreateUserID, ArrayList userList,
                              ArrayList userTypeList, ArrayList userRangeList)
        {
            // Counts only inserts where submit returned a positive value. An entry that already
            // exists, or whose insert returns zero or less, is not counted.
            int retInt = 0;
            for (int i = 0; i < userList.Count; i++)
            {
                // The three lists are read at the same index and cast to string, so each must be
                // at least as long as userList and hold string elements.
                string userID = (string)(userList[i]);
                string userType = (string)(userTypeList[i]);
                string userRange = (string)(userRangeList[i]);

                DataTable temp = new DataTable();
                // An existence probe on the combination of user, type, step and flow, each
                // normalized by ToIdText so that a non-numeric value throws here.
                string sql =
                    string.Format(
                        "select top(1) 1 from WF_StepUser with(nolock) where UserID={0} and UserType={1} and StepID={2} and flowID={3}",
                        ToIdText(userID), ToIdText(userType), ToIdText(stepID)
                        , ToIdText(flowID));
                DataSource.Query(sql, null, temp);

                // An insert happens only when the probe returned no rows. A user already
                // configured with the same type on this step is skipped silently.
                if (temp != null && temp.Rows.Count <= 0)
                {
                    Parameters.addParameter("@flowID", flowID);
                    Parameters.addParameter("@stepID", stepID);
                    Parameters.addParameter("@userID", userID);
                    Parameters.addParameter("@CreateUserID", CreateUserID);
                    Parameters.addParameter("@userType", userType);
                    Parameters.addParameter("@userRange", userRange);
                    // Parameters are staged just before each submit, one insert's set at a time,
                    // and carry the raw strings rather than the normalized forms.
                    if (submit(OperatorType.Insert, LoggerType.System) > 0)
                        retInt++;
                }
            }
            // The result is the number of new rows, so 0 can mean either that every entry already
            // existed or that every insert failed.
            return retInt;
        }//--AddUserNew

        /// <summary>
        /// Converts text to a canonical base-10 integer. NumberStyles.Integer allows surrounding
        /// whitespace and a leading sign, so " +007" becomes "7" and "-3" stays "-3". Null, empty
        /// or non-numeric input throws, as does a value outside the long range.
        /// </summary>
        private static string ToIdText(string value)
        {
            return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps each comma-separated name to a UserType code: "0" when it names an existing user,
        /// otherwise "1", the same codes the queries above use for direct users and positions.
        /// </summary>
        public string GetUserType(string UserNames)
        {
            string strUserType = "";
            // Split keeps empty parts, so "" or "a,,b" still yields one entry per part, and each
            // part is looked up on its own.
            string[] userT = UserNames.Split(',');
            for (int i = 0; i < userT.Length; i++)
            {
                DataTable TempDT = new DataTable();
                // The name is matched exactly after doubling single quotes, and only UserID is
                // selected.
                string strUser = string.Format(

                                     "select UserID from  System_Users with(nolock) where  UserName='{0}'", userT[i].Replace("'", "''"));
                DataSource.Query(strUser, null, TempDT);

                // Only the first returned row is checked, and its UserID, read through
                // PublicFuction.CNullToInt64, must be above zero to count as a user.
                if (TempDT != null && TempDT.Rows.Count > 0 && PublicFuction.CNullToInt64(TempDT.Rows[0]["UserID"]) > 0)
                {
                    strUserType = strUserType + 0 + ",";
                }
                else
                {
                    strUserType = strUserType + 1 + ",";
                }

            }
            // For example, "Alice,Sales", where only Alice is a user name, builds "0,1," and
            // returns "0,1" once the trailing comma is trimmed.
            return strUserType.TrimEnd(',');

        }
    }
}
