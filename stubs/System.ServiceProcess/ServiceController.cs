// Stand-in for the Windows service control manager, used off Windows where Mono's
// ServiceController.GetDevices() is not implemented. Only what DriverStopper calls is here.
// The machine's device drivers live in the environment variable DEVICE_DRIVERS, as
// "name=Status" pairs joined by ';', e.g. "obmflt=Running;obmusb=StartPending;disk=Running".
using System.Collections.Generic;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused
    }

    public class ServiceController : IDisposable
    {
        private const string Variable = "DEVICE_DRIVERS";

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status { get { return ReadDrivers()[ServiceName]; } }

        public static ServiceController[] GetDevices()
        {
            return ReadDrivers().Keys.Select(name => new ServiceController { ServiceName = name }).ToArray();
        }

        /// <summary>
        /// A driver that is starting or stopping can't accept the control, as with the real SCM.
        /// </summary>
        public void Stop()
        {
            var drivers = ReadDrivers();
            var status = drivers[ServiceName];
            if (status == ServiceControllerStatus.StartPending || status == ServiceControllerStatus.StopPending)
                throw new InvalidOperationException("Cannot stop " + ServiceName + " while it is " + status);
            drivers[ServiceName] = ServiceControllerStatus.Stopped;
            Environment.SetEnvironmentVariable(Variable,
                string.Join(";", drivers.Select(d => d.Key + "=" + d.Value)));
        }

        /// <summary>
        /// The stand-in holds no service handle, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }

        private static Dictionary<string, ServiceControllerStatus> ReadDrivers()
        {
            var drivers = new Dictionary<string, ServiceControllerStatus>();
            foreach (var pair in (Environment.GetEnvironmentVariable(Variable) ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split('=');
                drivers[parts[0].Trim()] = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), parts[1].Trim());
            }
            return drivers;
        }
    }
}
