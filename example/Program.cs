using System;
using System.Text.RegularExpressions;

using Microsoft.Deployment.WindowsInstaller;
using Obmevel.Setup.Actions;

namespace Obmevel.Setup.Example
{
    /// <summary>
    /// Does what a deferred custom action does with the helpers; the first argument plays the
    /// installer's custom action data, e.g. "DRIVERS=^obm".
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            var data = new CustomActionData(args[0]);
            var pattern = data.GetStringProperty("DRIVERS");
            // An empty pattern would match every driver on the machine.
            if (pattern.Length == 0)
            {
                Console.WriteLine("DRIVERS is empty");
                return 1;
            }

            var left = DriverStopper.Stop(Console.WriteLine, new Regex(pattern));
            foreach (var driver in left)
                Console.WriteLine("Left running: " + driver);
            return left.Count == 0 ? 0 : 1;
        }
    }
}
