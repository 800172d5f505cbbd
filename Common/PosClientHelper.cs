/*
 * Sends print jobs, payment reports, order calls, order notifications and cash box commands to the
 * POS front end as HTTP POSTs under Config.PosClientAddress. Print, payment and call items go
 * through three queued senders, each with one background reader that posts items in arrival order.
 * The other helpers post directly. Failures are logged and swallowed, so callers never learn
 * whether delivery worked.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// 打印任务：前台按 view 渲染并在 deviceName 打印
    /// </summary>
    public class ClientPrintModel<T>
    {
        public Guid? id { get; set; }

        public ClientPrintViewModel view { get; set; }

        public string deviceName { get; set; }

        public T message { get; set; }

        /// <summary>份数，空时由前台决定</summary>
        public int? copies { get; set; }
    }

    /// <summary>
    /// 前台渲染打印内容的页面
    /// </summary>
    public class ClientPrintViewModel
    {
        public string type { get; set; }

        public string content { get; set; }
    }

    /// <summary>
    /// 把打印任务直接交给前台（不排队）
    /// </summary>
    public class ClientV1Helper<T>
    {
        /// <summary>host 为调用方写的前台主机名，实际地址取 Config.PosClientAddress</summary>
        public Task PrintAsync(ClientPrintModel<T> model, string host)
        {
            // Posts straight to the print path without queueing. The returned task ends once the
            // front end has answered or the request has failed.
            return PosClientSender.PostAsync("print", JsonConvert.SerializeObject(model));
        }
    }

    /// <summary>
    /// 把打印内容直接交给前台（旧格式）
    /// </summary>
    public class ClientHelper
    {
        /// <summary>host 为调用方写的前台主机名，实际地址取 Config.PosClientAddress</summary>
        public Task PrintAsync(object payload, string host)
        {
            return PosClientSender.PostAsync("print", JsonConvert.SerializeObject(payload));
        }
    }

    /// <summary>
    /// 通知前台订单有变化，空单号表示全部刷新
    /// </summary>
    public static class ClientNotifyHelper
    {
        public static Task SendOrderNotifyAsync(string orderNo)
        {
            // The order number is sent as the raw body; a null number is sent as an empty body.
            return PosClientSender.PostAsync("notify", orderNo);
        }
    }

    /// <summary>
    /// 打印队列，由后台逐条交给前台
    /// </summary>
    public static class PrintChannelHelper<T>
    {
        /// <summary>写入序列化后的 ClientPrintModel</summary>
        public static Task WriteAsync(string json)
        {
            // Every T shares the single print queue, because the type argument only names the
            // class.
            return PosClientSender.Print.WriteAsync(json);
        }
    }

    /// <summary>
    /// 收款上报队列（"支付方式,金额"），由后台逐条交给前台
    /// </summary>
    public static class PaymentReportChannelHelper
    {
        public static Task WriteAsync(string text)
        {
            return PosClientSender.PaymentReport.WriteAsync(text);
        }
    }

    /// <summary>
    /// 叫号队列（流水号），由后台逐条交给前台
    /// </summary>
    public static class OrderCallChannelHelper
    {
        public static Task WriteAsync(string serialNumber)
        {
            return PosClientSender.OrderCall.WriteAsync(serialNumber);
        }
    }

    /// <summary>
    /// 钱箱：由前台向端口（如 LPT1、COM1）发开箱指令
    /// </summary>
    public static class CashBoxHelper
    {
        public static void Open(string port)
        {
            // Blocks the calling thread until the post finishes, for up to the 10-second HTTP
            // timeout. Errors are only logged, so the caller cannot tell whether the drawer
            // opened.
            PosClientSender.PostAsync("cashbox", port).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// 向前台（Config.PosClientAddress）发送内容；发送失败只记日志
    /// </summary>
    internal sealed class PosClientSender
    {
        /// <summary>
        /// One HttpClient serves all queued and direct posts. Any request taking longer than 10
        /// seconds is cancelled and logged.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static readonly PosClientSender Print = new PosClientSender("print");
        public static readonly PosClientSender PaymentReport = new PosClientSender("payment");
        public static readonly PosClientSender OrderCall = new PosClientSender("call");

        private readonly string _path;
        /// <summary>
        /// The channel is unbounded, so writes finish at once. Items build up in memory while the
        /// front end is slow or unreachable.
        /// </summary>
        private readonly Channel<string> _channel = Channel.CreateUnbounded<string>();
        private readonly Lazy<Task> _reader;

        private PosClientSender(string path)
        {
            _path = path;
            // Lazy creates at most one reader task, even when the first writes arrive at the same
            // time.
            _reader = new Lazy<Task>(() => Task.Run(ReadAsync));
        }

        /// <summary>排队，首次写入时启动后台读取</summary>
        public Task WriteAsync(string text)
        {
            _ = _reader.Value;
            return _channel.Writer.WriteAsync(text).AsTask();
        }

        private async Task ReadAsync()
        {
            // Each post is awaited before the next item is read, which keeps the order. A failed
            // post is logged, its item is dropped, and reading continues.
            await foreach (var text in _channel.Reader.ReadAllAsync())
            {
                await PostAsync(_path, text);
            }
        }

        public static async Task PostAsync(string path, string text)
        {
            try
            {
                using var content = new StringContent(text ?? "", Encoding.UTF8);
                // If the base address ends in a slash, the path is appended. Without the slash,
                // the base's last segment is replaced by the path.
                using var response = await _http.PostAsync(new Uri(new Uri(Config.PosClientAddress), path), content).ConfigureAwait(false);
                // A non-success status is turned into an exception, so it is logged like a network
                // error.
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"发送到前台失败: {path}");
            }
        }
    }
}
