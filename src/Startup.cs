/*
 * Main loads a language resource dictionary and turns away guest and domain-guest accounts with a
 * localized message. For any other user, it builds a Default profile under the roaming ProfilePool
 * folder, but only when that folder is missing. It picks a module flag by matching the registry
 * model name against ini sections, then creates the folder and Main.xml through newMainXML.
 * CreateAssignHotkey fills the five red slots in the document and in the group1 registry key, and
 * the macro files are written. setRegeditKey then mirrors the groups and light settings into
 * registry values. langRd and Group_content_name are static state that Main sets before it calls
 * the builders.
 */
using TsDotNetLib;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Globalization;
using System.Reflection;
using System.IO.Packaging;
using System.Windows;

namespace PSCreateDefaultProfile
{
    /// <summary>
    /// Every field and method here is static, so Main's language load is shared by all later calls
    /// and must come first.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Null until Main loads it; group naming and CreateAssignHotkey index into it, so calling
        /// them earlier throws.
        /// </summary>
        public static ResourceDictionary langRd = null;
        /// <summary>
        /// Used as the profile folder name, the root name attribute of Main.xml and the value
        /// written as currentProfileName.
        /// </summary>
        private static string Default_content_name = "Default";
        /// <summary>
        /// Main replaces this with the localized MUI_Group text; newMainXML appends 1 to 3, e.g.
        /// Group gives Group1, Group2 and Group3.
        /// </summary>
        private static string Group_content_name = "Group";
        /// <summary>
        /// If PROGRAMDATA is unset, the variable is null and concatenation keeps only the literal
        /// tail, giving a relative path.
        /// </summary>
        private static string ProgramData_path = System.Environment.GetEnvironmentVariable("PROGRAMDATA") + "\\OEM\\PredatorSense";
        /// <summary>
        /// Ini section names searched in order by Main; only a match in the Viper section changes
        /// the module flag.
        /// </summary>
        private static string[] module_name_list = new string[] { "Viper" };
        /// <summary>
        /// IsDomainGuest calls this twice: first with a null buffer to learn the needed size in
        /// ReturnLength, then with a buffer of that size.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool GetTokenInformation(
                IntPtr TokenHandle,
                TOKEN_INFORMATION_CLASS TokenInformationClass,
                IntPtr TokenInformation,
                uint TokenInformationLength,
                out uint ReturnLength);
        /// <summary>
        /// Reached only through the wrapper ConvertSidToStringSid, which turns the returned native
        /// string into a managed string.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "ConvertSidToStringSid", SetLastError = true)]
        extern static bool externConvertSidToStringSid(IntPtr lpSid, ref IntPtr lpStringSid);
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Sizes only the marshaled Groups array; IsDomainGuest reads the real count from the
        /// buffer and steps through entries by pointer.
        /// </summary>
        private const int ANYSIZE_ARRAY = 100;
        /// <summary>
        /// Result of the model lookup in Main; it stays Other unless a Viper model matches, and
        /// CreateAssignHotkey picks its key layout from it.
        /// </summary>
        enum PREDATOR_MODULE
        {
            Other = 0x001,
            Viper = 0x002,
        }
        /// <summary>
        /// One entry of the native group array; its marshaled size is the step IsDomainGuest uses
        /// to move to the next entry.
        /// </summary>
        private struct SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }

        /// <summary>
        /// Used only with Marshal.OffsetOf to find where the entries start after the count field;
        /// alignment padding is part of that offset, e.g. 8 rather than 4 in a 64-bit process.
        /// </summary>
        private struct TOKEN_GROUPS
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 GroupCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ANYSIZE_ARRAY)]
            public SID_AND_ATTRIBUTES[] Groups;
        };
        /// <summary>
        /// Values count up from TokenUser = 1, so TokenGroups is 2; TokenGroups is the only member
        /// passed in this class.
        /// </summary>
        private enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId,
            TokenGroupsAndPrivileges,
            TokenSessionReference,
            TokenSandBoxInert,
            TokenAuditPolicy,
            TokenOrigin
        }

        /// <summary>
        /// Reads the current token's groups and returns true at the first SID that starts with
        /// S-1-5-21 and ends with -514, false otherwise; it is evaluated afresh on each read.
        /// </summary>
        public static bool IsDomainGuest
        {
            get
            {
                // Sets the principal policy for this app domain; the scan below reads the token
                // handle directly.
                AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    uint dwLength = 0;
                    // Sizing call: with no buffer it only reports the number of bytes required in
                    // dwLength.
                    GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenGroups, IntPtr.Zero, dwLength, out dwLength);
                    // Released with FreeHGlobal before either return below.
                    IntPtr thisGroup = Marshal.AllocHGlobal((int)dwLength);
                    bool bResult = GetTokenInformation(identity.Token, TOKEN_INFORMATION_CLASS.TokenGroups, thisGroup, dwLength, out dwLength);
                    if (bResult)
                    {
                        // The buffer begins with the group count as a 32-bit value.
                        uint ItemCount = (uint)Marshal.ReadInt32(thisGroup);
                        // Address of the first entry, at the marshaled offset of Groups within
                        // TOKEN_GROUPS.
                        IntPtr pItem = (IntPtr)(thisGroup.ToInt64() + Marshal.OffsetOf(typeof(TOKEN_GROUPS), "Groups").ToInt64());
                        for (uint i = 0; i < ItemCount; i++)
                        {
                            // Copies one entry out; item.Sid still points into thisGroup, so it is
                            // converted to text before the buffer is released.
                            SID_AND_ATTRIBUTES item = (SID_AND_ATTRIBUTES)Marshal.PtrToStructure(pItem, typeof(SID_AND_ATTRIBUTES));
                            String strSid = ConvertSidToStringSid(ref item.Sid);
                            // Both tests must hold: S-1-5-21-...-514 matches, while
                            // S-1-5-21-...-513 or the same suffix under another prefix does not.
                            if (strSid.EndsWith("-514") && strSid.StartsWith("S-1-5-21"))
                            {
                                Marshal.FreeHGlobal(thisGroup);
                                return true;
                            }
                            else
                            {
                                // Advance by one entry's marshaled size to reach the next group.
                                pItem = (IntPtr)(pItem.ToInt64() + Marshal.SizeOf(typeof(SID_AND_ATTRIBUTES)));
                            }
                        }
                    }
                    Marshal.FreeHGlobal(thisGroup);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the SID as text, or an empty string when the native conversion fails, so a
        /// failed entry simply fails the prefix and suffix tests.
        /// </summary>
        private static string ConvertSidToStringSid(ref IntPtr Sid)
        {
            String strSid = "";
            IntPtr ptrSid = IntPtr.Zero;
            if (externConvertSidToStringSid(Sid, ref ptrSid))
            {
                strSid = Marshal.PtrToStringAnsi(ptrSid);
            }
            Marshal.FreeHGlobal(ptrSid);
            return strSid;
        }

        /// <summary>
        /// True when the current Windows identity is in the built-in Guest role; Main tests this
        /// first, and the || skips IsDomainGuest when it is true.
        /// </summary>
        public static bool IsGuest()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                if (principal.IsInRole(WindowsBuiltInRole.Guest))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marked STA for WPF, which it uses for resource loading and MessageBox. The method opens
        /// no window: a guest sees one message box, and for anyone else the profile is built
        /// silently before Main returns.
        /// </summary>
        [System.STAThread]
        public static void Main(string[] args)
        {
            string lang = "en";
            try
            {
                // The parent culture gives the neutral name, e.g. fr-FR gives fr and loads
                // Lang/fr.xaml; a missing dictionary throws and falls to the English fallback.
                langRd = Application.LoadComponent(new System.Uri("/PSCreateDefaultProfile;component/Lang/" + CultureInfo.CurrentUICulture.Parent.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
                lang = CultureInfo.CurrentUICulture.Parent.Name;
                // A Lang value under this key overrides the culture, e.g. Lang = de loads
                // Lang/de.xaml; the key is opened read-only.
                Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\PredatorSense", false);
                if (RK != null)
                {
                    var LangValue = RK.GetValue("Lang");
                    RK.Close();
                    if (LangValue != null)
                    {
                        lang = LangValue.ToString();
                        string resourceLocater = "/PSCreateDefaultProfile;component/Lang/" + lang + ".xaml";
                        // If this load throws, the catch replaces the culture dictionary already
                        // loaded with English.
                        langRd = Application.LoadComponent(new System.Uri(resourceLocater, UriKind.Relative)) as ResourceDictionary;
                    }
                }
            }
            catch
            {
                // English fallback; if this load also fails, the exception leaves Main uncaught.
                langRd = Application.LoadComponent(new System.Uri("/PSCreateDefaultProfile;component/Lang/en.xaml", UriKind.Relative)) as ResourceDictionary;
                lang = "en";
            }

            // Must run before newMainXML, which names the groups from it; it sits outside any try,
            // so a dictionary without MUI_Group ends Main here.
            Group_content_name = langRd["MUI_Group"].ToString();
            // Guests and domain guests get a message and no profile is built.
            if (IsGuest() == true || IsDomainGuest == true)
            {
                // Used when Product_Name is absent or the registry read fails; the empty catch
                // keeps this default.
                string Product_Name = "PredatorSense";
                try
                {
                    Microsoft.Win32.RegistryKey RK = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OEM\PredatorSense", false);
                    if (RK != null)
                    {
                        var ProductValue = RK.GetValue("Product_Name");
                        if (ProductValue != null)
                        {
                            Product_Name = ProductValue.ToString();
                        }
                        RK.Close();
                    }
                }
                catch
                {
                }
                // The localized text carries a %ProductName% placeholder, replaced here by the
                // same name shown as the caption.
                MessageBox.Show(langRd["MUI_MSG_Guest"].ToString().Replace("%ProductName%", Product_Name), Product_Name, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // First() throws when the assembly has no GuidAttribute, ending Main before any
            // profile work.
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);
            var guidValue = ((GuidAttribute)attributes.First()).Value;
            // Any exception below ends the run without a message, and removes a Default folder
            // that this run created, so the next run builds the profile again.
            string created_path = null;
            try
            {
                // Stays Other unless a Viper model name matches below.
                PREDATOR_MODULE Module_flag = PREDATOR_MODULE.Other;
                // Root of all profiles in the user's roaming AppData; the trailing separator lets
                // folder names be appended directly.
                string main_path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\PredatorSense\\ProfilePool\\";
                // The build runs only when the Default folder is absent, so an existing profile is
                // never rebuilt or changed.
                if (!Directory.Exists(main_path + Default_content_name))
                {
                    int module_num = 0;
                    string module_name = string.Empty;
                    // Without Model_Name_1st, an empty model name or the ini file, no section is
                    // searched and the module stays Other.
                    if (TsDotNetLib.Registry.ValueExistsLM(@"SOFTWARE\OEM\PredatorSense", "Model_Name_1st"))
                    {
                        string model_name = TsDotNetLib.Registry.GetStringLM(@"SOFTWARE\OEM\PredatorSense", "Model_Name_1st");
                        if ((model_name != "") && File.Exists(ProgramData_path + "\\PredatorSense.ini"))
                        {
                            for (int i = 0; i < module_name_list.Length; i++)
                            {
                                // Count gives how many ModelNameN keys the section has. A missing
                                // or non-numeric Count gives 0, so the section matches nothing.
                                int.TryParse(IniReadValue(module_name_list[i], "Count", ProgramData_path + "\\PredatorSense.ini"), out module_num);
                                // Each ModelNameN is matched as a case-insensitive substring of
                                // the model name, e.g. model Model-X1 with ModelName1 = model-x
                                // matches. Empty entries are skipped, since an empty string would
                                // match any name.
                                for (int j = 1; j <= module_num; j++)
                                {
                                    string model_name_tem = IniReadValue(module_name_list[i], "ModelName" + j, ProgramData_path + "\\PredatorSense.ini");
                                    if (model_name.ToLower().IndexOf(model_name_tem.ToLower()) != -1 && model_name_tem != "")
                                    {
                                        // A match ends the inner loop; only a match in the Viper
                                        // section sets the flag.
                                        if (module_name_list[i] == "Viper")
                                        {
                                            Module_flag = PREDATOR_MODULE.Viper;
                                            break;
                                        }
                                        else
                                            break;
                                    }
                                }
                                // Stop searching sections once the flag is set; otherwise try the
                                // next section.
                                if (Module_flag == PREDATOR_MODULE.Other)
                                    continue;
                                else
                                    break;
                            }
                        }
                    }
                    // The folder is created before the profile files. If a later step throws, the
                    // catch below removes it again.
                    Directory.CreateDirectory(main_path + Default_content_name);
                    // Set only after the create succeeds, so the catch deletes a folder only when
                    // this run made it.
                    created_path = main_path + Default_content_name;
                    // Holds the macro files written below, which save into it.
                    Directory.CreateDirectory(main_path + Default_content_name + "\\MacroKeyPool");
                    // Writes Main.xml with three five-slot groups; it swallows its own errors, so
                    // a failed write surfaces at the Load below.
                    newMainXML(main_path + Default_content_name, Default_content_name);
                    XmlDocument main_xml = new XmlDocument();
                    // With no resolver, external DTDs and entities are not fetched while loading.
                    main_xml.XmlResolver = null;
                    main_xml.Load(main_path + Default_content_name + "\\Main.xml");
                    // All fifteen KEY elements of the three groups; CreateAssignHotkey changes
                    // only those named r1 to r5.
                    XmlNodeList KEY_Node_List = main_xml.SelectNodes("//KEY");
                    // Fills the red slots in this document and writes the same values under the
                    // group1 registry key.
                    CreateAssignHotkey(Module_flag, ref KEY_Node_List, main_path);
                    // Saved back so the filled slot attributes persist in the file.
                    main_xml.Save(main_path + Default_content_name + "\\Main.xml");
                    // Written for every module; its path is what r4 (Viper) or r5 (Other) points
                    // to.
                    newMacro_Game_Bar(main_path + Default_content_name + "\\MacroKeyPool");
                    if (Module_flag == PREDATOR_MODULE.Viper)
                    {
                        // Only Viper gets this macro, matching its r5 slot.
                        newMacro_Win_D(main_path + Default_content_name + "\\MacroKeyPool");
                    }
                    // Passes the ProfilePool root; setRegeditKey appends the Default folder name
                    // itself.
                    setRegeditKey(main_path);
                }
            }
            catch (Exception)
            {
                // Null means the folder already existed or was never created, so nothing is
                // removed; otherwise it is deleted recursively.
                if (created_path != null)
                {
                    Directory.Delete(created_path, true);
                }
                return;
            }
        }

        /// <summary>
        /// Builds the document: a ROOT named filename, the groups red, purple and orange with five
        /// KEY slots each (r1 to r5, p1 to p5, o1 to o5), four light switches set to 1 and four
        /// colors. It also writes each group's name to its groupN registry key. All exceptions are
        /// swallowed.
        /// </summary>
        public static void newMainXML(string path, string filename)
        {
            try
            {
                if (!File.Exists(path))
                {
                    XmlDocument save_doc = new XmlDocument();
                    save_doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                    XmlElement root = save_doc.CreateElement("ROOT");
                    root.SetAttribute("name", filename);
                    save_doc.AppendChild(root);
                    XmlElement element_red = save_doc.CreateElement("red"); 
                    // The same group name goes to the group1 registry key, so the registry and the
                    // XML start in agreement.
                    element_red.SetAttribute("name", Group_content_name + "1");
                    Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "groupName", Group_content_name + "1");
                    root.AppendChild(element_red);
                    for (int i = 1; i <= 5; i++)
                    {
                        XmlElement sub_key = save_doc.CreateElement("KEY");
                        sub_key.SetAttribute("name", "r" + i);
                        // Placeholder attributes that CreateAssignHotkey fills for the red slots;
                        // the purple and orange slots keep them unfilled.
                        sub_key.SetAttribute("userDefineName", null);
                        sub_key.SetAttribute("type", null);
                        sub_key.SetAttribute("path", null);
                        element_red.AppendChild(sub_key);
                    }

                    XmlElement element_purple = save_doc.CreateElement("purple");
                    element_purple.SetAttribute("name", Group_content_name + "2");
                    Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group2", "groupName", Group_content_name + "2");
                    root.AppendChild(element_purple);
                    for (int i = 1; i <= 5; i++)
                    {
                        XmlElement sub_key = save_doc.CreateElement("KEY");
                        sub_key.SetAttribute("name", "p" + i);
                        sub_key.SetAttribute("userDefineName", null);
                        sub_key.SetAttribute("type", null);
                        sub_key.SetAttribute("path", null);
                        element_purple.AppendChild(sub_key);
                    }
                    XmlElement element_org = save_doc.CreateElement("orange");
                    element_org.SetAttribute("name", Group_content_name + "3");
                    Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group3", "groupName", Group_content_name + "3");
                    root.AppendChild(element_org);
                    for (int i = 1; i <= 5; i++)
                    {
                        XmlElement sub_key = save_doc.CreateElement("KEY");
                        sub_key.SetAttribute("name", "o" + i);
                        sub_key.SetAttribute("userDefineName", null);
                        sub_key.SetAttribute("type", null);
                        sub_key.SetAttribute("path", null);
                        element_org.AppendChild(sub_key);
                    }

                    // Four light switches, all 1; setRegeditKey writes the same value for light1
                    // to light4.
                    XmlElement light = save_doc.CreateElement("light");
                    light.SetAttribute("light1", "1");
                    light.SetAttribute("light2", "1");
                    light.SetAttribute("light3", "1");
                    light.SetAttribute("light4", "1");
                    root.AppendChild(light);
                    // These colors must match, in order, the ones setRegeditKey writes to
                    // current_color1 to current_color4.
                    XmlElement LightColor = save_doc.CreateElement("LightColor");
                    LightColor.SetAttribute("current_color1", "#FF0000");
                    LightColor.SetAttribute("current_color2", "#0000FF");
                    LightColor.SetAttribute("current_color3", "#00FF00");
                    LightColor.SetAttribute("current_color4", "#FFFFFF");
                    root.AppendChild(LightColor);
                    // Saved as Main.xml inside path, the file Main loads next.
                    save_doc.Save(path + "\\Main.xml");
                }
                else
                {
                    return;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a macro file, Cortana Search.xml, with a DATA header typed macro and a KEY list
        /// of steps. The first key goes down, then the second goes down and up, then the first goes
        /// up, with a delay entry of 200 between each pair of steps. Exceptions propagate to the
        /// caller.
        /// </summary>
        public static void newMacro_Cortana_Search(string save_path)
        {
            XmlDocument save_doc = new XmlDocument();
            save_doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            XmlElement root = save_doc.CreateElement("ROOT");
            root.SetAttribute("name", "");
            save_doc.AppendChild(root);
            XmlElement element_macro = save_doc.CreateElement("DATA");
            element_macro.SetAttribute("name", "");
            element_macro.SetAttribute("type", "macro");
            root.AppendChild(element_macro);
            XmlElement element_key = save_doc.CreateElement("KEY");
            root.AppendChild(element_key);
            XmlElement element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "down");
            element_keyvalue.InnerText = "0x5b";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "delay");
            element_keyvalue.InnerText = "200";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "down");
            element_keyvalue.InnerText = "0x51";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "delay");
            element_keyvalue.InnerText = "200";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "up");
            element_keyvalue.InnerText = "0x51";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "delay");
            element_keyvalue.InnerText = "200";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "up");
            element_keyvalue.InnerText = "0x5b";
            element_key.AppendChild(element_keyvalue);
            save_doc.Save(save_path + "\\Cortana Search.xml");
        }

        /// <summary>
        /// Same layout as the other macros but with no delays: two key-downs, then the key-ups in
        /// reverse order, so the first key is held around the second. Unlike newMacro_Win_D, an
        /// exception here propagates, and in Main that removes the new folder.
        /// </summary>
        public static void newMacro_Game_Bar(string save_path)
        {
            XmlDocument save_doc = new XmlDocument();
            save_doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            XmlElement root = save_doc.CreateElement("ROOT");
            root.SetAttribute("name", "");
            save_doc.AppendChild(root);
            XmlElement element_macro = save_doc.CreateElement("DATA");
            element_macro.SetAttribute("name", "");
            element_macro.SetAttribute("type", "macro");
            root.AppendChild(element_macro);
            XmlElement element_key = save_doc.CreateElement("KEY");
            root.AppendChild(element_key);
            XmlElement element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "down");
            element_keyvalue.InnerText = "0x5b";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "down");
            element_keyvalue.InnerText = "0x47";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "up");
            element_keyvalue.InnerText = "0x47";
            element_key.AppendChild(element_keyvalue);
            element_keyvalue = save_doc.CreateElement("KEYVALUE");
            element_keyvalue.SetAttribute("state", "up");
            element_keyvalue.InnerText = "0x5b";
            element_key.AppendChild(element_keyvalue);
            save_doc.Save(save_path + "\\Game Bar.xml");
        }
        /// <summary>
        /// Same four-step pattern as newMacro_Game_Bar with a different second key, saved as Win +
        /// D.xml; errors are swallowed and do not undo the profile.
        /// </summary>
        public static void newMacro_Win_D(string save_path)
        {
            try
            {
                XmlDocument save_doc = new XmlDocument();
                save_doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
                XmlElement root = save_doc.CreateElement("ROOT");
                root.SetAttribute("name", "");
                save_doc.AppendChild(root);
                XmlElement element_macro = save_doc.CreateElement("DATA");
                element_macro.SetAttribute("name", "");
                element_macro.SetAttribute("type", "macro");
                root.AppendChild(element_macro);
                XmlElement element_key = save_doc.CreateElement("KEY");
                root.AppendChild(element_key);
                XmlElement element_keyvalue = save_doc.CreateElement("KEYVALUE");
                element_keyvalue.SetAttribute("state", "down");
                element_keyvalue.InnerText = "0x5b";
                element_key.AppendChild(element_keyvalue);
                element_keyvalue = save_doc.CreateElement("KEYVALUE");
                element_keyvalue.SetAttribute("state", "down");
                element_keyvalue.InnerText = "0x44";
                element_key.AppendChild(element_keyvalue);
                element_keyvalue = save_doc.CreateElement("KEYVALUE");
                element_keyvalue.SetAttribute("state", "up");
                element_keyvalue.InnerText = "0x44";
                element_key.AppendChild(element_keyvalue);
                element_keyvalue = save_doc.CreateElement("KEYVALUE");
                element_keyvalue.SetAttribute("state", "up");
                element_keyvalue.InnerText = "0x5b";
                element_key.AppendChild(element_keyvalue);
                save_doc.Save(save_path + "\\Win + D.xml");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs only when path plus Default holds Main.xml. It clears the registry mirrors for
        /// groups 2 and 3, sets the four lights and colors, creates missing recent colors, and then
        /// marks Default as current. Errors are swallowed.
        /// </summary>
        public static void setRegeditKey(string path)
        {
            try
            {
                if (File.Exists(path + "\\" + Default_content_name + "\\Main.xml"))
                {
                    // Groups 2 and 3 get empty nameN, typeN and N values for slots 1 to 5, e.g. i
                    // = 2 and j = 3 writes name3, type3 and 3 under group2; group1 keeps what
                    // CreateAssignHotkey wrote.
                    for (int i = 2; i <= 3; i++)
                    {
                        for (int j = 1; j <= 5; j++)
                        {
                            Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group" + i, "name" + j, "");
                            Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group" + i, "type" + j, "");
                            // The empty string plus j gives the bare number as the value name, the
                            // same names CreateAssignHotkey uses for slot paths.
                            Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group" + i, "" + j, "");
                        }
                    }

                    for (int i = 1; i <= 4; i++)
                    {
                        string color_str = "";
                        // Written as an unsigned value 1; the chain below picks the color for
                        // index i.
                        Registry.SetValueLM(@"SOFTWARE\OEM\PredatorSense\light_setting", "light" + i, 1u);
                        if (i == 1)
                        {
                            color_str = "#FF0000";
                        }
                        else if (i == 2)
                        {
                            color_str = "#0000FF";
                        }
                        else if (i == 3)
                        {
                            color_str = "#00FF00";
                        }
                        else if (i == 4)
                        {
                            color_str = "#FFFFFF";
                        }
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\light_setting", "current_color" + i, color_str);
                    }
                    // recent_color1 to recent_color10 values that already exist are kept; only
                    // missing ones are created, empty.
                    for (int i = 1; i <= 10; i++)
                    {
                        if (!Registry.ValueExistsLM(@"SOFTWARE\OEM\PredatorSense\light_setting", "recent_color" + i))
                        {
                            Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\light_setting", "recent_color" + i, "");
                        }
                    }
                    // Default becomes currentProfileName only if every write above finished
                    // without throwing.
                    if (File.Exists(path + "\\" + Default_content_name + "\\Main.xml"))
                    {
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense", "currentProfileName", Default_content_name);

                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Fills the five red slots (r1 to r5) in the loaded nodes and writes three values per slot
        /// under group1: nameN, typeN and N. Names and types come from langRd, so Main's language
        /// load must come first. The Viper layout is Sticky, Fan, audio mode, Game Bar, Win + D;
        /// any other module gets GPU, Sticky, Fan, audio mode, Game Bar.
        /// </summary>
        private static void CreateAssignHotkey(PREDATOR_MODULE module_flag, ref XmlNodeList _nodelist, string main_path)
        {
            if (module_flag == PREDATOR_MODULE.Viper)
            {
                foreach (XmlNode node in _nodelist)
                {
                    XmlElement element_node = (XmlElement)node;
                    if (element_node.GetAttribute("name").Equals("r1"))
                    {
                        // Built-in action slot: the path holds a keyword, here disSKey, rather
                        // than a file path, and the type is the localized assign-key label.
                        element_node.SetAttribute("userDefineName", langRd["SET_Sticky"].ToString());
                        element_node.SetAttribute("type", langRd["ASSIGN_key"].ToString());
                        element_node.SetAttribute("path", "disSKey");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name1", langRd["SET_Sticky"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type1", langRd["ASSIGN_key"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "1", "disSKey");
                    }

                    if (element_node.GetAttribute("name").Equals("r2"))
                    {
                        element_node.SetAttribute("userDefineName", langRd["SET_Fan"].ToString());
                        element_node.SetAttribute("type", langRd["ASSIGN_key"].ToString());
                        element_node.SetAttribute("path", "Fan");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name2", langRd["SET_Fan"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type2", langRd["ASSIGN_key"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "2", "Fan");
                    }

                    if (element_node.GetAttribute("name").Equals("r3"))
                    {
                        element_node.SetAttribute("userDefineName", langRd["SET_AUDIOMODE"].ToString());
                        element_node.SetAttribute("type", langRd["ASSIGN_key"].ToString());
                        element_node.SetAttribute("path", "Media");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name3", langRd["SET_AUDIOMODE"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type3", langRd["ASSIGN_key"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "3", "Media");
                    }
                    if (element_node.GetAttribute("name").Equals("r4"))
                    {
                        // Macro slot: the display name is fixed text, the type is the localized
                        // macro tab label, and the path points into MacroKeyPool.
                        element_node.SetAttribute("userDefineName", "Game Bar");
                        element_node.SetAttribute("type", langRd["KUI_TAB_MACRO"].ToString());
                        element_node.SetAttribute("path", main_path + Default_content_name + "\\MacroKeyPool" + "\\" + "Game Bar");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name4", "Game Bar");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type4", langRd["KUI_TAB_MACRO"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "4", (main_path + Default_content_name + "\\MacroKeyPool" + "\\" + "Game Bar"));
                    }
                    if (element_node.GetAttribute("name").Equals("r5"))
                    {
                        element_node.SetAttribute("userDefineName", "Win + D");
                        element_node.SetAttribute("type", langRd["KUI_TAB_MACRO"].ToString());
                        element_node.SetAttribute("path", main_path + Default_content_name + "\\MacroKeyPool" + "\\" + "Win + D");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name5", "Win + D");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type5", langRd["KUI_TAB_MACRO"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "5", (main_path + Default_content_name + "\\MacroKeyPool" + "\\" + "Win + D"));
                    }
                }
            }
            else
            {
                // The other layout puts GPU at r1 and moves Sticky, Fan and audio mode down one
                // slot; r5 gets Game Bar, and no slot uses Win + D.
                foreach (XmlNode node in _nodelist)
                {
                    XmlElement element_node = (XmlElement)node;
                    if (element_node.GetAttribute("name").Equals("r1"))
                    {
                        element_node.SetAttribute("userDefineName", langRd["SET_GPU"].ToString());
                        element_node.SetAttribute("type", langRd["ASSIGN_key"].ToString());
                        element_node.SetAttribute("path", "GPU");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name1", langRd["SET_GPU"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type1", langRd["ASSIGN_key"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "1", "GPU");
                    }
                    if (element_node.GetAttribute("name").Equals("r2"))
                    {
                        element_node.SetAttribute("userDefineName", langRd["SET_Sticky"].ToString());
                        element_node.SetAttribute("type", langRd["ASSIGN_key"].ToString());
                        element_node.SetAttribute("path", "disSKey");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name2", langRd["SET_Sticky"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type2", langRd["ASSIGN_key"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "2", "disSKey");
                    }

                    if (element_node.GetAttribute("name").Equals("r3"))
                    {
                        element_node.SetAttribute("userDefineName", langRd["SET_Fan"].ToString());
                        element_node.SetAttribute("type", langRd["ASSIGN_key"].ToString());
                        element_node.SetAttribute("path", "Fan");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name3", langRd["SET_Fan"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type3", langRd["ASSIGN_key"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "3", "Fan");
                    }

                    if (element_node.GetAttribute("name").Equals("r4"))
                    {
                        element_node.SetAttribute("userDefineName", langRd["SET_AUDIOMODE"].ToString());
                        element_node.SetAttribute("type", langRd["ASSIGN_key"].ToString());
                        element_node.SetAttribute("path", "Media");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name4", langRd["SET_AUDIOMODE"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type4", langRd["ASSIGN_key"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "4", "Media");
                    }
                    if (element_node.GetAttribute("name").Equals("r5"))
                    {
                        element_node.SetAttribute("userDefineName", "Game Bar");
                        element_node.SetAttribute("type", langRd["KUI_TAB_MACRO"].ToString());
                        element_node.SetAttribute("path", main_path + Default_content_name + "\\MacroKeyPool" + "\\" + "Game Bar");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "name5", "Game Bar");
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "type5", langRd["KUI_TAB_MACRO"].ToString());
                        Registry.SetStringLM(@"SOFTWARE\OEM\PredatorSense\group1", "5", (main_path + Default_content_name + "\\MacroKeyPool" + "\\" + "Game Bar"));
                    }
                }
            }
        }

        /// <summary>
        /// Unicode variant; reads one key of an ini section into a buffer supplied by the caller.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// Returns the value, or an empty string when the section, key or file is missing because
        /// the default passed is empty; with a 255-character buffer, longer values are cut to 254
        /// characters.
        /// </summary>
        public static string IniReadValue(string Section, string Key , string inipath)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, inipath);
            return temp.ToString();
        }

    }
}
