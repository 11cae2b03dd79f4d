/*
 * Keeps the printer's settings in a hashtable of KRSetting objects. Each key is also the name of a
 * registry subkey under HKEY_LOCAL_MACHINE\Printers\<m_strRegKey>\Settings, and that subkey stores
 * the data in a value named Value. The constructor fills the map with Load, and if any key cannot
 * be read it writes a full set of defaults with LoadDefaults and loads again. Update changes only
 * the map, while UpdateAndSave changes the map and then writes the registry. Speed,
 * PresenterLoopLength, PresenterMode and PresenterTimeout are stored in the registry in a
 * converted form, so Load unpacks what UpdateAndSave and SetPresenterRegKey pack.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Zebra.KR;
using Zebra.KR.Exceptions;
using Microsoft.Win32;

namespace Zebra.KR
{
    public class KRSettings : IKRSettings
    {

        // These are the default values stored in the registry
        // not to be confused with the default values used at print time.
        public enum PageModeValue
        {
            Continuous,
            VariableLength,
            MarkSensing
        }

        public enum CutModeValue
        {
            None,
            EveryPage,
            EndOfDocument
        }

        public enum PresenterModeValue
        {
            Eject,
            Retract
        }

        public enum ClearPresenterValue
        {
            Disable,
            Enable
        }

        public enum ContextWidthValue
        {
            /// <summary>
            /// Each width member's number is the same as its millimetre count, so the default
            /// ContextWidth of "80" matches Width80mm.
            /// </summary>
            Width58mm = 58,
            Width60mm = 60,
            Width80mm = 80,
            Width82mm = 82,
        }

        /// <summary>
        /// These strings serve as both hashtable keys and registry subkey names, so renaming one
        /// breaks the link to existing registry data.
        /// </summary>
        public static readonly string CutMode = "CutMode";
        public static readonly string PageMode = "PageMode";
        public static readonly string ContextHeight = "ContextHeight";
        public static readonly string Darkness = "Darkness";
        public static readonly string PartialCutWidth = "PartialCutWidth";
        public static readonly string EjectLength = "EjectLength";
        public static readonly string TopMargin = "TopMargin";
        public static readonly string BottomMargin = "BottomMargin";
        public static readonly string ClearPresenter = "ClearPresenter";
        public static readonly string ContextWidth = "ContextWidth";
        /// <summary>
        /// These four names are numeric strings. They are used like the named ones, and so are the
        /// literal keys "6" and "7" found elsewhere in the code.
        /// </summary>
        public static readonly string Speed = "8";
        public static readonly string PresenterLoopLength = "9";
        public static readonly string PresenterTimeout = "45";
        public static readonly string PresenterLengthAddition = "47";
        /// <summary>
        /// PresenterMode has no subkey of its own. Its value is packed into the PresenterTimeout
        /// subkey, and Load creates it only while reading that subkey.
        /// </summary>
        public static readonly string PresenterMode = "PresenterMode";

        // Map to hold all settings...
        private Hashtable m_settings = new Hashtable();

        private const string m_strName = "TTP Device";
        /// <summary>
        /// The printer key sits under HKEY_LOCAL_MACHINE\Printers. Port and the Settings subtree
        /// both hang off it.
        /// </summary>
        private const string m_strRegKey = "Ticket Printer TTP 2030";

        // constructor
        public KRSettings()
        {
            // LoadDefaults rewrites every setting, not just the missing ones. A single unreadable
            // key resets them all.
            if (!Load())
                LoadDefaults();
        }

        private string GetDefaultPort()
        {
            string port = "";
            RegistryKey parentKey = null;

            try
            {
                // A missing printer key leaves port as "". If the key exists but has no Port
                // value, GetValue returns null and ToString throws past the finally.
                parentKey = Registry.LocalMachine.OpenSubKey("Printers\\" + m_strRegKey, false);
                if (null != parentKey)
                {
                    port = parentKey.GetValue("Port").ToString();
                }
            }
            finally
            {
                if (null != parentKey)
                    parentKey.Close();
            }
            return port;
        }

        // ***************************************************************
        private string CleanString(string str)
        {
            //Clean up the string
            string cleanStr = "";
            // Copies characters up to the first one that encodes to a 0 byte. "AB\0C" gives "AB",
            // and null or empty input gives "".
            if (null != str && str.Length > 0)
            {
                // ASCII encoding turns non-ASCII characters into '?', not 0, so only a real NUL
                // character ends the copy.
                byte[] byteData = System.Text.Encoding.ASCII.GetBytes(str.ToCharArray());
                char[] charData = str.ToCharArray();
                for (int i = 0; i <= byteData.Length - 1; i++)
                {
                    if (byteData[i] == 0x00)
                    {
                        break;
                    }
                    cleanStr += charData[i];
                }
            }
            return cleanStr;
        }

        // ***************************************************************
        private int GetPrimaryPulseTime(int speed, int darkness)
        {
            double time;

            double a = -8.971133838569401e-05;
            double b = 8.284815628866603e-06;
            double c = 5.301221332078352e-05;
            double d = -1.2905074453851221e-06;
            double e = -2.0772087117514322e-07;
            double f = 5.361529323106191e-09;

            // Works out the reciprocal of a polynomial in speed and darkness + 1, cut to an int.
            // For speed 150 and darkness 9 the sum is about 0.0025418, which gives 393.
            time = 0.0;
            time = time + a;
            time = time + b * (darkness + 1);
            time = time + c * speed;
            time = time + d * speed * (darkness + 1);
            time = time + e * speed * speed;
            time = time + f * (speed * speed) * (darkness + 1);

            time = 1 / time;

            return (int)time;
        }

        // ***************************************************************
        private int GetSecondaryPulseTime(int speed)
        {
            // Three speed bands. Up to 86 gives 150, 87 to 114 gives 130, and above that gives
            // 120. For example, speed 107 gives 130.
            if (speed <= 86)
                return 150;
            else if (speed <= 114)
                return 130;
            else
                return 120;
        }

        #region Get Reg Key Use Flush Key
        //*****************************************************************
        private bool GetRegFlushKey()
        {
            bool result = false;
            int iRegKeyFlush = 74565;
            RegistryKey parentKey = null;
            try
            {
                // OpenSubKey returns null for a missing key, which reads as false.
                // The initial 74565 is always overwritten or never returned.
                parentKey = Registry.LocalMachine.OpenSubKey("Printers\\" + m_strRegKey + "\\Settings\\" + "RegKeyFlush", false);
                if (null != parentKey)
                {
                    // The value is read as text and parsed, so any non-zero number reads as true.
                    // A missing Value throws, because ToString is called on null.
                    iRegKeyFlush = Convert.ToInt32(parentKey.GetValue("Value").ToString());
                    result = Convert.ToBoolean(iRegKeyFlush);
                }
            }
            finally
            {
                if (null != parentKey)
                    parentKey.Close();
            }
            return result;
        }
        #endregion

        //*****************************************************************
        #region Set Reg Key Use Flush Key
        private bool SetRegFlushKey(bool use)
        {
            bool ret = false;
            RegistryKey parentKey = null;
            try
            {
                // If the subkey is missing, OpenSubKey returns null and SetValue throws. The
                // exception is rethrown to the UseRegFlushKey setter.
                parentKey = Registry.LocalMachine.OpenSubKey("Printers\\" + m_strRegKey + "\\Settings\\" + "RegKeyFlush", true);
                // Stored as an integer, the form that GetRegFlushKey and Load read.
                parentKey.SetValue("Value", Convert.ToInt32(use));
                // True only when use is true and the value read back is non-zero. Writing false
                // always returns false.
                ret = use & Convert.ToBoolean(parentKey.GetValue("Value"));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (null != parentKey)
                {
                    parentKey.Close();
                }
            }
            return ret;
        }
        #endregion
        // Read only method to return the Version.
        //*****************************************************************
        #region Version
        public Version Version()
        {
            // Returns a fixed version with build 0x200 (512). It does not depend on any setting or
            // the registry.
            return new Version(0, 3, 0x200, 3);
        }
        #endregion

        // Methods for the IKRSettings Interface
        //*****************************************************************
        #region GetSetting
        // Return the specified Key
        public IKRSetting GetSetting(String key)
        {
            IKRSetting tempSetting = null;
            KRSetting tempTTPSetting = null;

            // An unknown key throws UnknownSettingException.
            if (m_settings.ContainsKey(key) == true)
            {
                tempSetting = (KRSetting)m_settings[key];
                // Returns a new KRSetting built from the stored entry's name and value, not the
                // object held in the map.
                tempTTPSetting = new KRSetting(this, tempSetting.Setting(), tempSetting.Value());
            }
            else
            {
                throw new UnknownSettingException("Unknown setting!");
            }

            return tempTTPSetting;
        }
        #endregion

        //*****************************************************************
        #region GetSettings
        //Get all settings keys.
        public ArrayList GetSettings()
        {
            ArrayList rsvp = null;      // result set variable pattern
            // An empty map gives null, not an empty list. Hashtable gives no guaranteed key order.
            if (m_settings.Count > 0)
            {
                rsvp = new ArrayList(m_settings.Keys);
            }
            return rsvp;
        }
        #endregion

        // ***************************************************************
        // ***************************************************************
        #region DefaultPort
        public String DefaultPort
        {
            get
            {
                // Reads the registry on every get. Nothing is cached.
                return GetDefaultPort();
            }
        }
        #endregion

        // ***************************************************************
        // ***************************************************************
        #region UseRegFlushKey
        public bool UseRegFlushKey
        {
            get
            {
                // Each get and set goes straight to the registry and does not change the map. The
                // setter drops SetRegFlushKey's result, but its exceptions still reach the caller.
                return GetRegFlushKey();
            }
            set
            {
                SetRegFlushKey(value);
            }
        }
        #endregion

        // ***************************************************************
        // ***************************************************************
        //Methods for the IKRSettings Interface
        #region UpdateAndSave
        public void UpdateAndSave(String setting, String value)
        {
            // Update's the settings map
            Update(setting, value);

            // check for key
            if (m_settings.ContainsKey(setting) == true)
            {
                // Setup defaults for speed n darkness at print time...
                if (setting.CompareTo(Darkness) == 0)
                {
                    // Darkness is also copied into setting "7", in both the map and the registry.
                    // This needs Load to have added "7", or the cast gives null and SetValue
                    // throws.
                    KRSetting primaryPulseTimeSetting = (KRSetting)m_settings["7"];
                    primaryPulseTimeSetting.SetValue(value);
                    SetRegKey(primaryPulseTimeSetting.Setting(), primaryPulseTimeSetting.Value());
                    SetRegKey(setting, value);
                }
                else if (setting.CompareTo(Speed) == 0)
                {
                    // The map keeps the raw speed but the registry gets its band index. For
                    // example, 100 is stored as 16, and after a reload the map shows 107, the top
                    // of that band. A non-numeric value throws here after Update has already
                    // changed the map.
                    int maxPrintSpeed = GetMaxPrintSpeed(Convert.ToInt32(value));
                    SetRegKey(setting, Convert.ToString(maxPrintSpeed));
                }
                else if (setting.CompareTo(PresenterLoopLength) == 0)
                {
                    // Integer division by 32. For example, 420 is stored as 13, and a reload gives
                    // back 416.
                    int presentLoopLength = GetPresentLoopLength(Convert.ToInt32(value));
                    SetRegKey(setting, Convert.ToString(presentLoopLength));
                }
                else if (setting.CompareTo(PresenterMode) == 0 || setting.CompareTo(PresenterTimeout) == 0)
                {
                    // Mode and timeout share one registry value, so a change to either rewrites
                    // the combined value from both map entries.
                    SetPresenterRegKey();
                }
                else
                {
                    SetRegKey(setting, value);
                }
            }
            else
            {
                throw new UnknownSettingException("Setting [" + setting + "] doesnt exist!");
            }
        }
        #endregion
        //*****************************************************************
        #region UpdateAndSave / int
        public void UpdateAndSave(String setting, int value)
        {
            // Update's the settings map
            Update(setting, Convert.ToString(value));
            // check for key

            if (m_settings.ContainsKey(setting) == true)
            {
                // Setup defaults for speed n darkness at print time...
                if (setting.CompareTo(Darkness) == 0)
                {
                    // Same steps as the string overload. The int is turned into text for the map
                    // and registry, and used as-is for the speed and loop-length conversions.
                    KRSetting primaryPulseTimeSetting = (KRSetting)m_settings["7"];
                    primaryPulseTimeSetting.SetValue(Convert.ToString(value));
                    SetRegKey(primaryPulseTimeSetting.Setting(), primaryPulseTimeSetting.Value());
                    SetRegKey(setting, Convert.ToString(value));
                }
                else if (setting.CompareTo(Speed) == 0)
                {
                    int maxPrintSpeed = GetMaxPrintSpeed(value);
                    SetRegKey(setting, Convert.ToString(maxPrintSpeed));
                }
                else if (setting.CompareTo(PresenterLoopLength) == 0)
                {
                    int presentLoopLength = GetPresentLoopLength(value);
                    SetRegKey(setting, Convert.ToString(presentLoopLength));
                }
                else if (setting.CompareTo(PresenterMode) == 0 || setting.CompareTo(PresenterTimeout) == 0)
                {
                    SetPresenterRegKey();
                }
                else
                {
                    SetRegKey(setting, Convert.ToString(value));
                }
            }
            else
            {
                throw new UnknownSettingException("Setting [" + setting + "] doesnt exist!");
            }
        }
        #endregion
        //*****************************************************************
        #region Update
        public void Update(String setting, String value)
        {
            // Changes only the map. The registry is unchanged until UpdateAndSave writes it.
            if (m_settings.ContainsKey(setting) == true)
            {
                KRSetting tempSetting = (KRSetting)m_settings[setting];
                tempSetting.SetValue(value);
            }
            else
            {
                throw new UnknownSettingException("Setting [" + setting + "] doesnt exist!");
            }
        }
        #endregion

        // ***************************************************************
        // ***************************************************************
        private bool SetPresenterRegKey()
        {
            // Registry value = mode * 100 + timeout / 10, from the map, which keeps the mode and the
            // timeout themselves. Mode 1 with timeout 300 stores 130, and timeouts below 10 store
            // as 0.
            int iTempValue = Convert.ToInt32(((KRSetting)m_settings[PresenterMode]).Value()) * 100
                + Convert.ToInt32(((KRSetting)m_settings[PresenterTimeout]).Value()) / 10;

            // The packed number is written as text under the PresenterTimeout subkey.
            return SetRegKey(PresenterTimeout, iTempValue.ToString());
        }

        // ***************************************************************
        // ***************************************************************
        private int GetPresentLoopLength(int presentLoopLength)
        {
            // Truncates, so anything from 416 to 447 stores as 13.
            return presentLoopLength / 32;
        }

        // ***************************************************************
        // ***************************************************************
        private int GetMaxPrintSpeed(int speedValue)
        {
            // 1
            if (speedValue <= 47)
                return 1;
            // 2
            if (speedValue == 48)
                return 2;
            // 3
            if (speedValue == 49)
                return 3;
            // 4
            if (speedValue == 50)
                return 4;
            // 5
            if (speedValue == 51)
                return 5;
            // 6
            if (speedValue == 52)
                return 6;
            // 7
            if (speedValue == 53)
                return 7;
            // 8
            if (speedValue >= 54 && speedValue <= 55)
                return 8;
            // 9
            if (speedValue >= 56 && speedValue <= 57)
                return 9;
            // 10
            if (speedValue >= 58 && speedValue <= 61)
                return 10;
            // 11
            if (speedValue >= 62 && speedValue <= 65)
                return 11;
            // 12
            if (speedValue >= 66 && speedValue <= 70)
                return 12;
            // 13
            if (speedValue >= 71 && speedValue <= 77)
                return 13;
            // The bands are contiguous and cover all integers, so every speed maps to exactly one
            // index from 1 to 19. Zero and negative values fall into band 1.
            if (speedValue >= 78 && speedValue <= 86)
                return 14;
            // 15
            if (speedValue >= 87 && speedValue <= 96)
                return 15;
            // 16
            if (speedValue >= 97 && speedValue <= 107)
                return 16;
            // 17
            if (speedValue >= 108 && speedValue <= 123)
                return 17;
            // 18
            if (speedValue >= 124 && speedValue <= 136)
                return 18;
            // Speeds of 137 and up all give 19, both through this test and the final return.
            // GetPrintSpeed maps each index back to its band's upper bound, for example 60 to 10
            // and back to 61.
            if (speedValue >= 137 && speedValue < 150)
                return 19;

            return 19;
        }

        #region Load
        //*****************************************************************
        public bool Load()
        {

            bool retVal = false;

            // Clearing first is required. Hashtable.Add throws on a key that is already there, so
            // reloading into a filled map would fail.
            m_settings.Clear();

            // && short-circuits. The first key that cannot be read stops the load and leaves the
            // map partly filled. The PresenterTimeout entry also adds PresenterMode, and the Speed
            // entry adds "6".
            retVal = (addSettingToMap(PageMode) &&
                addSettingToMap(CutMode) &&
                addSettingToMap(ContextWidth) &&
                addSettingToMap(ContextHeight) &&
                addSettingToMap(Darkness) &&
                addSettingToMap(EjectLength) &&
                addSettingToMap(PartialCutWidth) &&
                addSettingToMap(TopMargin) &&
                addSettingToMap(BottomMargin) &&
                addSettingToMap(ClearPresenter) &&
                addSettingToMap("RegKeyFlush") &&
                addSettingToMap("7") &&
                addSettingToMap(Speed) &&
                addSettingToMap(PresenterLoopLength) &&
                addSettingToMap(PresenterTimeout) &&
                addSettingToMap(PresenterLengthAddition)
                );

            return retVal;
        }
        #endregion
        //*****************************************************************
        #region LoadDefaults
        public bool LoadDefaults()
        {
            RegistryKey parentKey = null;
            try
            {
                // CreateSubKey opens the printer key, or creates it if it is missing, before the
                // base values are written.
                parentKey = Registry.LocalMachine.CreateSubKey("Printers\\" + m_strRegKey);
                parentKey.SetValue("Port", "LPT1:");
                parentKey.SetValue("Driver", "TTP2000.dll");
                parentKey.SetValue("High Quality", "203");
                parentKey.SetValue("Color", "Monochrome");
            }
            catch
            {
                // If the base key cannot be written, the call returns false without touching the
                // Settings subtree.
                return false;
            }
            finally
            {
                if (null != parentKey)
                    parentKey.Close();
            }

            // Each later SetRegKey runs only while every earlier one has succeeded, because &&
            // short-circuits.
            bool retVal = SetRegKey(PageMode, "1");
            retVal = retVal && SetRegKey(CutMode, "1");
            retVal = retVal && SetRegKey(PartialCutWidth, "0");
            retVal = retVal && SetRegKey(Darkness, "9");
            retVal = retVal && SetRegKey(EjectLength, "50");
            retVal = retVal && SetRegKey(TopMargin, "10");
            retVal = retVal && SetRegKey(BottomMargin, "0");
            retVal = retVal && SetRegKey(ContextWidth, "80");
            retVal = retVal && SetRegKey(ContextHeight, "150");
            retVal = retVal && SetRegKey(ClearPresenter, "0");
            retVal = retVal && SetRegKey("RegKeyFlush", "1");
            retVal = retVal && SetRegKey("7", "9");
            // These defaults are in registry form. Speed index 19 loads as 150, and
            // PresenterLoopLength 13 loads as 416.
            retVal = retVal && SetRegKey(Speed, "19");
            retVal = retVal && SetRegKey(PresenterLoopLength, "13");
            // 0 unpacks to PresenterMode 0 with a timeout of 0.
            retVal = retVal && SetRegKey(PresenterTimeout, "0");
            retVal = retVal && SetRegKey(PresenterLengthAddition, "0");

            // only call load if all SetReg calls return true
            if (retVal)
                retVal = Load();

            return retVal;
        }
        #endregion

        // ***************************************************************
        #region SetRegKey
        private bool SetRegKey(String keyName, String value)
        {
            // CreateSubKey is outside the try, so a failure there throws instead of returning
            // false. The subkey is created if it is missing.
            RegistryKey parentKey = Registry.LocalMachine.CreateSubKey("Printers\\" + m_strRegKey + "\\Settings\\" + keyName);
            try
            {
                parentKey.SetValue("Value", value);
            }
            catch
            {
                return false;
            }
            finally
            {
                parentKey.Close();
            }

            return true;
        }
        #endregion

        // ***************************************************************
        #region addSettingToMap
        private bool addSettingToMap(String keyName)
        {
            int iRetVal = 0;
            bool retval = false;

            // A subkey that cannot be read as an int returns false, and Load's chain stops there.
            if (Zebra.KR.Common.Registry.GetIntEx(Zebra.KR.Common.Registry.RootKey.HKEY_LOCAL_MACHINE, "Printers\\" + m_strRegKey
                + "\\Settings\\" + keyName, "Value", ref iRetVal) == true)
            {
                if (keyName.CompareTo(Speed) == 0)
                {
                    // Converts the stored index 1–19 back to a raw speed. The secondary pulse time
                    // ("6") follows from the speed.
                    int tempPrintSpeed = GetPrintSpeed(iRetVal);
                    // Turns the stored band index back into a raw speed. Key "6" is then derived
                    // from that speed, so for example index 16 gives 107, and "6" gets 130.
                    m_settings.Add(keyName, new KRSetting(this, keyName, tempPrintSpeed.ToString()));
                    m_settings.Add("6", new KRSetting(this, "6", GetSecondaryPulseTime(tempPrintSpeed).ToString()));
                }
                else if (keyName.CompareTo(PresenterLoopLength) == 0)
                {
                    int tempPresentLoopLength = iRetVal * 32;
                    m_settings.Add(keyName, new KRSetting(this, keyName, tempPresentLoopLength.ToString()));
                }
                else if (keyName.CompareTo(PresenterTimeout) == 0)
                {
                    // The hundreds digit is the mode, so a stored 130 gives mode 1.
                    int tempPresentMode = iRetVal / 100;
                    m_settings.Add(PresenterMode, new KRSetting(this, keyName, tempPresentMode.ToString()));

                    int tempPresentValue;
                    // A value of 100 or more loses 100 and is multiplied by 10, so 130 gives a
                    // timeout of 300. Below 100 it is only multiplied by 10, so 45 gives 450.
                    if (iRetVal >= 100)
                    {
                        tempPresentValue = (iRetVal - 100) * 10;
                        m_settings.Add(keyName, new KRSetting(this, keyName, tempPresentValue.ToString()));
                    }
                    else
                    {
                        tempPresentValue = (iRetVal * 10);
                        m_settings.Add(keyName, new KRSetting(this, keyName, tempPresentValue.ToString()));
                    }
                }
                else
                {
                    // Every other setting is stored in the map as the decimal text of the registry
                    // integer.
                    m_settings.Add(keyName, new KRSetting(this, keyName, iRetVal.ToString()));
                }

                retval = true;
            }
            return retval;
        }
        #endregion

        // ***************************************************************
        private int GetPrintSpeed(int printSpeed)
        {
            int returnValue = 150;

            // The inverse of GetMaxPrintSpeed, returning each band's upper bound. Any index
            // outside 1 to 19 gives 150.
            switch (printSpeed)
            {
                case 1: returnValue = 47; break;
                case 2: returnValue = 48; break;
                case 3: returnValue = 49; break;
                case 4: returnValue = 50; break;
                case 5: returnValue = 51; break;
                case 6: returnValue = 52; break;
                case 7: returnValue = 53; break;
                case 8: returnValue = 55; break;
                case 9: returnValue = 57; break;
                case 10: returnValue = 61; break;
                case 11: returnValue = 65; break;
                case 12: returnValue = 70; break;
                case 13: returnValue = 77; break;
                case 14: returnValue = 86; break;
                case 15: returnValue = 96; break;
                case 16: returnValue = 107; break;
                case 17: returnValue = 123; break;
                case 18: returnValue = 136; break;
                case 19: returnValue = 150; break;
                default: returnValue = 150; break;
            }

            return returnValue;
        }

        // ***************************************************************
        #region setValueInRegistry
        private bool setValueInRegistry(String keyName)
        {
            // Writes the map's current text straight to the registry, without the conversions
            // UpdateAndSave applies. A key that is not in the map gives null here, and the Value
            // call throws.
            KRSetting tempSetting = (KRSetting)m_settings[keyName];

            return Zebra.KR.Common.Registry.SetValue(Zebra.KR.Common.Registry.RootKey.HKEY_LOCAL_MACHINE, "Printers\\" + m_strRegKey
                + "\\Settings\\" + keyName, "Value", tempSetting.Value());
        }
        #endregion
        // ***************************************************************
        public String[] GetPorts()
        {
            int PortCount = 0;
            String values = "";
            RegistryKey Rk = Registry.LocalMachine;
            // Opened read-only. A missing Ports key leaves values empty.
            RegistryKey oRk = Rk.OpenSubKey("Printers\\Ports");
            if (null != oRk)
            {
                PortCount = oRk.ValueCount;
                // Convert.ToBoolean is true for any non-zero count, so a key with no values is
                // skipped.
                if (Convert.ToBoolean(PortCount))
                {
                    String[] names = oRk.GetValueNames();
                    foreach (String Vals in names)
                    {
                        // Every port value is turned into text and joined with commas. A value
                        // that itself contains a comma gets split into separate entries by the
                        // later Split.
                        values += oRk.GetValue(Vals).ToString() + ",";
                    }
                    //Remove extraneous comma at EOL...
                    values = values.Remove(values.Length - 1, 1);
                }
                oRk.Close();
            }
            // Splitting an empty string gives a one-element array holding "", so a missing or
            // empty Ports key returns that, not an empty array.
            return values.Split(',');
        }
    }
    // ***************************************************************
}
