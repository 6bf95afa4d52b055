/*
 * Tests the first-run and password steps on screen. Each step control is added to a shown host
 * form, messages are pumped so that its load logic runs, and then a text box is filled in and OK
 * is clicked. The outcome is read from FirstTimeHandler's static flags and from whether the
 * control is still in the host. The product's password file is saved in the constructor and
 * restored or deleted in Dispose, and IsProtected switches the restrict-by-password setting on
 * only for the length of its check.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MelteDex;
using MelteDex.FirstTime;
using SelvaZo;
using Xunit;

// The first-run and password steps as FormFirstTime hosts them: each step's control in a shown
// form, typed into and clicked, its outcome read from FirstTimeHandler's flags and from its
// removal. FormFirstTime itself is only built (its panel handlers name WPF types). The password
// file is the product's own: what was there before is put back.
public class FirstRunTests : IDisposable
{
    readonly string accessFile = AppGeneralInfo.DataFolder() + "access.dat";
    /// <summary>
    /// Stays null when there was no password file, so Dispose deletes the one a test creates.
    /// </summary>
    readonly byte[] oldAccess;
    /// <summary>
    /// A shown form gives added controls window handles, so their load logic can run.
    /// </summary>
    readonly Form host = new Form();

    public FirstRunTests()
    {
        LicenseHelper.Start();
        Directory.CreateDirectory(AppGeneralInfo.DataFolder());
        if (File.Exists(accessFile))
            oldAccess = File.ReadAllBytes(accessFile);
        host.Show();
    }

    public void Dispose()
    {
        host.Dispose();
        if (oldAccess != null)
            File.WriteAllBytes(accessFile, oldAccess);
        else
            File.Delete(accessFile);
    }

    T Show<T>(T step) where T : Control
    {
        host.Controls.Add(step);
        // Pumps pending messages, so the step's Load handler runs before the test uses it.
        Application.DoEvents();
        return step;
    }

    static Control Part(Control step, string name)
    {
        // Searches nested controls. A missing name throws IndexOutOfRangeException at the [0]
        // index.
        return step.Controls.Find(name, true)[0];
    }

    static void Submit(Control step, string box, string text)
    {
        Part(step, box).Text = text;
        ((Button)Part(step, "buttonOK")).PerformClick();
    }

    // What FormFirstTime's Load asks, with the settings' "restrict the UI by password" on.
    static bool IsProtected()
    {
        // Saves the current setting, so the finally block can put it back whatever the result.
        bool restrict = FacebookThread.policyManager.ShouldRestrictUIByPassword();
        FacebookThread.policyManager.SetShouldRestrictUIByPassword(true);
        try
        {
            // The form is only built and then disposed, never shown.
            using (FormFirstTime form = new FormFirstTime(true))
                return form.IsPassProtected();
        }
        finally
        {
            FacebookThread.policyManager.SetShouldRestrictUIByPassword(restrict);
        }
    }

    [Fact]
    public void A_password_set_with_question_and_answer_guards_access()
    {
        new PasswordChecker().CreateStorage("s3cret", "First pet?", "Rex");

        Assert.True(IsProtected());
        Assert.Equal("First pet?", new PasswordChecker().RestoreQuestion());
    }

    [Fact]
    public void Password_prompt_refuses_a_wrong_password_and_accepts_the_right_one()
    {
        new PasswordChecker().CreateStorage("s3cret", "First pet?", "Rex");
        UserControlPassValidation prompt = Show(new UserControlPassValidation(true));

        Submit(prompt, "textBoxPassword", "guess");
        Assert.False(FirstTimeHandler.IsPassOK);
        // A refused password leaves the prompt in the host for another attempt.
        Assert.Same(host, prompt.Parent);

        Submit(prompt, "textBoxPassword", "s3cret");
        Assert.True(FirstTimeHandler.IsPassOK);
        Assert.False(prompt.IsReset);
        // An accepted password takes the prompt out of the host.
        Assert.Null(prompt.Parent);
    }

    [Fact]
    public void Reset_refuses_a_wrong_answer_and_gives_back_the_password_for_the_right_one()
    {
        new PasswordChecker().CreateStorage("s3cret", "First pet?", "Rex");
        UserControlResetPass reset = Show(new UserControlResetPass());
        Assert.Equal("First pet?", Part(reset, "SecretQuestion").Text);

        Submit(reset, "textBoxWord", "Max");
        Assert.False(FirstTimeHandler.IsSecPhraseOK);
        Assert.Same(host, reset.Parent);

        // The answer is typed in lower case with a trailing space, so the check is expected to
        // ignore case and surrounding whitespace.
        Submit(reset, "textBoxWord", "rex ");
        Assert.True(FirstTimeHandler.IsSecPhraseOK);
        Assert.False(FirstTimeHandler.IsPassCancel);
        Assert.Null(reset.Parent);
        // The stored answer "Rex" must give back the password set above.
        Assert.Equal("s3cret", new PasswordChecker().RestorePassword("Rex"));
    }

    [Fact]
    public void Disabling_protection_removes_it()
    {
        PasswordChecker checker = new PasswordChecker();
        checker.CreateStorage("s3cret", "First pet?", "Rex");
        checker.DisableAccessGui();

        Assert.False(IsProtected());
        // After protection is disabled, the answer no longer gives back the password.
        Assert.Equal("", checker.RestorePassword("Rex"));
    }

    [Fact]
    public void Age_confirmation_shows_the_signed_in_account()
    {
        string network = Path.GetTempFileName();
        File.WriteAllText(network, "<network login='4711'><account uid='4711' token='t4711'/>" +
            "<user uid='4711' name='Ann Lee' first_name='Ann' sex='female' birthday_date='03/14/2012'/></network>");
        // Saves the old variable so that the finally block can restore it, because the account is
        // created from the file this variable names.
        string oldNetwork = Environment.GetEnvironmentVariable("SOCIAL_NETWORK_DATA");
        Environment.SetEnvironmentVariable("SOCIAL_NETWORK_DATA", network);
        long id = 0;
        try
        {
            // the sign-in dialog's banner, which the program registers at start
            FacebookThread.SetBanner(typeof(UserControlProductBanner));
            bool isMultiple;
            id = FacebookThread.CreateNewAccount(out isMultiple);
            UserControlAgeConfirmation confirm = Show(new UserControlAgeConfirmation(id));
            // Waits at most 200 × 50 ms, about ten seconds, and stops early once the control has
            // loaded or has left the host.
            for (int i = 0; i < 200 && !confirm.IsLoaded && confirm.Parent != null; i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }

            Assert.True(confirm.IsLoaded);
            Assert.Equal("Ann Lee", Part(confirm, "labelName").Text);
            // The expected age uses the same getAgeByDate, so the check does not depend on today's
            // date.
            Assert.Contains(ObreZoUserAge.getAgeByDate(new DateTime(2012, 3, 14)).ToString(), Part(confirm, "labelAge").Text);
        }
        finally
        {
            Environment.SetEnvironmentVariable("SOCIAL_NETWORK_DATA", oldNetwork);
            // The cleanup runs only when an account id came back, and save makes the deletion last
            // on disk.
            if (id > 0)
            {
                FacebookThread.repository.DeleteAccount(id);
                FacebookThread.repository.save();
            }
            File.Delete(network);
        }
    }
}
