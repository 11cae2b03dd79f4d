// KRSettings.cs

using System;
using System.Collections;
using System.Xml.Schema;

namespace Zebra.KR
{
    /// <summary>
    /// Settings interface for client UI. GetSetting looks up one setting by its key string.
    /// </summary>
    public interface IKRSettings
    {
        Version Version(); // KR DLL Version

        //loading settings
        bool LoadDefaults();
        bool Load();

        //getting settings
        ArrayList GetSettings();
        IKRSetting GetSetting(string key);

        //updating settings (from client UI)
        void Update(string setting, string value);
        void UpdateAndSave(string setting, string value);
        void UpdateAndSave(string setting, Int32 value);

        String DefaultPort{ get; }
        String[] GetPorts();
    }
}
