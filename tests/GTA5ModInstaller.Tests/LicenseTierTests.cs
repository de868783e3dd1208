using Avalonia.Headless.XUnit;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>The free tier's daily allowance, as LicenseManager applies it to every gated action.</summary>
[Collection(nameof(PageViewsTests))]
public class LicenseTierTests
{
    [AvaloniaFact]
    public void FreeTierAllowsFiveActionsADayAndRefusesTheSixth()
    {
        var auth = AppServices.FreeSession();

        for (int i = 0; i < 5; i++)
            Assert.True(auth.CheckFeatureAccess(1, "install"));

        Assert.False(auth.CheckFeatureAccess(1, "install"));
        Assert.Equal(0, auth.GetCurrentSession().TokensRemaining);
    }
}
