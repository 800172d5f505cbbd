/*
 * Exception whose message is shown to the user, plus an integer code that stays 0 unless the
 * caller passes one.
 */
using System;

namespace Common
{
    /// <summary>
    /// 业务异常，消息展示给用户
    /// </summary>
    public class CustomException : Exception
    {
        /// <summary>错误码，由 Web 层返回给客户端（-11：提示清空暂存订单）</summary>
        public int Code { get; }

        public CustomException(string message, int code = 0) : base(message)
        {
            Code = code;
        }
    }
}
