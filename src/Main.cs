/*------------------------------------------
 * PSCreateDefaultProfile
 *-------------------------------------------*/
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml;
using System.ServiceProcess;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;


namespace PSCreateDefaultProfile
{
    /// <summary>
    /// Reads and writes one INI file through the Win32 private-profile functions; the path is set
    /// in the constructor and can be changed later through FilePath.
    /// </summary>
    internal class IniFile
    {
        string filePath;

        /// <summary>
        /// Fills retVal with at most size characters, including the terminator, and returns the
        /// count copied; when the section, key or file is missing, the default text is returned
        /// instead.
        /// </summary>
        [DllImport("Kernel32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int GetPrivateProfileStringW(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Returns nonzero on success and zero on failure; the result is widened to long in this
        /// declaration.
        /// </summary>
        [DllImport("Kernel32.DLL", EntryPoint = "WritePrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern long WritePrivateProfileStringW(string section, string key, string val, string filePath);

        public IniFile(string filePath)
        {
            this.filePath = filePath;
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Value Name
        public long Write(string section, string key, string value)
        {
            // Write the value in the INI file
            if (!File.Exists(filePath))
            {
                // Creating the missing file with a UTF-16 byte-order mark matters because
                // WritePrivateProfileStringW writes Unicode text only into a file that already
                // starts with that mark; otherwise it creates the file in the ANSI code page.
                StreamWriter sw = new StreamWriter(filePath, false, Encoding.Unicode);
                sw.Close();
            }
            // Failures come back as a zero return value rather than an exception, so callers must
            // check the result.
            return WritePrivateProfileStringW(section, key, value, filePath);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// <PARAM name="Key"></PARAM>
        /// <returns></returns>
        public string Read(string section, string key)
        {
            // The 255-character buffer caps results at 254 characters. A missing file, section or
            // key yields an empty string because the default passed is "".
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileStringW(section, key, "", temp, 255, filePath);
            return temp.ToString();
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

    }

    /// <summary>
    /// Seeds first-run settings: registry DWORD defaults under HKLM, a default lighting profile XML
    /// and an empty default hotkey profile folder. Values and files that already exist are kept.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Base HKLM subkey; SetInitialReg appends subkey names such as "\AdvanceSettings" to it.
        /// </summary>
        public static string gAPP_REG = @"SOFTWARE\OEM\NitroSense";

        /// <summary>
        /// Both profile paths end in a backslash, so folder names are appended directly.
        /// </summary>
        public static string hotkey_profile_path = @"C:\ProgramData\oem\NitroSense\ProfilePool\HotkeyProfilePool\";
        public static string lighting_profile_path = @"C:\ProgramData\OEM\NitroSense\ProfilePool\LightProfilePool\";

        public static uint gAssign_none_index = 6;
        public static ResourceDictionary langRd = null;

        public static string default_content_name = "Default";
        public static string predator_exe_location = "";

        /// <summary>
        /// Set once check_SVC_exist sees the service running; later calls return true without
        /// polling again.
        /// </summary>
        public static bool _svc_exist = false;
        /// <summary>
        /// Set from WMI in Main and left at 0 when the query fails.
        /// </summary>
        public static ulong dgpu_switchable = 0;
        public static ulong LCD_Overdrive_support = 0;

        /// <summary>
        /// One entry per lighting zone. Index i produces the element "LightingEffects" +
        /// ZoneName[i] and reads INI key "Zone" + (i + 1).
        /// </summary>
        public static string[] ZoneName = { "_Zone1", "_Zone2", "_Zone3", "_Zone4" };
        /// <summary>
        /// Source of per-zone default colors for the lighting profile.
        /// </summary>
        public static string NitroSense_HW_support_path_ini = @"C:\ProgramData\oem\NitroSense\HW_Support.ini";

        [STAThread]
        static void Main(string[] args)
        {
            // Any exception that reaches this level ends the run silently, skipping every later
            // step.
            try {
                string systemInfoLang = "en";
                try
                {
                    // Parent culture gives the neutral language, e.g. "de" for "de-DE", which
                    // names the XAML dictionary to load; a missing dictionary throws into the
                    // catch below.
                    langRd = Application.LoadComponent(new Uri("/PSCreateDefaultProfile;component/Lang/" + System.Globalization.CultureInfo.CurrentUICulture.Parent.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    systemInfoLang = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name;

                    // A "Lang" value in the registry overrides the UI culture; if its dictionary
                    // cannot be loaded, the catch falls back to English.
                    RegistryKey key2 = Registry.LocalMachine.OpenSubKey(gAPP_REG, false);
                    if (key2 != null)
                    {
                        var valueGet = key2.GetValue("Lang");
                        key2.Close();
                        if (valueGet != null)
                        {
                            systemInfoLang = valueGet.ToString();
                            langRd = Application.LoadComponent(new Uri("/PSCreateDefaultProfile;component/Lang/" + systemInfoLang + ".xaml", UriKind.Relative)) as ResourceDictionary;
                        }
                    }
                }
                catch {
                    // If the English dictionary also fails to load, this exception goes to the
                    // outer catch, and none of the registry or profile setup runs.
                    langRd = Application.LoadComponent(new Uri("/PSCreateDefaultProfile;component/Lang/" + "en" + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    systemInfoLang = "en";
                }

                predator_exe_location = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Acer\NitroSense\NitroSense.exe";

                // Each call returns 0 when WMI is unavailable or the method fails.
                LCD_Overdrive_support = WMIAlririoGamingFunction("GetGamingProfile", 0x0);
                dgpu_switchable = WMIAlririoGamingFunction("GetGamingMiscSetting", 0x09);

                // SetInitialReg catches its own errors, but an exception in SetLightingInitialXML
                // skips SetInitialXML.
                SetInitialReg();
                SetLightingInitialXML();
                SetInitialXML();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// SetDWORDREG writes a value only when it is absent, so running this again never resets
        /// settings a user has changed.
        /// </summary>
        public static void SetInitialReg()
        {
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "Degree", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "StickyKey", 0);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "WinAndMenuKey", 1);
            SetDWORDREG(gAPP_REG + "\\AdvanceSettings", "Dont_Reminder", 0);
            SetDWORDREG(gAPP_REG + "\\FanControl", "CurrentFanMode", 0);
            SetDWORDREG(gAPP_REG + "\\FanControl", "CPUFanCustomAuto", 1);
            SetDWORDREG(gAPP_REG + "\\FanControl", "GPU1FanCustomAuto", 1);
            SetDWORDREG(gAPP_REG + "\\FanControl", "CPUFanPercentage", 50);
            SetDWORDREG(gAPP_REG + "\\FanControl", "GPU1FanPercentage", 50);
            SetDWORDREG(gAPP_REG + "\\FanControl", "CoolBoostMode", 0);
            SetDWORDREG(gAPP_REG + "\\Overclock", "CurrentCPUMode", 0);
            SetDWORDREG(gAPP_REG + "\\Overclock", "CurrentGPUMode", 0);
            SetDWORDREG(gAPP_REG + "\\Overclock", "CPU_OC_Support", 0);
            SetDWORDREG(gAPP_REG + "\\Overclock", "GPU_OC_Support", 0);
            // Only this value is written directly under the base key rather than a subkey.
            SetDWORDREG(gAPP_REG, "Promotion_Information", 0);
            SetDWORDREG(gAPP_REG + "\\Overclock", "CurrentOperationMode", 1);
        }

        /// <summary>
        /// Only ensures the folder exists; no profile file is written into it.
        /// </summary>
        public static void SetInitialXML()
        {
            if (Directory.Exists(hotkey_profile_path + default_content_name) == false)
            {
                Directory.CreateDirectory(hotkey_profile_path + default_content_name);
            }
        }

        public static void SetLightingInitialXML()
        {
            // An existing Main.xml is left untouched; everything below runs only when it is
            // missing.
            if (File.Exists(lighting_profile_path + default_content_name + "\\Main.xml") == true)
            {
                return;
            }

            if (Directory.Exists(lighting_profile_path + default_content_name) == false)
            {
                Directory.CreateDirectory(lighting_profile_path + default_content_name);
            }

            string defaultHexColor = "#FF0000";
            string defaultSpeedValueString = "5";
            string defaultBrightnessValueString = "5";
            string defaultEnable = "1";

            // The INI file is only read here. If it or a key is missing, the zone colors are
            // written as empty strings.
            IniFile hwSupportIni = new IniFile(NitroSense_HW_support_path_ini);

            XmlDocument xmlDocumentDestination = new XmlDocument();
            xmlDocumentDestination.CreateXmlDeclaration("1.0", "UTF-8", "yes");

            // Resulting layout: ROOT has three children, Key, Pattern and LightingEffects, each
            // holding its own numbered child elements.
            XmlElement rootMainKeyNode = xmlDocumentDestination.CreateElement("ROOT");
            rootMainKeyNode.SetAttribute("name", default_content_name);
            xmlDocumentDestination.AppendChild(rootMainKeyNode);

            XmlElement KeyA = xmlDocumentDestination.CreateElement("Key");
            KeyA.SetAttribute("status", "0");
            KeyA.SetAttribute("brightness", "5");
            rootMainKeyNode.AppendChild(KeyA);

            // Produces Tag0 through Tag126, 127 elements, all with the same default color.
            for (int iTag = 0; iTag < 127; iTag++)
            {
                XmlElement CurrentTag = xmlDocumentDestination.CreateElement("Tag" + iTag.ToString());
                CurrentTag.SetAttribute("color", defaultHexColor);
                KeyA.AppendChild(CurrentTag);
            }

            XmlElement PatternA = xmlDocumentDestination.CreateElement("Pattern");
            PatternA.SetAttribute("selected", "0");
            PatternA.SetAttribute("color", defaultHexColor);
            rootMainKeyNode.AppendChild(PatternA);

            // Produces Pattern0 through Pattern16. Pattern1 and Pattern3 get direction "2", and
            // the other 15 get "0".
            for (int iTag = 0; iTag < 17; iTag++)
            {
                XmlElement CurrentTag = xmlDocumentDestination.CreateElement("Pattern" + iTag.ToString());
                CurrentTag.SetAttribute("speed", defaultSpeedValueString);
                if ((iTag == 1) || (iTag == 3))
                {
                    CurrentTag.SetAttribute("direction", "2");
                }
                else
                {
                    CurrentTag.SetAttribute("direction", "0");
                }
                PatternA.AppendChild(CurrentTag);
            }

            XmlElement LightingEffectsA = xmlDocumentDestination.CreateElement("LightingEffects");
            LightingEffectsA.SetAttribute("brightness", defaultBrightnessValueString);
            rootMainKeyNode.AppendChild(LightingEffectsA);

            // Example: index 0 creates LightingEffects_Zone1, colored from key "Zone1" in section
            // "ZoneDefaultColor".
            for (int iLightingEffectsTag = 0; iLightingEffectsTag < ZoneName.Count(); iLightingEffectsTag++)
            {
                XmlElement LightingEffectsCurrentTag = xmlDocumentDestination.CreateElement("LightingEffects" + ZoneName[iLightingEffectsTag]);
                LightingEffectsCurrentTag.SetAttribute("status", defaultEnable);
                LightingEffectsCurrentTag.SetAttribute("color", hwSupportIni.Read("ZoneDefaultColor", "Zone" + (iLightingEffectsTag + 1)));
                LightingEffectsA.AppendChild(LightingEffectsCurrentTag);
            }

            // The folder was ensured above; Save creates Main.xml, since this point is reached
            // only when it did not exist.
            xmlDocumentDestination.Save(lighting_profile_path + default_content_name + "\\Main.xml");
        }
        

        /// <summary>
        /// Writes a string value only if it does not exist yet. Opens the key for writing, or
        /// creates it when it is absent.
        /// </summary>
        public static void SetStringREG(string key, string value_name, string value)
        {
            try
            {
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(key, true);
                if (rkey == null)
                {
                    rkey = Registry.LocalMachine.CreateSubKey(key);
                }
                // Any existing value is kept, whatever its type.
                if (rkey.GetValue(value_name) == null)
                {
                    rkey.SetValue(value_name, value, RegistryValueKind.String);
                }
                if (rkey != null)
                {
                    rkey.Close();
                    rkey = null;
                }
            }
            catch
            {
                // Reached on any exception, such as lacking write access to HKLM. Falls back to
                // the TsDotNetLib helper only when the service is running and the value is absent,
                // then pauses 50 ms. check_SVC_exist can block for about 40 seconds first.
                if (check_SVC_exist() && !TsDotNetLib.Registry.ValueExistsLM(key, value_name))
                {
                    TsDotNetLib.Registry.SetStringLM(key, value_name, value);
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Same flow as SetStringREG, but for a DWORD value: a value is written only when missing,
        /// with the TsDotNetLib fallback after any exception.
        /// </summary>
        public static void SetDWORDREG(string key, string value_name, uint value)
        {
            try {
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(key, true);
                if (rkey == null) {
                    rkey = Registry.LocalMachine.CreateSubKey(key);
                }
                if (rkey.GetValue(value_name) == null) {
                    rkey.SetValue(value_name, value, RegistryValueKind.DWord);
                }
                if (rkey != null) {
                    rkey.Close();
                    rkey = null;
                }
            }
            catch
            {
                if (check_SVC_exist() && !TsDotNetLib.Registry.ValueExistsLM(key, value_name))
                {
                    TsDotNetLib.Registry.SetValueLM(key, value_name, value);
                    System.Threading.Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Polls the service up to 20 times, 2 seconds apart, so it can wait about 40 seconds. Only
        /// a positive result is cached. Any exception, such as the service not being installed,
        /// returns false at once without further tries.
        /// </summary>
        private static bool check_SVC_exist()
        {
            if (!_svc_exist)
            {
                for (int i = 0; i < 20; i++)
                {
                    // A new controller on each pass makes Status reflect the current state rather
                    // than a cached one.
                    using (ServiceController service = new ServiceController())
                    try
                    {
                        //設定要控制的 Service
                        service.ServiceName = "PSSvc";
                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            _svc_exist = true;
                            return true;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(2 * 1000);
                            continue;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
				return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Connects to root\wmi and calls the named method on each instance of the queried class,
        /// with gmInput set to dataInput. Returns gmOutput as an unsigned 64-bit value, or 0 when
        /// there are no instances or anything throws.
        /// </summary>
        private static ulong WMIAlririoGamingFunction(string function, uint dataInput)
        {
            ulong functionReturn = 0;

            try
            {
                ManagementScope scope = new ManagementScope(@"\root\wmi");
                scope.Connect();
                ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM AlririoGamingFunction");
                ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, objectQuery);

                foreach (ManagementObject queryObj in mos.Get())
                {
                    ManagementBaseObject inParams = queryObj.GetMethodParameters(function);

                    inParams["gmInput"] = dataInput;
                    ManagementBaseObject outParams = queryObj.InvokeMethod(function, inParams, null);
                    // Overwritten on each pass, so with several instances the last one's output is
                    // returned.
                    functionReturn = Convert.ToUInt64(outParams.Properties["gmOutput"].Value);
                }
                mos.Dispose();
            }
            catch (Exception)
            {
              
            }

            return functionReturn;
        }

        /// <summary>
        /// Same query-and-invoke pattern as WMIAlririoGamingFunction, but it queries a different
        /// WMI class. It also returns 0 on any failure.
        /// </summary>
        private static ulong WMIAlririoGetFunction(string function, uint dataInput)
        {
            ulong functionReturn = 0;


            try
            {
                ManagementScope scope = new ManagementScope(@"\root\wmi");
                scope.Connect();
                ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM APGeAction");
                ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, objectQuery);

                foreach (ManagementObject queryObj in mos.Get())
                {
                    ManagementBaseObject inParams = queryObj.GetMethodParameters(function);

                    inParams["gmInput"] = dataInput;
                    ManagementBaseObject outParams = queryObj.InvokeMethod(function, inParams, null);
                    functionReturn = Convert.ToUInt64(outParams.Properties["gmOutput"].Value);
                }
                mos.Dispose();
            }
            catch (Exception)
            {

            }

            return functionReturn;
        }
    }
}
