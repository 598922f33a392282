using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using Obmevel.Setup.Actions;
using Xunit;

namespace Obmevel.Setup.Actions.Tests
{
    public class DriverStopperTests
    {
        [Fact]
        public void StopStopsMatchingDriversAndReturnsThoseLeftRunning()
        {
            Environment.SetEnvironmentVariable("DEVICE_DRIVERS", "obmflt=Running;obmusb=StartPending;obmold=Stopped;disk=Running");
            var log = new List<string>();

            var left = DriverStopper.Stop(log.Add, new Regex("^obm"), 1, 0);

            // Only drivers still running after the attempt are returned.
            Assert.Equal(new[] { "obmusb" }, left);
            Assert.Single(log, "TM: Stopping driver obmflt");
            // obmusb stays StartPending and fails to stop; its error is expected exactly twice.
            Assert.Equal(2, log.Count(line => line == "TM: Error stopping driver obmusb"));
            // Drivers already stopped or not matching the pattern must produce no log lines.
            Assert.DoesNotContain(log, line => line.Contains("obmold") || line.Contains("disk"));
            var status = ServiceController.GetDevices().ToDictionary(sc => sc.ServiceName, sc => sc.Status);
            Assert.Equal(ServiceControllerStatus.Stopped, status["obmflt"]);
            Assert.Equal(ServiceControllerStatus.Running, status["disk"]);
        }
    }
}
