using Microsoft.Win32;
using SelvaZo;
using SylaRix;
using Xunit;

public class LicenseTests
{
    [Fact]
    public void First_run_starts_the_trial_and_an_expired_trial_is_gated()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Time\" + SelvaZo.Properties.Resources.CompanyNameShort, false);
        LicenseHelper.Start();
        Assert.Equal(PRODUCT_RUNNING_MODE.RM_TRIAL, LicenseHelper.LicenseMode);
        Assert.False(LicenseHelper.IsPaidVersion);

        TimeBomb.TrialDays = 0;
        try
        {
            LicenseHelper.Start();
        }
        finally
        {
            TimeBomb.TrialDays = 7;
        }
        Assert.Equal(PRODUCT_RUNNING_MODE.RM_TRIAL_EXPIRED, LicenseHelper.LicenseMode);
    }
}
