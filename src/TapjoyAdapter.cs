using System;
using System.Text;
using System.Security.Cryptography;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using TapjoyUnity;
using TapjoyUnity.Internal;
using TapjoyUnity.Internal.UnityCompat;

public class TapjoyAdapter : AdWrapperBase, IIncentivized
{
    //////////////////////////////////////////////////////////////////////////////
    // Constants /////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    private const string TAPJOY_HEARTBEAT_COROUTINE_NAME      = "tapjoy_heartbeat_coroutine";
    private const string TAPJOY_CONNECTION_COROUTINE_NAME     = "connect_to_tapjoy_coroutine";
    private const string LIFETIME_TAPJOY_POINTS_SAVE_KEY      = "TapjoyAdapter::LifeTimeTapjoyPoints";
    private const string LIFETIME_TAPJOY_POINTS_AWARDED_SAVE_KEY = "TapjoyAdapter::LifeTimeTapjoyPointsAwarded";
    private const string TAPJOY_QUEUED_PPE_EVENTS_SAVE_KEY    = "TapjoyAdapter::QueuedPPEEvents";
    private const string OFFERWALL_PLACEMENT                  = "offer_wall";
    private const string PARAM_PLACEMENT                      = "Placement";
    private const string PARAM_ADDITIONAL_DATA                = "AdditionalData";

    // The minimum delay between Spend Points and Get Points calls.
    private const float SPEND_POINT_TIMEOUT = 10.0f;

    // Connection requests under acceptance free conditions should eventually timeout.
    // Also don't fiddle with the heartbeating if we can't connect.
    private const float CONNECTION_TIMEOUT = 10.0f;


    //////////////////////////////////////////////////////////////////////////////
    // Properties ////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    public static bool IsViewShowing        { get; private set; }
    public static bool IsInitialized        { get; private set; }
    public static bool IsConnected          { get { return Tapjoy.IsConnected; } }


    // Local
    private bool m_connected_to_tapjoy_once;
    private bool m_loading_tap_points;
    private bool m_spending_points;
    private int m_points_being_spent;
    private bool m_content_ready_listener_attached;

    private GameObject m_ad_system_object;

    // Launch heartbeat off at 1s and increase it through the timings array backwards.
    [SerializeField]
    private float[] m_get_tap_points_heartbeat_seconds = new[] { 1.0f, 2.0f, 4.0f, 8.0f, 10.0f, 15.0f };

    // The index into the heartbeating array.
    private int m_heartbeat_index = 5;

    // We want to warn about delays at some point, but when is a good metric?
    [SerializeField]
    private int m_heartbeat_warn_index = 4;

    // On the front-end we tend to call it frequently to handle instant spending
    // scenarios, but also just to be safe in reward scenarios (like getting your points
    // when closing the app)
    [SerializeField]
    private bool   m_frontend_rewarding_enabled = true;

    // Time tracking
    private float  m_heartbeat_elapsed;

    // Placement data
    private TJPlacement m_offerwall_placement;
    private string m_placement_alias = string.Empty;

    // Metrics
    private Dictionary<string, string> m_additional_data_dictionary = new Dictionary<string, string>();
    private string m_additional_data_string = string.Empty;

    // When a player rewards invalid Tapjoy points, we need to keep track of what the last
    // few things we've rewarded are, so that we can calculate the delta between that value
    // and the newer value, then reward the difference.
    private int m_lifetime_tapjoy_points;
    private string m_lifetime_tapjoy_points_save_key;

    private int m_lifetime_tapjoy_points_awarded;
    private string m_lifetime_tapjoy_points_awarded_save_key;

    // Which reward method should the client use?
    public enum Method
    {
        // Client rewards off get calls, Client spends off get calls.
        // This should only be used if backend rewards are not enabled, and frontend tapjoy rewarding is enabled.
        // As TapJoy has added handling for this, this method is not recommended unless absolutely required.
        MethodOne,

        // Client rewards off get calls, NO Spending off get calls.
        // DEPRECATED: This is only still implemented for those clients who haven't updated to TJ sdk v12+.
        // That user base should not exceed 1000 users, but once hit, this can be removed in its entirety.
        MethodTwo,

        // Client rewards off earn_currency calls, Client does NOT spend off get calls.
        MethodThree
    }
    public static Method RewardMethod {
        get { return s_reward_method; }
        set { s_reward_method = value; }
    }
    private static Method s_reward_method;

    // We need to tell TapJoy when our certain in-game actions happen, and they tell us how much users should
    // be awarded. Because they don't tie this to any sort of userID scheme, we can't tell apart users accurately
    // on the backend, so we're trusted to reward them.
    //
    // These action completions will be handled through an early-access static call that looks up the Action ID via
    // our action name, sends a call to TapJoy (or caches it if we're not connected)
    public static void action_complete(string action_id_key) {
        if (!IsInitialized) {
            return;
        }

        setup_ppe_action_ids();

        string action_id;
        if (!s_action_ids.TryGetValue(action_id_key, out action_id)) {
            return;
        }

        if (string.IsNullOrEmpty(action_id)) {
            return;
        }

        // Send to TapJoy iff we're connected currently, then spend the reward.
        // Otherwise cache it to send later.
        if (IsConnected) {
            TapjoyUnity.Tapjoy.ActionComplete(action_id);
        }
        else{
            // The queue starts with a separator, giving "|a|b"; the reader removes empty entries,
            // so the leading pipe does no harm.
            string str = PlayerPrefs.GetString(TAPJOY_QUEUED_PPE_EVENTS_SAVE_KEY, string.Empty);
            str += "|" + action_id;
            PlayerPrefs.SetString(TAPJOY_QUEUED_PPE_EVENTS_SAVE_KEY, str);
        }
    }

    private static Dictionary<string, string> s_action_ids = null;

    // Uses AppIDs.TapjoyPayPerActionIDs to build up the static mapping of string action id to string tapjoy action id.
    // string action id is the name of the param passed to tapjoy_action_completed_event
    private static void setup_ppe_action_ids() {
        if(s_action_ids != null){
            return;
        }

        s_action_ids = new Dictionary<string, string>();
        if (!AppIDs.has_string_id(ValidAppIDs.TapjoyPayPerActionIDs)) {
            return;
        }

        foreach (string action_id in AppIDs.TapjoyPayPerActionIDs) {
            string[] id_split = action_id.Split(':');
            // Entries must have the form "name:tapjoyId" with exactly one colon; any other entry
            // is skipped. For a repeated name, the last entry wins.
            if (id_split.Length != 2) {
                continue;
            }

            s_action_ids[id_split[0]] = id_split[1];
        }
    }

    /// <summary>
    /// Sends every queued action and then clears the queue. It is called from the connect-success
    /// handler, so cached completions go out once a connection exists.
    /// </summary>
    private static void send_completed_actions() {
        if (!IsConnected) {
            return;
        }

        string action_string = PlayerPrefs.GetString(TAPJOY_QUEUED_PPE_EVENTS_SAVE_KEY, string.Empty);
        string[] action_ids = action_string.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        if (action_ids.Length == 0) {
            return;
        }

        foreach (string s in action_ids) {
            TapjoyUnity.Tapjoy.ActionComplete(s);
        }

        // The queue is cleared only after every id has been handed to the SDK.
        PlayerPrefs.SetString(TAPJOY_QUEUED_PPE_EVENTS_SAVE_KEY, string.Empty);
    }


    public static void on_level_change(int level) {
        if (IsConnected) {
            Tapjoy.SetUserLevel(level);
        }
    }

    public override string get_identity() {
        return "Tapjoy";
    }

    private string get_current_event_identifier() {
        return get_identity() + "_" + m_placement_alias;
    }


    //////////////////////////////////////////////////////////////////////////////
    // Initialization ////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    public override void initialize(string callback_handler) {
        // Install the API compatibility layer
        ApiBindingAndroid.Install();

        // Relay Unity SceneManager events to the cross-platform Tapjoy SDK
        SceneManager.activeSceneChanged += (oldScene, newScene) => {
            UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
        };
        SceneManager.sceneLoaded += (scene, mode) => {
            UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
        };
        SceneManager.sceneUnloaded += (scene) => {
            UnityDependency.OnSceneUnloaded(Wrap(scene));
        };

        // Provide implementations of SceneManager functions
        UnityDependency.sceneCount = () => SceneManager.sceneCount;
        UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());
        UnityDependency.GetSceneAt = (index) => Wrap(SceneManager.GetSceneAt(index));

        // Provide JsonUtility implementation
        UnityDependency.ToJson = JsonUtility.ToJson;

        m_ad_system_object = GameObject.Find(callback_handler);

        // If the SDK is already connected, the success path runs at once, so the placement and
        // polling are still set up.
        if (!IsConnected) {
            Tapjoy.OnConnectSuccess += on_connect_success_listener;
            Tapjoy.OnConnectFailure += on_connect_failure_listener;
            Tapjoy.Connect(AppIDs.TapjoySdkKey);
        }
        else {
            on_connect_success_listener();
        }

        if (Debug.isDebugBuild){
            Tapjoy.SetDebugEnabled(true);
        }

        // OnEarnedCurrency is only subscribed when frontend rewarding is on. shutdown()
        // unsubscribes it either way.
        if (m_frontend_rewarding_enabled) {
            Tapjoy.OnEarnedCurrency += on_tap_points_earned_listener;
        }

        Tapjoy.OnGetCurrencyBalanceResponse += get_tap_points_succeeded_listener;
        Tapjoy.OnGetCurrencyBalanceResponseFailure += get_tap_points_failed_listener;
        Tapjoy.OnSpendCurrencyResponseFailure += spend_tap_points_failed_listener;
        Tapjoy.OnSpendCurrencyResponse += spend_tap_points_succeeded_listener;

        TJPlacement.OnContentShow += view_opened_listener;
        TJPlacement.OnContentDismiss += view_closed_listener;
        TJPlacement.OnPurchaseRequest += on_purchase_request_listener;
        TJPlacement.OnRewardRequest += on_reward_request_listener;


        refresh_additional_data_metrics();

        // This must run after the SceneManager hooks and listeners. Until the advertiser id is
        // known, the save keys are empty and the lifetime totals are not persisted.
        load_lifetime_total();

        // action_complete does nothing until this flag is set.
        IsInitialized = true;
    }

    // Wrap a UnityEngine.SceneManagement.Scene object with SceneCompat
    private static SceneCompat Wrap(UnityEngine.SceneManagement.Scene scene) {
        return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
    }

    /// <summary>
    /// Rebuilds the cached JSON of device ids that is attached to every metric. It is called again
    /// when the advertiser id arrives.
    /// </summary>
    private void refresh_additional_data_metrics(){
        m_additional_data_dictionary["AdvertiserID"] = DeviceUtilities.AdvertiserID;
        m_additional_data_dictionary["VendorID"]     = DeviceUtilities.get_vendor_id();
        m_additional_data_string = m_additional_data_dictionary.to_json();
    }

    // Continue to attempt connect until successful, with a 10s delay.
    private IEnumerator connect_to_tapjoy_coroutine() {
        // Only the first retry is delayed by CONNECTION_TIMEOUT. After one successful connect,
        // retries start at once.
        if (!m_connected_to_tapjoy_once) {
            yield return new WaitForSeconds(CONNECTION_TIMEOUT);
        }

        TapjoyUnity.Tapjoy.Connect(AppIDs.TapjoySdkKey);
    }


    //////////////////////////////////////////////////////////////////////////////
    // Tapjoy event handlers /////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    public void on_connect_success_listener(){
        // Stop retrying to connect in the background, and unregister ourselves.
        m_connected_to_tapjoy_once = true;
        Tapjoy.OnConnectSuccess -= on_connect_success_listener;
        Tapjoy.OnConnectFailure -= on_connect_failure_listener;

        send_completed_actions();

        create_placement();

        if (m_frontend_rewarding_enabled) {
            // Polling only starts once connected; the coroutine uses the placement and the ad
            // system object.
            CoroutineManager.Instance.start_coroutine(this, TAPJOY_HEARTBEAT_COROUTINE_NAME, get_tap_points_coroutine());
        }
        else {
            // We don't need to poll tap points at all, because we're delegating all rewarding
            // to both frontend and backend systems. If we ask for a tap point, we'll get it spent
            // on our offerwalls or a backend solution, instead of by the call to get_tap_points_succeeded_listener.
            // So we'll only refresh the tap point count if we need to award a player, then spend it on the offerwall.
        }
    }

    public void on_connect_failure_listener() {
        if (!m_connected_to_tapjoy_once) {
            CoroutineManager.Instance.start_coroutine(this, TAPJOY_CONNECTION_COROUTINE_NAME, connect_to_tapjoy_coroutine());
        }
    }

    private void create_placement() {
        m_offerwall_placement = TJPlacement.CreatePlacement(OFFERWALL_PLACEMENT);

        TJPlacement.OnRequestFailure += on_placement_request_failure_listener;
        TJPlacement.OnRequestSuccess += on_placement_request_success_listener;

        m_offerwall_placement.RequestContent();
    }
    public void on_placement_request_failure_listener(TJPlacement placement, string error){
        Dictionary<string, string> parameters = new Dictionary<string,string>();
        parameters.Add(PARAM_ADDITIONAL_DATA, m_additional_data_string);
        MetricEventData data = new MetricEventData("TapjoyFailedToLoadPlacement", "CoreTech", "Monetization", "Offerwall", parameters, placement.GetName());
        Metrics.track_event(data, MetricsLevel.Debug);

         // Both request listeners are removed after the first response, so they handle only the
         // initial load.
         TJPlacement.OnRequestFailure -= on_placement_request_failure_listener;
         TJPlacement.OnRequestSuccess -= on_placement_request_success_listener;

        offer_wall_failed_to_load_listener();
    }

    public void on_placement_request_success_listener(TJPlacement placement){
         TJPlacement.OnRequestFailure -= on_placement_request_failure_listener;
         TJPlacement.OnRequestSuccess -= on_placement_request_success_listener;
    }

    public void on_purchase_request_listener(TJPlacement placement, TJActionRequest request, string productId){
        // Called only on dev builds, so no event logging.
        // purchaseRequest.Completed() or purchaseRequest.Failed() is required to be called
        // Realistically this appears to be used for items/IAP purchasing/in game store, which we do not do.
    }

    public void on_reward_request_listener(TJPlacement placement, TJActionRequest request, string itemId, int quantity){
        // Called only on dev builds, so no event logging.
        // rewardRequest.Completed() or rewardRequest.Failed() is required to be called
        // Realistically this is used for in-app/unpaid item awarding, which we don't do either.
    }

    /// <summary>
    /// Stops both coroutines, so no polling or connect retries run after shutdown.
    /// </summary>
    public override void shutdown() {
        TJPlacement.OnContentShow -= view_opened_listener;
        TJPlacement.OnContentDismiss -= view_closed_listener;
        TJPlacement.OnPurchaseRequest -= on_purchase_request_listener;
        TJPlacement.OnRewardRequest -= on_reward_request_listener;
        TJPlacement.OnContentReady -= on_placement_content_ready_listener;
        m_content_ready_listener_attached = false;
        TJPlacement.OnRequestFailure -= on_placement_request_failure_listener;
        TJPlacement.OnRequestSuccess -= on_placement_request_success_listener;

        Tapjoy.OnConnectSuccess -= on_connect_success_listener;
        Tapjoy.OnConnectFailure -= on_connect_failure_listener;
        Tapjoy.OnEarnedCurrency -= on_tap_points_earned_listener;
        Tapjoy.OnGetCurrencyBalanceResponse -= get_tap_points_succeeded_listener;
        Tapjoy.OnGetCurrencyBalanceResponseFailure -= get_tap_points_failed_listener;
        Tapjoy.OnSpendCurrencyResponseFailure -= spend_tap_points_failed_listener;
        Tapjoy.OnSpendCurrencyResponse -= spend_tap_points_succeeded_listener;

        CoroutineManager.Instance.stop_coroutine(this, TAPJOY_HEARTBEAT_COROUTINE_NAME);
        CoroutineManager.Instance.stop_coroutine(this, TAPJOY_CONNECTION_COROUTINE_NAME);
    }


    //////////////////////////////////////////////////////////////////////////////
    // Total management //////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    private int LifeTimeTapjoyPoints {
        get { return m_lifetime_tapjoy_points;  }
        set {
            m_lifetime_tapjoy_points = value;
            if (!string.IsNullOrEmpty(m_lifetime_tapjoy_points_save_key)) {
                PlayerPrefs.SetInt(m_lifetime_tapjoy_points_save_key, m_lifetime_tapjoy_points);
            }
        }
    }
    private int LifeTimeTapjoyPointsAwarded {
        get { return m_lifetime_tapjoy_points_awarded; }
        set {
            m_lifetime_tapjoy_points_awarded = value;
            if (!string.IsNullOrEmpty(m_lifetime_tapjoy_points_awarded_save_key)) {
                PlayerPrefs.SetInt(m_lifetime_tapjoy_points_awarded_save_key, m_lifetime_tapjoy_points_awarded);
            }
        }
    }
    /// <summary>
    /// The save keys include the advertiser id, so the totals are stored per device id. If the keys
    /// are not set yet, this waits for the id. Removing the handler before adding it keeps a single
    /// subscription across repeated calls.
    /// </summary>
    private void load_lifetime_total() {
        if (string.IsNullOrEmpty(m_lifetime_tapjoy_points_save_key)) {
            DeviceUtilities.OnAdvertiserIDObtained -= on_advertiser_id_obtained_listener;
            DeviceUtilities.OnAdvertiserIDObtained += on_advertiser_id_obtained_listener;
        }
        else {
            if (PlayerPrefs.HasKey(m_lifetime_tapjoy_points_save_key)) {
                // With no saved value, the in-memory totals keep their current values, which start
                // at 0.
                m_lifetime_tapjoy_points = PlayerPrefs.GetInt(m_lifetime_tapjoy_points_save_key);
            }

            if (PlayerPrefs.HasKey(m_lifetime_tapjoy_points_awarded_save_key)) {
                m_lifetime_tapjoy_points_awarded = PlayerPrefs.GetInt(m_lifetime_tapjoy_points_awarded_save_key);
            }
        }
    }
    /// <summary>
    /// Called once; it removes itself, builds the per-id keys, refreshes the metrics ids and then
    /// loads the saved totals.
    /// </summary>
    private void on_advertiser_id_obtained_listener(string id) {
        DeviceUtilities.OnAdvertiserIDObtained -= on_advertiser_id_obtained_listener;

        refresh_additional_data_metrics();

        m_lifetime_tapjoy_points_save_key = "TapjoyAdapter::LifeTimeTapjoyPoints::" + id;
        m_lifetime_tapjoy_points_awarded_save_key = "TapjoyAdapter::LifeTimeTapjoyPointsAwarded::" + id;

        load_lifetime_total();
    }


    //////////////////////////////////////////////////////////////////////////////
    // Ad methods ////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    // TapJoy has no test mode.
    public override void enable_test_mode() { }

    // TapJoy has no interstitial ads.
    public override void create_platform_interstitial(Dictionary<string, object> value_table) { }

    // Forward their Incentivized Methods
    public override void create_platform_incentivized(Dictionary<string, object> value_table) {
        (this as IIncentivized).show(value_table["GC_PLACEMENT_ALIAS"] as string, value_table["GC_PLACEMENT_ID"] as string);
    }

    // Banners/MREC's will be unsupported due to rendering/deviceorientation issues
    public override void create_platform_banner(Dictionary<string, object> value_table) { }

    //////////////////////////////////////////////////////////////////////////////
    // Incentivized wrapper //////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    void IIncentivized.show(string placement_alias, string placement_id) {
        // Opening the offerwall resets the poll back to 1-second waits and restarts the
        // time-to-reward clock.
        m_heartbeat_index = 0;
        m_heartbeat_elapsed = 0;
        m_placement_alias = placement_alias;

        // When not connected, the failure is reported at once, and m_offerwall_placement may still
        // be null.
        if (!IsConnected) {
            m_ad_system_object.SendMessage("incentivized_failed_to_load_listener", get_current_event_identifier());
            m_ad_system_object.SendMessage("track_incentivized_failed_to_load_listener", get_current_event_identifier());
            return;
        }

        if (!m_offerwall_placement.IsContentReady()) {
            Dictionary<string, string> parameters = new Dictionary<string, string>(){
                {PARAM_PLACEMENT,         m_offerwall_placement.GetName()},
                {PARAM_ADDITIONAL_DATA,   m_additional_data_string},
            };
            MetricEventData data = new MetricEventData("TapjoyContentNotReady", "CoreTech", "Monetization", "Offerwall", parameters);
            Metrics.track_event(data, MetricsLevel.Debug);

            // We're told our content is not ready, but maybe in the next few seconds it actually will be!
            // So we want to delay our failure until it's clear we won't get content.
            // This is a decoupled listener, but if the offerwall gets attempted again and the previous failure was really late,
            // we might get primed for two announced ready states, which is handled in the callback.
            //
            // We're only allowed a single subscriber, so we duplicate Tapjoy's and Fyber's callback delay logic here.
            if (!m_content_ready_listener_attached) {
                m_content_ready_listener_attached = true;
                TJPlacement.OnContentReady += on_placement_content_ready_listener;
            }

            m_ad_system_object.SendMessage("incentivized_failed_to_load_listener", get_current_event_identifier());
            m_ad_system_object.SendMessage("track_incentivized_failed_to_load_listener", get_current_event_identifier());
        }
        else {
            m_offerwall_placement.ShowContent();
        }
    }

    public void on_placement_content_ready_listener(TJPlacement placement){
        Dictionary<string, string> parameters = new Dictionary<string, string>()
        {
            {PARAM_PLACEMENT,         placement != null ? placement.GetName() : "unknown"},
            {PARAM_ADDITIONAL_DATA,   m_additional_data_string},
        };
        MetricEventData data = new MetricEventData("TapjoyContentReady", "CoreTech", "Monetization", "Offerwall", parameters);
        Metrics.track_event(data, MetricsLevel.Debug);

        TJPlacement.OnContentReady -= on_placement_content_ready_listener;
        m_content_ready_listener_attached = false;
    }

    void IIncentivized.cache(string placement_alias, string placement_id) { }

    bool IIncentivized.has_cached(string placement_id) {
        // The placement only exists after a successful connect, so a null placement counts as not
        // cached.
        if (!IsConnected || m_offerwall_placement == null) {
            return false;
        }

        return m_offerwall_placement.IsContentReady();
    }

    // Other shims to our listener functions.
    void IIncentivized.on_pause()   { }
    void IIncentivized.on_unpause() { }
    void IIncentivized.on_quit()    { }

    /// <summary>
    /// Only one balance request is in flight at a time. The flag is cleared in both the success and
    /// the failure handler.
    /// </summary>
    private void send_get_tap_points_request() {
        if (!m_loading_tap_points) {
            m_loading_tap_points = true;
            Tapjoy.GetCurrencyBalance();
        }
    }


    //////////////////////////////////////////////////////////////////////////////
    // Tap point coroutines //////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    private IEnumerator get_tap_points_coroutine() {
        // Poll loop for the currency balance; it runs for the adapter's lifetime once started.
        // Each pass asks for the balance, then waits for the delay at the current heartbeat index.
        // After show() resets the index to 0 the waits are 1, 2, 4, 8, 10 and then 15 seconds on
        // every later pass, because the index stops at the last slot.
        while (true) {
            // This all revolves around the heartbeating timings array, and m_heartbeat_index as well as reseting
            // it to the minimum whenever we open the offerwall.
            // Backoff/reset heartbeating index, waiting for points.
            if (m_spending_points) {
                m_spending_points = false;
                yield return new WaitForSeconds(SPEND_POINT_TIMEOUT);
            }

            // Now send out the Get Points request.
            send_get_tap_points_request();

            // Now manage the heartbeat and times.
            int current_index = m_heartbeat_index;
            if (m_heartbeat_index < (m_get_tap_points_heartbeat_seconds.Length - 1)) {
                m_heartbeat_index++;
            }

            // With the default warn index of 4, this fires once per show(), on the pass that
            // starts after 1+2+4+8 = 15 seconds of waiting. It fires again only if the index is
            // reset to 0.
            if (current_index == m_heartbeat_warn_index) {
                m_ad_system_object.SendMessage("incentivized_delayed_listener", get_current_event_identifier());
            }

            // m_heartbeat_elapsed adds up the waits since the last show() and is reported as the
            // time-to-reward metric.
            m_heartbeat_elapsed += m_get_tap_points_heartbeat_seconds[current_index];
            yield return new WaitForSeconds(m_get_tap_points_heartbeat_seconds[current_index]);
        }
    }


    //////////////////////////////////////////////////////////////////////////////
    // View handlers /////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    private void offer_wall_failed_to_load_listener() {
        if (m_ad_system_object != null) {
            m_ad_system_object.SendMessage("incentivized_failed_to_load_listener", get_current_event_identifier());
            m_ad_system_object.SendMessage("track_incentivized_failed_to_load_listener", get_current_event_identifier());
         }
    }

    private void view_opened_listener(TJPlacement placement) {
        if (m_ad_system_object != null) {
            m_ad_system_object.SendMessage("incentivized_displayed_listener", get_current_event_identifier());
            m_ad_system_object.SendMessage("track_incentivized_displayed_listener", get_current_event_identifier());
        }

        IsViewShowing = true;
    }

    /// <summary>
    /// Closing the offerwall asks for the balance at once rather than waiting for the next
    /// heartbeat. It then requests new content so the next show() can find it ready.
    /// </summary>
    private void view_closed_listener(TJPlacement placement) {
        if (m_frontend_rewarding_enabled) {
            send_get_tap_points_request();
        }
        else {
            // This could be UX-impactful. When closing the offerwall, you will lose a few seconds
            // while the request goes out and rewards/spends your points. Though, reducing the number
            // of requests is an inviting proposition.
        }

        if (m_ad_system_object != null) {
            m_ad_system_object.SendMessage("incentivized_dismissed_listener", get_current_event_identifier());
            m_ad_system_object.SendMessage("track_incentivized_dismissed_listener", get_current_event_identifier());
        }

        IsViewShowing = false;

         m_offerwall_placement.RequestContent();
    }


    //////////////////////////////////////////////////////////////////////////////
    // Incentivized delegates ////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////
    // Client instantly rewards Tap Points earned off OfferWalls
    private void on_tap_points_earned_listener(string currency_name, int amount) {
        // Zero or negative amounts are ignored. Only MethodThree grants from this event.
        if (amount <= 0) {
            return;
        }

        // TJ Dashboard has wide incompatibilities with us for Method 1, so Method 3 is what we want to do.
        if (s_reward_method == Method.MethodThree) {
            reward_points(amount);
        }
    }

    // This can be /super/ delayed by Tapjoy, so it needs to stay near the bottom of the stack order
    // Client will rectify the request and reward made originally.
    private void get_tap_points_succeeded_listener(string currency_name, int balance) {
        // Clearing this first lets the next poll send a new request, even if nothing is spent
        // below.
        m_loading_tap_points = false;

        // Correct old points balance.
        int adjusted_points = get_spendable_points(balance);

        // A zero amount means there is nothing new to spend or award.
        if (adjusted_points == 0) {
            return;
        }

        // Client will always spend anything it can if it's warranted.
        spend_points(adjusted_points);

    }

    private void get_tap_points_failed_listener(string error) {
        m_loading_tap_points = false;
    }

    /// <summary>
    /// Turns a reported balance into the amount to spend or award. Under MethodTwo, with no saved
    /// lifetime total yet, the first balance seen becomes the baseline, and only the rise over the
    /// lifetime total counts: with a lifetime of 40 and a balance of 55, 15 is returned. The result
    /// is never negative.
    /// </summary>
    private int get_spendable_points(int points) {
        if (s_reward_method == Method.MethodTwo && !PlayerPrefs.HasKey(m_lifetime_tapjoy_points_save_key)) {
            LifeTimeTapjoyPoints = points;
        }

        // We've already awarded these points, so we won't award this again.
        if (points == 0) {
            return 0;
        }

        // A balance below the stored lifetime total is only reported; the return value still
        // follows the rules below.
        if (points < LifeTimeTapjoyPoints) {
            Dictionary<string, string> parameters = new Dictionary<string, string>(){
                {PARAM_ADDITIONAL_DATA,   m_additional_data_string},
            };
            MetricEventData data = new MetricEventData("TapjoyLifetimePointError", "CoreTech", "Monetization", "Offerwall", parameters);
            Metrics.track_event(data, MetricsLevel.Debug);
        }

        if (s_reward_method == Method.MethodTwo) {
            points -= LifeTimeTapjoyPoints;
        }

        return Mathf.Max(0, points);
    }

    /// <summary>
    /// The lifetime total is raised before the request goes out. The spend-success handler reads it
    /// back to work out how much was really spent; the spend-failure handler lowers it again.
    /// </summary>
    private void spend_points(int points_to_spend) {
        if (points_to_spend <= 0) {
            return;
        }
        // We will now have awarded this many points by the time we're done here,
        // so update how many we consider have been awarded.
        LifeTimeTapjoyPoints += points_to_spend;

        // It's imperative that if you only ever award points in the spend success block (TapJoy supports this),
        // that you call spend with a promise to reward in that block. Otherwise, you'll lose points from the user.
        if (s_reward_method == Method.MethodOne) {
            m_spending_points = true;
            m_points_being_spent = points_to_spend;
            Tapjoy.SpendCurrency(points_to_spend);
        }
        else if (s_reward_method == Method.MethodTwo) {
            reward_points(points_to_spend);
        }
    }

    /// <summary>
    /// Adds to the awarded total and tells the ad system about the grant as JSON. The elapsed poll
    /// time since show() is sent as the time to reward.
    /// </summary>
    private void reward_points(int points) {
        // We're about to give certain amount of points, let's log metrics and update our local point totals.
        LifeTimeTapjoyPointsAwarded += points;

        Dictionary<string, object> additional_values = new Dictionary<string, object>();
        additional_values.Add("TapjoySaleMultiplier", Tapjoy.GetCurrencyMultiplier());

        Dictionary<string, string> param_table = new Dictionary<string, string>();
        param_table.Add("GC_PROVIDER_NAME", get_identity());
        param_table.Add("GC_PLACEMENT_ALIAS", m_placement_alias);
        param_table.Add("REWARD_AMOUNT", points.ToString());
        param_table.Add("ADDITIONAL_DATA", additional_values.to_json());

        if (m_ad_system_object != null) {
            string param_str = param_table.to_json();
            m_ad_system_object.SendMessage("incentivized_reward_granted_listener", param_str);
            m_ad_system_object.SendMessage("track_incentivized_reward_granted_listener", param_str);
        }

        Dictionary<string, string> parameters = new Dictionary<string,string>(){
            {PARAM_ADDITIONAL_DATA,   m_additional_data_string},
        };
        MetricEventData data = new MetricEventData("TapjoyTimeToReward", "CoreTech", "Monetization", "Offerwall", parameters, m_heartbeat_elapsed);
        Metrics.track_event(data, MetricsLevel.Debug);
    }

    /// <summary>
    /// Works out the amount to grant from the lifetime total, which spend_points already raised.
    /// For example, a lifetime of 0 and a balance of 30 spent gives a lifetime of 30. A success
    /// reply with a balance of 0 then grants 30 - 0 = 30 and sets the lifetime back to 0.
    /// </summary>
    private void spend_tap_points_succeeded_listener(string currency_name, int balance) {
        m_points_being_spent = 0;

        // This point total compared with the old point total can lead us to determine
        // how many points to the user.
        if (LifeTimeTapjoyPoints <= 0) {
            Dictionary<string, string> parameters = new Dictionary<string,string>(){
                {PARAM_ADDITIONAL_DATA,   m_additional_data_string},
            };
            MetricEventData data = new MetricEventData("TapjoyErrorOverdrawnSpend", "CoreTech", "Monetization", "Offerwall", parameters, m_heartbeat_elapsed);
            Metrics.track_event(data, MetricsLevel.Debug);
        }

        // A nonzero balance after a spend means only part of the amount was spent. The grant is
        // reduced by that remainder, and the remainder becomes the new lifetime total.
        int points = LifeTimeTapjoyPoints - balance;
        if (balance != 0) {
            Dictionary<string, string> parameters = new Dictionary<string,string>(){
                {PARAM_ADDITIONAL_DATA,   m_additional_data_string},
            };
            MetricEventData data = new MetricEventData("TapjoyErrorPartialSpend", "CoreTech", "Monetization", "Offerwall", parameters, balance);
            Metrics.track_event(data, MetricsLevel.Debug);
        }

        // Nothing is granted when the computed amount is not positive. The lifetime total is then
        // left unchanged.
        if (points <= 0) {
            Dictionary<string, string> parameters = new Dictionary<string,string>(){
                {PARAM_ADDITIONAL_DATA,   m_additional_data_string},
            };
            MetricEventData data = new MetricEventData("TapjoyErrorZeroSpend", "CoreTech", "Monetization", "Offerwall", parameters);
            Metrics.track_event(data, MetricsLevel.Debug);
            return;
        }

        reward_points(points);
        LifeTimeTapjoyPoints = balance;
    }

    public void spend_tap_points_failed_listener(string error) {
        // Nothing was spent, so the lifetime total goes back to what it was before spend_points.
        LifeTimeTapjoyPoints -= m_points_being_spent;
        m_points_being_spent = 0;

        Dictionary<string, string> param_table = new Dictionary<string, string>();
        param_table.Add("GC_PROVIDER_NAME",         get_identity());
        param_table.Add("GC_PLACEMENT_ALIAS",       m_placement_alias);
        param_table.Add("REWARD_FAILED_MESSAGE",    "Tapjoy failed to spend points");

        if (m_ad_system_object != null) {
            string param_str = param_table.to_json();
            m_ad_system_object.SendMessage("incentivized_reward_failed_to_grant_listener",  param_str);
            m_ad_system_object.SendMessage("track_incentivized_reward_failed_to_grant_listener",  param_str);
        }
    }

}
