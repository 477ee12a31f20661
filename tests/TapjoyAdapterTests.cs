/*
 * Exercises the Tapjoy adapter against a simulated Tapjoy SDK, whose calls and SendMessage
 * callbacks to AdSystem are recorded in Game.output. The tests cover the connect and retry cycle,
 * offer wall content, balance polling, and three reward methods. Under those methods, earned
 * points are spent and then granted, granted from a rise over a stored lifetime total, or granted
 * as soon as they are earned. Tapjoy.CompleteOffer adds points on the simulated server. Game.run,
 * frame and run_until advance time so the adapter's scheduled work runs. RewardMethod is set on
 * the type, not on an adapter instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TapjoyUnity;
using UnityEngine;
using Xunit;

public class TapjoyAdapterTests
{
    /// <summary>
    /// Counting this prefix gives the number of rewards granted.
    /// </summary>
    private const string GRANTED = "AdSystem.SendMessage(incentivized_reward_granted_listener";

    [Fact]
    public void connects_with_the_sdk_key_then_creates_the_offer_wall_and_polls()
    {
        Game.start<TapjoyAdapter>();
        Game.run(0.1);
        // The placement, its content request and the first balance poll come only after Connect
        // succeeds.
        Assert.Equal(new[] { "Install()", "Connect(" + AppIDs.TapjoySdkKey + ")", "SetDebugEnabled(True)", "CreatePlacement(offer_wall)", "RequestContent(offer_wall)", "GetCurrencyBalance()" }, Game.calls("Tapjoy."));
    }

    [Fact]
    public void a_failed_connect_is_retried_after_ten_seconds_until_it_succeeds()
    {
        Game.fresh();
        Game.set_online(false);
        new TapjoyAdapter().initialize("AdSystem");
        // Offline, the first Connect fails, and the retry falls between ten and 10.1 seconds
        // later.
        Game.run(10);
        Assert.Equal(1, Game.count("Tapjoy.Connect("));
        Game.run(0.1);
        Assert.Equal(2, Game.count("Tapjoy.Connect("));
        Assert.DoesNotContain("CreatePlacement", Game.output);

        // Online, the next retry connects and creates the placement; twenty more seconds bring no
        // further Connect, so retries stop after success.
        Game.set_online(true);
        Game.run(10);
        Assert.Contains("Tapjoy.CreatePlacement(offer_wall)", Game.output);
        Game.run(20);
        Assert.Equal(3, Game.count("Tapjoy.Connect("));
    }

    [Fact]
    public void the_offer_wall_is_shown_once_connected_with_its_content_ready()
    {
        TapjoyAdapter adapter = Game.start<TapjoyAdapter>();
        IIncentivized offer_wall = adapter;
        // A show that cannot open the wall adds two failed_to_load callbacks for the alias, which
        // carries the Tapjoy_ prefix.
        offer_wall.show("store", "offer_wall");
        Assert.Equal(2, Game.count("failed_to_load_listener, Tapjoy_store)"));

        Game.run(0.5);
        Assert.False(offer_wall.has_cached("offer_wall"));
        offer_wall.show("store", "offer_wall");
        Assert.Equal(4, Game.count("failed_to_load_listener, Tapjoy_store)"));
        // Once connected but before content arrives, the failure is logged as
        // TapjoyContentNotReady; the simulated content arrives within two more seconds.
        Assert.Contains("TapjoyContentNotReady", Game.output);
        Game.run(2);
        Assert.Contains("TapjoyContentReady", Game.output);
        Assert.True(offer_wall.has_cached("offer_wall"));

        Game.clear();
        // The platform callback, given an alias and a placement id, must report display, poll the
        // balance, report dismissal and request fresh content, in that order.
        adapter.create_platform_incentivized(new Dictionary<string, object>() { {"GC_PLACEMENT_ALIAS", "shop"}, {"GC_PLACEMENT_ID", "offer_wall"} });
        Game.frame();
        Game.assert_in_order("SendMessage(incentivized_displayed_listener, Tapjoy_shop)", "Tapjoy.GetCurrencyBalance()", "SendMessage(incentivized_dismissed_listener, Tapjoy_shop)", "Tapjoy.RequestContent(offer_wall)");
    }

    [Fact]
    public void the_balance_is_polled_on_the_backoff_with_one_delay_warning()
    {
        IIncentivized adapter = Game.start<TapjoyAdapter>();
        Game.frame();
        adapter.show("store", "offer_wall");
        // Polling after a show follows the backoff, yet only one delayed callback is sent over the
        // whole schedule.
        Game.assert_backoff("Tapjoy.GetCurrencyBalance()", 15, 1, 2, 4, 8, 10, 15);
        Assert.Equal(1, Game.count("SendMessage(incentivized_delayed_listener, Tapjoy_store)"));
    }

    [Fact]
    public void method_one_spends_a_new_balance_and_grants_what_was_spent()
    {
        IIncentivized adapter = Game.start<TapjoyAdapter>();
        Game.run(0.1);
        adapter.show("store", "offer_wall");
        // Thirty new points are spent, and the grant carries the spent amount, the alias and a
        // sale multiplier of 1.0 as additional data.
        Tapjoy.CompleteOffer(30);
        Game.run(30);
        Assert.Contains("Tapjoy.SpendCurrency(30)", Game.output);
        Assert.Equal(1, Game.count(GRANTED));
        Assert.Contains(GRANTED + ", {\"GC_PROVIDER_NAME\":\"Tapjoy\",\"GC_PLACEMENT_ALIAS\":\"store\",\"REWARD_AMOUNT\":\"30\",\"ADDITIONAL_DATA\":\"{\\\"TapjoySaleMultiplier\\\":1.0}\"})", Game.output);

        // Points earned before the start are granted once.
        Game.fresh();
        // Points already on the server at initialize are found by the first poll and granted once.
        Tapjoy.CompleteOffer(30);
        new TapjoyAdapter().initialize("AdSystem");
        Game.run(1);
        Assert.Equal(1, Game.count(GRANTED));
        Assert.Contains("\"REWARD_AMOUNT\":\"30\"", Game.output);

        // A spend that fails offline is spent again later, and granted once.
        Game.start<TapjoyAdapter>();
        Game.run(0.1);
        Tapjoy.CompleteOffer(30);
        Game.run_until("Tapjoy.SpendCurrency(");
        // Dropping the connection for the frame in which the spend is answered makes it fail; the
        // adapter spends the same 30 again and still grants once.
        Game.set_online(false);
        Game.frame();
        Game.set_online(true);
        Game.run(60);
        Assert.Equal(2, Game.count("Tapjoy.SpendCurrency(30)"));
        Assert.Equal(1, Game.count(GRANTED));
        Assert.Contains("\"REWARD_AMOUNT\":\"30\"", Game.output);
    }

    /// <summary>
    /// Earns points, runs until the spend request goes out, then earns more before the next frame
    /// processes the spend answer.
    /// </summary>
    private static void earn_during_a_spend(int points, int earned_meanwhile)
    {
        Game.start<TapjoyAdapter>();
        Game.run(0.1);
        Tapjoy.CompleteOffer(points);
        Game.run_until("Tapjoy.SpendCurrency(");
        Tapjoy.CompleteOffer(earned_meanwhile);
        Game.frame();
    }

    [Fact]
    public void the_spend_answer_grants_only_what_was_spent_and_reports_a_failure()
    {
        // With 30 being spent and 10 earned meanwhile, the grant is 20, which matches 30 spent
        // less the 10 left over, and a partial spend is logged.
        earn_during_a_spend(30, 10);
        Assert.Contains("Metrics.Debug: TapjoyErrorPartialSpend", Game.output);
        Assert.Contains("\"REWARD_AMOUNT\":\"20\"", Game.output);

        // Earning 30 meanwhile leaves the balance where it was, so nothing counts as spent, no
        // grant is sent and a zero spend is logged.
        earn_during_a_spend(30, 30);
        Assert.Contains("Metrics.Debug: TapjoyErrorZeroSpend", Game.output);
        Assert.Equal(0, Game.count(GRANTED));

        // Another spend of the user's points leaves too little for this one.
        Tapjoy.SpendCurrency(100);
        // One frame lets the adapter see the short balance and send the failed-grant callback.
        Game.frame();
        Assert.Contains("AdSystem.SendMessage(incentivized_reward_failed_to_grant_listener", Game.output);
    }

    /// <summary>
    /// Selects method two, then initializes and earns; it does not call Game.fresh, so callers
    /// decide whether stored totals survive.
    /// </summary>
    private static void earn_under_method_two(int points)
    {
        TapjoyAdapter.RewardMethod = TapjoyAdapter.Method.MethodTwo;
        new TapjoyAdapter().initialize("AdSystem");
        Game.run(0.1);
        Tapjoy.CompleteOffer(points);
    }

    [Fact]
    public void method_two_grants_the_rise_over_the_lifetime_total_without_spending()
    {
        Game.fresh();
        earn_under_method_two(20);
        // Twenty points above a lifetime total of zero are granted as 20, with no spend call.
        Game.run(60);
        Assert.Equal(1, Game.count(GRANTED));
        Assert.Contains("\"REWARD_AMOUNT\":\"20\"", Game.output);
        Assert.DoesNotContain("SpendCurrency", Game.output);
    }

    [Fact]
    public void method_three_grants_earned_currency_at_once_and_ignores_none()
    {
        Game.start<TapjoyAdapter>();
        TapjoyAdapter.RewardMethod = TapjoyAdapter.Method.MethodThree;
        Game.frame();
        // Zero points produce no grant; five are granted immediately, with no time advanced.
        Tapjoy.CompleteOffer(0);
        Tapjoy.CompleteOffer(5);
        Assert.Equal(1, Game.count(GRANTED));
        Assert.Contains("\"REWARD_AMOUNT\":\"5\"", Game.output);
    }

    [Fact]
    public void lifetime_totals_are_kept_per_advertiser_id_across_a_restart()
    {
        Game.fresh();
        earn_under_method_two(20);
        Game.run(20);
        // Stored totals survive the restart, so a rise from 20 to 25 grants 5, and the total kept
        // under the advertiser id becomes 25.
        Game.restart();
        earn_under_method_two(25);
        Game.run(20);
        Assert.Equal(1, Game.count(GRANTED));
        Assert.Contains("\"REWARD_AMOUNT\":\"5\"", Game.output);
        Assert.Equal(25, PlayerPrefs.GetInt("TapjoyAdapter::LifeTimeTapjoyPoints::" + DeviceUtilities.AdvertiserID));
    }

    [Fact]
    public void actions_map_through_the_settings_and_wait_for_the_connection()
    {
        // The settings file is overwritten here and restored in finally, so the tests that follow
        // read the shipped settings.
        string settings = Path.Combine(AppContext.BaseDirectory, "Resources", "AppIDs.json");
        string shipped = File.ReadAllText(settings);
        try
        {
            // Entries are comma-separated name:id pairs; broken and a:b:c do not form a pair and
            // must send nothing.
            File.WriteAllText(settings, "{\"TapjoySdkKey\": \"sdk\", \"TapjoyPayPerActionIDs\": \"first:id-1,broken,a:b:c,second:id-2\"}");
            Game.fresh();
            // First is completed before and after initialize, yet only one ActionComplete for id-1
            // appears, and unknown names send nothing.
            TapjoyAdapter.action_complete("first");
            Game.set_online(false);
            new TapjoyAdapter().initialize("AdSystem");
            TapjoyAdapter.action_complete("first");
            TapjoyAdapter.action_complete("broken");
            TapjoyAdapter.action_complete("a");
            TapjoyAdapter.action_complete("unknown");
            Game.run(1);
            Assert.DoesNotContain("ActionComplete", Game.output);

            Game.set_online(true);
            Game.run(10);
            TapjoyAdapter.action_complete("second");
            Assert.Equal(new[] { "(id-1)", "(id-2)" }, Game.calls("Tapjoy.ActionComplete"));
        }
        finally
        {
            File.WriteAllText(settings, shipped);
        }
    }

    [Fact]
    public void the_user_level_is_set_only_when_connected()
    {
        Game.start<TapjoyAdapter>();
        // A level set before the connect completes is not forwarded; only the one set after the
        // frame reaches SetUserLevel.
        TapjoyAdapter.on_level_change(3);
        Game.frame();
        TapjoyAdapter.on_level_change(7);
        Assert.Equal(new[] { "(7)" }, Game.calls("Tapjoy.SetUserLevel"));
    }

    [Fact]
    public void shutdown_stops_polling_and_connect_retries()
    {
        TapjoyAdapter adapter = Game.start<TapjoyAdapter>();
        Game.frame();
        // After shutdown, thirty seconds pass with no balance poll.
        adapter.shutdown();
        Game.clear();
        Game.run(30);
        Assert.DoesNotContain("GetCurrencyBalance", Game.output);

        Game.fresh();
        Game.set_online(false);
        adapter = new TapjoyAdapter();
        adapter.initialize("AdSystem");
        Game.frame();
        // Shutting down while offline also cancels the pending ten-second connect retry.
        adapter.shutdown();
        Game.run(30);
        Assert.Equal(1, Game.count("Tapjoy.Connect("));
    }
}
