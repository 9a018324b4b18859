// Stand-in for the Windows Service Control Manager, built in place of System.ServiceProcess
// where the OS is not Windows (Mono implements ServiceController only on Windows).
// It lists the services named in STUB_SERVICES, read at each call, e.g.
// STUB_SERVICES="ThemlerApache=Running;ThemlerMySql=Stopped".
using System;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        public string ServiceName { get; private set; }

        /// <summary>
        /// Fixed from STUB_SERVICES here; the real class queries the Service Control Manager.
        /// </summary>
        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            var services = Environment.GetEnvironmentVariable("STUB_SERVICES") ?? "";
            return services.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Split('='))
                .Select(p => new ServiceController
                {
                    ServiceName = p[0],
                    Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), p[1])
                })
                .ToArray();
        }
    }
}
