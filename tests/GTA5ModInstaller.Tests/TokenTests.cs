/*
 * Runs the referral and feedback token claims against a fresh Free session, in the same
 * one-at-a-time collection as the page tests. The claim file is deleted before each test and again
 * after it, so neither test sees claims left by the other. The expected balances of 8 and 7 differ
 * by one, which matches three tokens versus two added to the same starting balance.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using App.Notifications;
using Avalonia.Headless.XUnit;
using BindingMetadata;
using Xunit;

namespace GTA5ModInstaller.Tests;

/// <summary>Extra tokens of a Free session: the referral and feedback claims of the referral modal, through LicenseManager.</summary>
[Collection(nameof(PageViewsTests))]
public class TokenTests : IDisposable
{
    private readonly string _claimFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Messages.kun(), Messages.lzq());
    private readonly IAuthService _auth;

    public TokenTests()
    {
        // Deleted before the session is created, so both claims start unused.
        File.Delete(_claimFile);
        _auth = AppServices.FreeSession();
    }

    [AvaloniaFact]
    public void AFriendsCodeGivesThreeTokensOnceAndTheOwnCodeNone()
    {
        Assert.True(_auth.ValidateKey("nm-friend1").Success);
        // The same code in upper case is refused, so a code is recognised regardless of case and
        // can be claimed only once.
        Assert.False(_auth.ValidateKey("NM-FRIEND1").Success);
        Assert.False(_auth.ValidateKey(_auth.GetServerUrl()).Success);
        Assert.Equal(8, _auth.GetTokensRemaining());
    }

    [AvaloniaFact]
    public async Task FeedbackGivesTwoTokensOnlyOnce()
    {
        Assert.True((await _auth.ValidateKeyAsync("Map idea", "Please add a night map theme")).Success);
        Assert.True((await _auth.ValidateKeyAsync("Map idea", "And a day theme too")).Success);
        Assert.Equal(7, _auth.GetTokensRemaining());
    }

    public void Dispose() => File.Delete(_claimFile);
}
