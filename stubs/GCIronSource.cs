// Stand-in for the IronSource native bridge and SDK, which are not rebuilt here: each call prints one
// line; a cache request makes that kind of ad cached until it is shown.
using UnityEngine;

public static class GCIronSource
{
    private static bool s_incentivized_cached;
    private static bool s_interstitial_cached;

    private static void call(string member, params object[] args)
    {
        Debug.Log("GCIronSource." + member + "(" + string.Join(", ", args) + ")");
    }

    public static void set_callback_handler(string callback_handler) { call("set_callback_handler", callback_handler); }
    public static void enable_logging() { call("enable_logging"); }
    public static void init(string app_key, string user_id) { call("init", app_key, user_id); }
    public static void init_offerwall(bool client_side_rewarding) { call("init_offerwall", client_side_rewarding); }
    public static void init_rewarded_video(bool client_side_rewarding) { call("init_rewarded_video", client_side_rewarding); }
    public static void init_interstitial() { call("init_interstitial"); }
    public static void set_user_id(string user_id) { call("set_user_id", user_id); }
    public static void show_offerwall(string placement_alias) { call("show_offerwall", placement_alias); }
    public static void check_offerwall_account() { call("check_offerwall_account"); }

    public static void request_incentivized(string placement_alias, string placement_id, bool cache_only)
    {
        call("request_incentivized", placement_alias, placement_id, cache_only);
        s_incentivized_cached = cache_only;
    }

    public static bool has_cached_incentivized()
    {
        call("has_cached_incentivized");
        return s_incentivized_cached;
    }

    public static bool request_interstitial(string placement_alias, string placement_id, bool cache_only)
    {
        call("request_interstitial", placement_alias, placement_id, cache_only);
        s_interstitial_cached = cache_only;
        return true;
    }

    public static bool has_cached_interstitial()
    {
        call("has_cached_interstitial");
        return s_interstitial_cached;
    }

    public static void create_banner(AdSystemBannerPosition position, string params_in) { call("create_banner", position, params_in); }
    public static void destroy_banner() { call("destroy_banner"); }
    public static void show_banner() { call("show_banner"); }
    public static void hide_banner() { call("hide_banner"); }
    public static void refresh_banner() { call("refresh_banner"); }
}
