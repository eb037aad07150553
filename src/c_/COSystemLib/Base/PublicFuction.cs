/*
 * PopMsg writes a message as one console line; CNullToInt64 gives 0 for null or DBNull and
 * otherwise uses Convert.ToInt64, which throws on non-numeric text.
 */
using System;

namespace COSystemLib.Base
{
    public static class PublicFuction
    {
        /// <summary>
        /// 提示信息;类库没有页面可弹出,写到控制台一行
        /// </summary>
        public static void PopMsg(string message)
        {
            Console.Out.WriteLine(message);
        }

        /// <summary>
        /// 空值转为0,否则转为长整数
        /// </summary>
        public static long CNullToInt64(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0;
            return Convert.ToInt64(value);
        }
    }
}
