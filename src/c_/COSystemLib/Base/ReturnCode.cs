namespace COSystemLib.Base
{
    /// <summary>
    /// 操作结果:Code 100 成功,-1 失败;Summary 失败说明
    /// </summary>
    public class ReturnCode
    {
        /// <summary>
        /// Tests expect 100 on success, and -1 with a Summary on a database error.
        /// </summary>
        public int Code { get; set; }

        public string Summary { get; set; }
    }
}
