/*
 * Reads values from a custom action data bag and falls back to a default when the key is absent. A
 * boolean is true only when its stored text is exactly "1", so "true" or "01" read as false.
 */
using System.ServiceProcess;
using System.Security.Principal;

using Microsoft.Deployment.WindowsInstaller;

namespace Obmevel.Setup.Actions
{
    public static class CustomActionDataExtension
    {
        public static string GetStringProperty(this CustomActionData data, string key, string def = "")
        {
            if (!data.ContainsKey(key))
                return def;
            return data[key];
        }

        public static bool GetBoolProperty(this CustomActionData data, string key, bool def = false)
        {
            if (!data.ContainsKey(key))
                return def;
            return (data[key] == "1");
        }

        /// <summary>
        /// Null tells a missing key apart from an explicit false.
        /// </summary>
        public static bool? GetBoolPropertyOrNull(this CustomActionData data, string key)
        {
            if (!data.ContainsKey(key))
                return null;
            return (data[key] == "1");
        }
    }
}
