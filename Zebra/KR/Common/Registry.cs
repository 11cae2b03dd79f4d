using System;
using System.Collections;
using Microsoft.Win32;
namespace Zebra.KR.Common
{
    /// <summary>
    /// Utility class for manipulating Registry entries.
    /// RegitstryKeys are identified by a rootKey and a subKey
    /// they also have a name (similar to filenames).
    /// Root keys have the following definition, based on the C++ home key value
    /// 
    /// RootKey definitions
    /// Base key                     Reference
    /// HKEY_CLASSES_ROOT            RootKey.HKEY_CLASS_ROOT
    /// HKEY_CURRENT_USER            RootKey.HKEY_CURRENT_USER
    /// HKEY_LOCAL_MACHINE           RootKey.HKEY_LOCAL_MACHINE
    /// HKEY_USERS                   RootKey.HKEY_USERS 
    /// </summary>
    internal class Registry
    {
        /// <summary>
        /// _NOT_USED nor defined in the Win32 API
        /// but required for our purpose (C# requires an enum to be
        /// initialized to 0 in Marshalling).
        /// </summary>
        public const int NOT_USED = 0;
        /// <summary>
        /// Unicode nul terminated string _"Reg formatted type_"
        /// </summary>
        public const int REG_SZ = 1;
        /// <summary>
        /// 32-bit number.
        /// </summary>
        public const int REG_DWORD = 4;

        /// <summary>
        /// Successful return
        /// </summary>
        public const Int64 ERROR_SUCCESS = 0;

        /// <summary>
        /// Defines a list of rootkeys as defined in the C++ Win32 API
        /// </summary>
        public enum RootKey
        {
            /// <summary>
            /// The values are the predefined Win32 root handle constants. They exceed int range, so
            /// unchecked is needed to store them in an int-based enum.
            /// </summary>
            HKEY_CLASS_ROOT = unchecked((int) 0x80000000),
            HKEY_CURRENT_USER = unchecked((int) 0x80000001),
            HKEY_LOCAL_MACHINE = unchecked((int) 0x80000002),
            HKEY_USERS = unchecked((int) 0x80000003),
        }

        /// <summary>
        /// Defines the list of access rights for the functions that
        /// manipulate the registry (see the C++ Win32 API to see how it
        /// is used).
        /// </summary>
        public enum AccessRights
        {
            KEY_QUERY_VALUE = 0x0001,
            KEY_SET_VALUE = 0x0002,
            KEY_CREATE_SUB_KEY = 0x0004,
            KEY_ENUMERATE_SUB_KEYS = 0x0008,
            KEY_NOTIFY = 0x0010,
            KEY_CREATE_LINK = 0x0020,
            KEY_ALL_ACCESS = 0x003f,
        }

        // Disable their default constructor
        private Registry()
        {
        }

        /// <summary>
        /// Gets a string value from the Registry
        /// based on the rootkey, its name and the name of the value we want to retrieve.
        /// </summary>
        /// <param name="enuRootKey">The root key (see RootKey)</param>
        /// <param name="strKeyName">The name of the key (the file by analogy)</param>
        /// <param name="strValueName">The name of the value we are looking for (the content of the file by analogy)</param>
        /// <returns></returns>
        public static string GetString(RootKey enuRootKey, string strKeyName, string strValueName)
        {
            // A missing key or value gives an empty string, never null.
            string strRetVal = "";
            string strTemp = GetValue(enuRootKey, strKeyName, strValueName);
            if (strTemp != null)
            {
                strRetVal = strTemp;
            }
            return strRetVal;
        }
        /// <summary>
        /// Returns false on any exception instead of throwing. In that case strRetVal keeps
        /// whatever the caller passed in.
        /// </summary>
        public static bool GetStringEx(RootKey enuRootKey, string strKeyName, string strValueName, ref string strRetVal)
        {
            bool bRetVal = true;
            try
            {
                strRetVal = Registry.GetString(enuRootKey, strKeyName, strValueName);
            }
            catch
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Gets a Int (32-bit number) from the Registry.
        /// </summary>
        /// <param name="rootKey">The root key (see RootKey)</param>
        /// <param name="keyName">The name of the key (the file)</param>
        /// <param name="valueName">The name of the value we are interested in (the file's content)</param>
        /// <returns>The numerical value found in the registry</returns>
        public static int GetInt(RootKey rootKey, string keyName, string valueName)
        {
            // A missing key throws, and text that is not an integer makes int.Parse throw. Zero is
            // returned only when zero is stored.
            int iRetVal = 0; 
            string valueString = GetValue(rootKey, keyName, valueName); 
            if (valueString != null)
            {
                iRetVal = int.Parse(valueString);
            }
            else
            {
                throw new Exception("Error retrieving value");
            }
            return iRetVal;
        }
        /// <summary>
        /// Same contract as GetStringEx. iRetVal is untouched when false is returned.
        /// </summary>
        public static bool GetIntEx(RootKey enuRootKey, string strKeyName, string strValueName, ref int iRetVal)
        {
            bool bRetVal = true;
            try
            {
                iRetVal = Registry.GetInt(enuRootKey, strKeyName, strValueName);
            }
            catch
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Gets the value as a string from a given RootKey, its name and the value name.
        /// </summary>
        /// <param name="rootKey">The root key (see RootKey)</param>
        /// <param name="keyName">The name of the key (the file)</param>
        /// <param name="valueName">The name of the value we are interested in (the file's content)</param>
        /// <returns></returns>
        private static string GetValue(RootKey rootKey, String keyName, String valueName)
        {
            string strRetVal = null;
            RegistryKey registryKey = Registry.getRegKey(rootKey);
            // The key is opened read-only. OpenSubKey returns null when the key does not exist,
            // and this method then returns null.
            registryKey = registryKey.OpenSubKey(keyName);
            if (registryKey != null)
            {
                // RegistryKey.GetValue returns null when the value name is absent, and this
                // method then returns null.
                object strValue = registryKey.GetValue(valueName); 
                registryKey.Close();
                // A REG_DWORD value comes back as its decimal text here, which is why GetInt can
                // parse the result.
                if (strValue != null)
                    strRetVal = strValue.ToString();
            }
            return strRetVal;
        }

        /// <summary>
        /// Gets the RegistryKey based on the rootKey.
        /// </summary>
        /// <param name="rootKey">Registry entry we want</param>
        /// <returns>a RegistryKry based on the root key( or null if not retrievable)</returns>
        public static RegistryKey getRegKey(Registry.RootKey rootKey)
        {
            // Values outside the four defined roots map to null.
            RegistryKey regKey;
            switch (rootKey)
            {
                case RootKey.HKEY_CLASS_ROOT:
                    regKey = Microsoft.Win32.Registry.ClassesRoot;
                    break;
                case RootKey.HKEY_CURRENT_USER:
                    regKey = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case RootKey.HKEY_LOCAL_MACHINE:
                    regKey = Microsoft.Win32.Registry.LocalMachine;
                    break;
                case RootKey.HKEY_USERS:
                    regKey = Microsoft.Win32.Registry.Users;
                    break;
                default:
                    regKey = null;
                    break;
            }
            return regKey;
        }

        /// <summary>
        /// Sets a value as a string in the Registry.
        /// </summary>
        /// <param name="rootKey">The root key (see RootKey)</param>
        /// <param name="strKeyName">The name of the key (the file)</param>
        /// <param name="strValueName">The name of the value we are interested in (the file's content)</param>
        /// <param name="strValue">The string value to write to the specified registry entry</param>
        /// <returns>returns true if the value was set sucessfully.</returns>
        public static bool SetValue(Registry.RootKey rootKey, string strKeyName, string strValueName, string strValue)
        {
            // Every failure, including a missing subkey, is reported only as false because the
            // exception is swallowed. The subkey is never created here.
            bool bRetVal = false;
            int strValueSize = strValue.Length;
            RegistryKey rKey = getRegKey(rootKey);
            RegistryKey regKey = null;
            try
            {

                if (rKey != null)
                {
                    // Opened writable. A missing subkey gives null, so the next line throws and
                    // lands in the catch.
                    regKey = rKey.OpenSubKey(strKeyName, true);
                    regKey.SetValue(strValueName, strValue, Microsoft.Win32.RegistryValueKind.String); 
                    // Flush forces the write out before true is reported.
                    regKey.Flush();
                    bRetVal = true;
                }
            }
            catch (Exception)
            {
                //Intentionally eat this exception and just return false
            }
            finally
            {
                // The subkey and the root key object are closed on every path, success or failure.
                if (regKey != null)
                    regKey.Close();
                rKey.Close();
            }
            return bRetVal;
        }

        /// <summary>
        /// Class that simply allows us to define a HashTable that is static within the class,
        /// and used to return a string dependant on the integer error.
        /// </summary>
        public class WinApi
        {
            /// <summary>
            /// Simply returns a string fromt he defined list of registry error codes.
            /// </summary>
            /// <param name="Error">An int holding the error value</param>
            /// <returns>(string) Registry error constant</returns>
            public static string ErrorDescription(int iError)
            {
                // The table is rebuilt on each call. A code not listed gives a null entry, and
                // ToString on it throws.
                Hashtable errors = new Hashtable();
                errors.Add(5, "ACCESS_DENIED");
                errors.Add(53, "BAD_NETPATH");
                errors.Add(161, "BAD_PATHNAME");
                errors.Add(1009, "BADDB");
                errors.Add(1010, "BADKEY");
                errors.Add(120, "CALL_NOT_IMPLEMENTED");
                errors.Add(1011, "CANTOPEN");
                errors.Add(1012, "CANTREAD");
                errors.Add(1013, "CANTWRITE");
                errors.Add(1114, "DLL_INIT_FAILED");
                errors.Add(2, "FILE_NOT_FOUND");
                errors.Add(122, "INSUFFICIENT_BUFFER");
                errors.Add(6, "INVALID_HANDLE");
                errors.Add(87, "INVALID_PARAMETER");
                errors.Add(1018, "KEY_DELETED");
                errors.Add(167, "LOCK_FAILED");
                errors.Add(234, "MORE_DATA");
                errors.Add(259, "NO_MORE_ITEMS");
                errors.Add(1017, "NOT_REGISTRY_FILE");
                errors.Add(1015, "REGISTRY_CORRUPT");
                errors.Add(1016, "REGISTRY_IO_FAILED");
                errors.Add(1014, "REGISTRY_RECOVERED");
                errors.Add(0, "SUCCESS");
                errors.Add(222, "TRANSFER_TOO_LONG");
                return errors[iError].ToString();
            }
        }

    }}
