/*
 * Runs an in-process ASP.NET Core server that turns each POST to /api/{service}/{method} into a
 * reflection call on a service taken from ServiceProvider. For each request, InvokeAsync resolves
 * the interface by name, picks an overload to fit the JSON body, and stores the Token and
 * DeviceType headers in the static YtSession before the call. It then writes the result, or a
 * CustomException's Code and Message, as JSON. After an IAccountService login it raises the
 * trigger that Start returned.
 */
using Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Services.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace OWINServer
{
    /// <summary>
    /// 本地 Web 服务：POS 前端以 POST /api/{service}/{method} 调用已注册的服务，
    /// 请求体 JSON 的属性即方法参数（按名）；请求头 Token 为登录令牌，DeviceType 为设备类型
    /// </summary>
    public static class OWINStart
    {
        /// <summary>
        /// App 的服务容器，Start 之前赋值
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// 在 uri（如 http://*:33721，* 即本机任意地址）上启动服务
        /// </summary>
        public static OWINTriggerEvent Start(string uri)
        {
            var trigger = new OWINTriggerEvent();
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(uri);
            var app = builder.Build();
            app.MapPost("/api/{service}/{method}", (HttpContext context, string service, string method) => InvokeAsync(context, service, method, trigger));
            app.StartAsync().GetAwaiter().GetResult();
            return trigger;
        }

        private static async Task InvokeAsync(HttpContext context, string service, string method, OWINTriggerEvent trigger)
        {
            // service 为接口名，可省去开头的 I 和结尾的 Service：IAccountService、AccountService、Account
            var names = new[] { service, "I" + service, "I" + service + "Service" };
            // Only interfaces in the assembly that declares IAccountService are searched,
            // case-insensitively. For service "account", the names tried are "account", "Iaccount"
            // and "IaccountService", and the last one matches IAccountService.
            var type = typeof(IAccountService).Assembly.GetTypes().FirstOrDefault(t => t.IsInterface && names.Contains(t.Name, StringComparer.OrdinalIgnoreCase));
            var target = type == null ? null : ServiceProvider.GetService(type);
            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            // 同名重载取参数与请求体最吻合、其次参数最少的一个
            var info = type?.GetMethods().Where(m => m.Name.Equals(method, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(m => m.GetParameters().Count(p => body.GetValue(p.Name, StringComparison.OrdinalIgnoreCase) != null))
                .ThenBy(m => m.GetParameters().Length).FirstOrDefault();
            // The overload was ranked by how many parameter names the body holds, then by fewest
            // parameters. For a body {"tenant":..,"userName":..}, the overloads (tenant, userName,
            // password) and (tenant, userName) both score 2, so the shorter one wins. With no
            // interface, no registration or no such method, the answer is 404.
            if (target == null || info == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            YtSession<string>.Token = context.Request.Headers["Token"];
            YtSession<int>.DeviceType = int.TryParse(context.Request.Headers["DeviceType"], out var deviceType) ? deviceType : 0;
            try
            {
                // A parameter missing from the body takes its declared default, else default(T)
                // for value types, else null. An empty body therefore invokes the method with all
                // defaults.
                var args = info.GetParameters().Select(p => body.GetValue(p.Name, StringComparison.OrdinalIgnoreCase) is JToken value ? value.ToObject(p.ParameterType)
                    : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                var result = info.Invoke(target, args);
                // A Task<T> has its Result read by reflection. A plain Task leaves result null,
                // which is written as JSON null.
                if (result is Task task)
                {
                    await task;
                    result = info.ReturnType.IsGenericType ? info.ReturnType.GetProperty("Result").GetValue(task) : null;
                }
                if (type == typeof(IAccountService) && info.Name.EndsWith("LoginAsync"))
                {
                    trigger.OnInfo();
                }
                await WriteJsonAsync(context, result);
            }
            catch (Exception e) when ((e is TargetInvocationException ? e.InnerException : e) is CustomException ex)
            {
                // The filter catches a CustomException that an awaited task throws directly, as
                // well as one that Invoke wraps in TargetInvocationException on a synchronous
                // throw. Any other exception leaves this handler.
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await WriteJsonAsync(context, new { ex.Code, ex.Message });
            }
        }

        private static async Task WriteJsonAsync(HttpContext context, object value)
        {
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(value));
        }
    }
}
