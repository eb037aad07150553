/*
 * Static, process-wide ids of the current user; both start at 0.
 */
namespace COSystemLib
{
    /// <summary>
    /// 当前登录用户,由调用程序登录后设置
    /// </summary>
    public static class SystemUsers
    {
        public static long UserID { get; set; }

        public static long DepartmentID { get; set; }
    }
}
