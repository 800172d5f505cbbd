/*
 * Static helpers: a process-wide order number generator, an MD5 hex digest and a blocking GET on
 * one shared HttpClient.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Common
{
    /// <summary>
    /// 工具方法
    /// </summary>
    public static class Utils
    {
        private static readonly HttpClient _httpClient = new HttpClient();
        /// <summary>
        /// The last number handed out; it changes only through Interlocked, so concurrent callers
        /// never receive the same full value.
        /// </summary>
        private static long _lastNo;

        /// <summary>
        /// 生成编号：prefix 加 length 位数字，取自按毫秒计、每次至少加一的序号，进程内不重复
        /// </summary>
        public static string GetRandomOrderNoString(int length, string prefix = "")
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            long last, next;
            do
            {
                last = Interlocked.Read(ref _lastNo);
                // Follows the clock but never repeats or goes back: two calls in the same
                // millisecond get now and now+1.
                next = Math.Max(last + 1, now);
            }
            while (Interlocked.CompareExchange(ref _lastNo, next, last) != last);
            var digits = next.ToString().PadLeft(length, '0');
            // Keeps the last length digits: 1234567890123 with length 8 gives "67890123", and
            // shorter numbers are zero-padded on the left.
            return prefix + digits.Substring(digits.Length - length);
        }

        /// <summary>
        /// MD5 摘要（小写十六进制）
        /// </summary>
        public static string Get_MD5(string input)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        /// <summary>
        /// 同步 GET，跟随跳转；最终地址见 RequestMessage.RequestUri
        /// </summary>
        public static HttpResponseMessage HttpRequest(string url)
        {
            // Blocks the calling thread; the caller owns the response and should dispose it.
            return _httpClient.Send(new HttpRequestMessage(HttpMethod.Get, url));
        }
    }
}
