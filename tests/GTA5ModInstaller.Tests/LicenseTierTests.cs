using App.Notifications;
using Bindings;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>The free tier's daily allowance, as LicenseManager applies it to every gated action.</summary>
public class LicenseTierTests
{
    [Fact]
    public void FreeTierAllowsFiveActionsADayAndRefusesTheSixth()
    {
        var logger = new AppLogger();
        IAuthService auth = new LicenseManager(logger, new LicenseClient(logger));
        auth.ClearCachedCredentials();

        for (int i = 0; i < 5; i++)
            Assert.True(auth.CheckFeatureAccess(1, "install"));

        Assert.False(auth.CheckFeatureAccess(1, "install"));
        Assert.Equal(0, auth.GetCurrentSession().TokensRemaining);
    }
}
