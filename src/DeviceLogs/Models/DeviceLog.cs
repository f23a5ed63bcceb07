/*
 * Log row model that extends the base log line with a string Id.
 */
using MViewer.Классы.Журнал.Лог_MViewer;

namespace MViewer.DeviceLogs.Models
{
    public class DeviceLog : Строка_лога
    {
        public string Id { get; set; }

        public DeviceLog() : base()
        {

        }
    }    
}
