using System;

namespace OWINServer
{
    /// <summary>
    /// 本地 Web 服务的事件：登录成功后触发 infoEvent
    /// </summary>
    public class OWINTriggerEvent
    {
        public event EventHandler infoEvent;

        internal void OnInfo()
        {
            infoEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
