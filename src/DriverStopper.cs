/*
 * Stops active device drivers whose service name matches a pattern. It re-enumerates devices on
 * each pass, then stops and waits for each match that is not yet stopped. The returned list names
 * the matches found still running in the final pass only.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Threading;

namespace Obmevel.Setup.Actions
{
    public class DriverStopper
    {
        public static List<string> Stop(System.Action<string> logger, Regex regex, int attempts = 5, int delay = 2000)
        {
            var stoppedDrivers = new List<string>();
            var driversList = new List<string>();

            // Runs attempts + 1 passes, since i goes from 0 to attempts inclusive; the default of
            // 5 gives 6 passes.
            for (int i = 0; i <= attempts; i++)
            {
                ServiceController[] scList = ServiceController.GetDevices();
                // Cleared each pass, so if the last pass finds every match stopped, an empty list
                // is returned.
                stoppedDrivers.Clear();

                foreach (var sc in scList)
                {
                    if (sc.Status != ServiceControllerStatus.Stopped && regex.IsMatch(sc.ServiceName))
                    {
                        stoppedDrivers.Add(sc.ServiceName);

                        // Stoping the driver.
                        // Exceptions in this process will be ignored.
                        try
                        {
                            logger(string.Format("TM: Stopping driver {0}", sc.ServiceName));
                            sc.Stop();
                            // Waits delay milliseconds after each stop request; the wait is
                            // skipped if Stop throws.
                            Thread.Sleep(delay);
                        }
                        catch (System.Exception)
                        {
                            logger(string.Format("TM: Error stopping driver {0}", sc.ServiceName));
                        }
                    }

                    // Getting the list of drivers only at the first iteration
                    if (i== 0 && regex.IsMatch(sc.ServiceName))
                        driversList.Add(sc.ServiceName);
                    sc.Dispose();
                }
            }

            return stoppedDrivers;
        }
    }
}
