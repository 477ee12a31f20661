/*
 * Checks that the sample adapter template refuses every interstitial step while still accepting a
 * banner.
 */
using Xunit;

public class SampleAdapterTests
{
    [Fact]
    public void the_template_fails_every_interstitial_and_enables_banners()
    {
        SampleAdapter adapter = Game.start<SampleAdapter>();
        IInterstitial interstitial = adapter;
        Assert.False(interstitial.cache("a", "b"));
        Assert.False(interstitial.has_cached("b"));
        Assert.False(interstitial.show("a", "b"));
        // Banners enable even though no interstitial ever loads.
        Assert.True(((IBanner)adapter).enable(30, AdSystemBannerPosition.Top, "x"));
    }
}
