/*
 * Checks the IronSource adapter by reading the log of bridge calls that start with the
 * GCIronSource prefix. Each test gets an adapter from the Game harness, drives it through its
 * IIncentivized, IInterstitial or IBanner view, and compares what the bridge received. Game.start
 * returns an adapter that is already set up. Game.fresh followed by a manual initialize lets a
 * test switch the connection or the editor flag first. Game.clear empties the log, so later
 * assertions see only the calls made after it.
 */
using UnityEngine;
using Xunit;

public class IronSourceAdapterTests
{
    [Fact]
    public void initialize_sets_up_the_sdk_with_the_app_key_and_user_id_and_each_ad()
    {
        Game.start<IronSourceAdapter>();
        // The expected init call is built from the same key and user id lookups the adapter reads,
        // so the test does not depend on their values.
        string setup = "init(" + AppIDs.get_string_id(ValidAppIDs.IronSourceAppKey) + ", " + UserIDs.get_user_id(UserIDType.UserGUID) + ")";
        // Order matters: the handler and logging come before init, and the offer wall, rewarded
        // video and interstitial are set up after it.
        Assert.Equal(new[] { "set_callback_handler(AdSystem)", "enable_logging()", setup, "init_offerwall(True)", "init_rewarded_video(True)", "init_interstitial()" }, Game.calls("GCIronSource."));
    }

    [Fact]
    public void offline_setup_waits_for_the_connection_and_nothing_is_served_before()
    {
        Game.fresh();
        Game.set_online(false);
        IronSourceAdapter adapter = new IronSourceAdapter();
        adapter.initialize("AdSystem");
        ((IIncentivized)adapter).show("reward", "video");
        Assert.False(((IIncentivized)adapter).has_cached("video"));
        Assert.False(((IInterstitial)adapter).has_cached("x1"));
        Game.run(1);
        Assert.Empty(Game.calls("GCIronSource."));

        // Going online, then offline, then online again must set the SDK up only once, so the
        // second reconnect adds no init.
        Game.set_online(true);
        Game.run(1);
        Game.set_online(false);
        Game.run(1);
        Game.set_online(true);
        Game.run(1);
        Assert.Equal(1, Game.count("GCIronSource.init("));
    }

    [Fact]
    public void in_the_editor_nothing_is_set_up_and_banners_are_refused()
    {
        Game.fresh();
        Application.isEditor = true;
        IronSourceAdapter adapter = new IronSourceAdapter();
        adapter.initialize("AdSystem");
        // Twenty seconds give any delayed or retried setup time to appear; none may.
        Game.run(20);
        Assert.False(((IBanner)adapter).enable(30, AdSystemBannerPosition.Top, "p"));
        Assert.Empty(Game.calls("GCIronSource."));
    }

    [Fact]
    public void show_opens_the_offer_wall_for_offer_wall_ids_and_a_video_for_others()
    {
        IIncentivized adapter = Game.start<IronSourceAdapter>();
        Game.clear();
        // Both ids end in offer wall, with and without the underscore and in mixed case, and both
        // open the wall; the third id becomes a rewarded video request.
        adapter.show("wall", "Main_OfferWall");
        adapter.show("wall2", "my_OFFER_WALL");
        adapter.show("reward", "level_video");
        Assert.Equal(new[] { "show_offerwall(wall)", "show_offerwall(wall2)", "request_incentivized(reward, level_video, False)" }, Game.calls("GCIronSource."));
    }

    [Fact]
    public void a_cached_video_is_reported_and_the_offer_wall_never_is()
    {
        IIncentivized adapter = Game.start<IronSourceAdapter>();
        // Caching an offer wall id makes no video available, and an offer wall id is never
        // reported cached, even after a video is.
        adapter.cache("wall", "offerwall");
        Assert.False(adapter.has_cached("v1"));
        adapter.cache("reward", "v1");
        Assert.True(adapter.has_cached("v1"));
        Assert.False(adapter.has_cached("my_offer_wall"));
    }

    [Fact]
    public void interstitials_cache_and_show_through_the_sdk()
    {
        IInterstitial adapter = Game.start<IronSourceAdapter>();
        Assert.True(adapter.cache("i", "x1"));
        Assert.True(adapter.has_cached("x1"));
        Assert.True(adapter.show("i", "x1"));
        Assert.Contains("GCIronSource.request_interstitial(i, x1, False)", Game.output);
    }

    [Fact]
    public void banners_are_created_only_online_and_driven_through_the_bridge()
    {
        IBanner banner = Game.start<IronSourceAdapter>();
        Game.clear();
        Assert.True(banner.enable(30, AdSystemBannerPosition.Top, "p"));
        Game.set_online(false);
        // Offline, enable returns false and logs no create call, yet disable, show, hide and next
        // still reach the bridge.
        Assert.False(banner.enable(30, AdSystemBannerPosition.Bottom, "q"));
        banner.disable();
        banner.show();
        banner.hide();
        banner.next();
        Assert.Equal(new[] { "create_banner(Top, p)", "destroy_banner()", "show_banner()", "hide_banner()", "refresh_banner()" }, Game.calls("GCIronSource."));
    }

    [Fact]
    public void the_offer_wall_account_is_checked_on_the_backoff()
    {
        IIncentivized adapter = Game.start<IronSourceAdapter>();
        adapter.show("wall", "offerwall");
        // The account check must repeat on the backoff schedule given by these arguments.
        Game.assert_backoff("GCIronSource.check_offerwall_account()", 15, 1, 2, 4, 8, 10, 15);
    }

    [Fact]
    public void a_new_user_id_of_the_adapters_type_reaches_the_sdk()
    {
        Game.start<IronSourceAdapter>();
        Game.clear();
        // A change to an id of another type is ignored; only the UserGUID change is forwarded.
        UserIDs.set_user_id((UserIDType)1, "other-type");
        UserIDs.set_user_id(UserIDType.UserGUID, "someone-else");
        Assert.Equal(new[] { "set_user_id(someone-else)" }, Game.calls("GCIronSource."));
    }
}
