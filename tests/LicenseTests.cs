using System.Collections.Generic;
using Microsoft.Win32;
using SelvaZo;
using SylaRix;
using Xunit;

public class LicenseTests
{
    [Fact]
    public void First_run_starts_the_trial_and_an_expired_trial_is_gated()
    {
        // the trial's key is put back as it was: a test does not restart the user's trial
        string trialKey = @"SOFTWARE\Microsoft\Time\" + SelvaZo.Properties.Resources.CompanyNameShort;
        Dictionary<string, object> trial = new Dictionary<string, object>();
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(trialKey))
            foreach (string name in key == null ? new string[0] : key.GetValueNames())
                trial[name] = key.GetValue(name);
        Registry.CurrentUser.DeleteSubKeyTree(trialKey, false);
        try
        {
            LicenseHelper.Start();
            Assert.Equal(PRODUCT_RUNNING_MODE.RM_TRIAL, LicenseHelper.LicenseMode);
            Assert.False(LicenseHelper.IsPaidVersion);

            TimeBomb.TrialDays = 0;
            LicenseHelper.Start();
            Assert.Equal(PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED, LicenseHelper.LicenseMode);
        }
        finally
        {
            TimeBomb.TrialDays = 7;
            if (trial.Count > 0)
            {
                Registry.CurrentUser.DeleteSubKeyTree(trialKey, false);
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(trialKey))
                    foreach (KeyValuePair<string, object> value in trial)
                        key.SetValue(value.Key, value.Value);
            }
            LicenseHelper.Start();
        }
    }
}
