using System;

namespace MelteDex.SettingsGUI
{
    /// <summary>
    /// A settings tab: Save returns false when the input is not valid and nothing was stored.
    /// </summary>
    public interface ISettingsControl
    {
        bool Save();
        void Reset();
        event EventHandler SettingChanged;
    }
}
