// Stand-in for the TsDotNetLib helper library, which no package registry serves. The real
// library writes HKEY_LOCAL_MACHINE values on the program's behalf; this one does the work
// itself through Microsoft.Win32.Registry.LocalMachine, and holds only the members the program calls.
using Microsoft.Win32;

namespace TsDotNetLib
{
    public static class Registry
    {
        public static bool ValueExistsLM(string key, string valueName)
        {
            using (RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, false))
            {
                return rkey != null && rkey.GetValue(valueName) != null;
            }
        }

        public static string GetStringLM(string key, string valueName)
        {
            using (RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key, false))
            {
                return rkey == null ? null : rkey.GetValue(valueName) as string;
            }
        }

        public static void SetStringLM(string key, string valueName, string value)
        {
            using (RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
            {
                rkey.SetValue(valueName, value, RegistryValueKind.String);
            }
        }

        public static void SetValueLM(string key, string valueName, uint value)
        {
            using (RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key))
            {
                rkey.SetValue(valueName, unchecked((int)value), RegistryValueKind.DWord);
            }
        }
    }
}
