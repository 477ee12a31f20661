/*
 * Connects the game's ad system to the GCIronSource bridge for offerwall, rewarded video,
 * interstitial and banner ads. initialize stores the callback handler and runs setup either at
 * once or, when offline, after the first connected event. Setup initializes each enabled ad type,
 * records that in static flags, and starts a coroutine that polls the offerwall account. The
 * incentivized and interstitial show, cache and has_cached methods do nothing or return false for
 * ad types that setup never initialized. Showing an incentivized or interstitial ad resets the
 * polling to its shortest interval.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IronSourceAdapter :
    AdWrapperBase,
    IIncentivized,
    IInterstitial,
    IBanner
{
    private const string GET_POINTS_HEARTBEAT_COROUTINE_NAME = "get_points_heartbeat_coroutine";
    private const string DEFAULT_OFFERWALL_PLACEMENT = "offerwall";
    private const string DEFAULT_OFFERWALL_PLACEMENT_SNAKE = "offer_wall";

	/// <summary>
	/// Static, so setup in any instance enables the matching show and cache paths for every
	/// instance; nothing in this class sets these back to false.
	/// </summary>
	private static bool s_offerwall_initialized = false;
	private static bool s_incent_video_initialized = false;
	private static bool s_interstitial_initialized = false;

    private string m_callback_handler = string.Empty;
    /// <summary>
    /// Sum of the waits the heartbeat coroutine has started since the last ad show; each show
    /// resets it to zero.
    /// </summary>
    private float m_heartbeat_elapsed = 0f;
    /// <summary>
    /// Index into m_get_points_heartbeat_seconds for the next heartbeat wait; setup moves it to the
    /// last entry and each ad show sets it to 0.
    /// </summary>
    private int m_heartbeat_index = 5;

    /// <summary>
    /// Heartbeat wait lengths in seconds, used in order and then held at the last one. After a
    /// show, the checks come 1, 2, 4, 8 and 10 seconds apart, then every 15. The array must not be
    /// empty, because setup reads index Length - 1.
    /// </summary>
    [SerializeField] private float[] m_get_points_heartbeat_seconds = { 1f, 2f, 4f, 8f, 10f, 15f };
    [SerializeField] private bool m_offer_wall_enabled = true;
    [SerializeField] private bool m_incent_video_enabled = true;
    [SerializeField] private bool m_interstitial_enabled = true;
    [SerializeField] private UserIDType m_user_id_type = UserIDType.UserGUID;
    [SerializeField] private bool m_client_side_rewarding_enabled = true;
    
    public IronSourceAdapter()
    {
    }



    public override string get_identity()
    {
        return "IronSource";
    }

    public override void initialize(string callback_handler)
    {
        // In the editor nothing is set up, not even the callback handler, so every ad path stays
        // uninitialized.
        if (Application.isEditor)
        {
            return;
        }

        m_callback_handler = callback_handler;

        // When offline, setup is deferred to on_connected_changed_listener, which unsubscribes
        // itself on the first connected event.
        if (!NetworkStateManager.isConnected)
        {
            NetworkStateManager.OnConnectedEvent += on_connected_changed_listener;
            return;
        }

        internal_setup();
    }

    private void internal_setup()
    {
        string userID = UserIDs.get_user_id(m_user_id_type);
        // Later changes to the id of m_user_id_type are forwarded to the bridge through
        // on_user_id_changed_listener.
        UserIDs.OnUserIDChanged += on_user_id_changed_listener;

        // Polling starts at the slowest interval (15 s with the defaults) and stays there until an
        // ad show resets it.
        m_heartbeat_index = m_get_points_heartbeat_seconds.Length - 1;

        GCIronSource.set_callback_handler(m_callback_handler);

        if (UnityEngine.Debug.isDebugBuild)
        {
            GCIronSource.enable_logging();
        }

        GCIronSource.init(AppIDs.get_string_id(ValidAppIDs.IronSourceAppKey), userID);

        //install the offerwall
        if (m_offer_wall_enabled)
        {
            GCIronSource.init_offerwall(m_client_side_rewarding_enabled);
            // The heartbeat is started only when the offerwall is enabled.
            CoroutineManager.Instance.start_coroutine(this, GET_POINTS_HEARTBEAT_COROUTINE_NAME, get_points_heartbeat_coroutine());
            s_offerwall_initialized = true;
        }

        //install the rewarded videos
        if (m_incent_video_enabled)
        {
            GCIronSource.init_rewarded_video(m_client_side_rewarding_enabled);
            s_incent_video_initialized = true;
        }

        //install the interstitial videos
        if (m_interstitial_enabled)
        {
            GCIronSource.init_interstitial();
            s_interstitial_initialized = true;
        }
    }

    private void on_connected_changed_listener(bool connected)
    {
        if (connected)
        {
            NetworkStateManager.OnConnectedEvent -= on_connected_changed_listener;
            internal_setup();
        }
    }

    private void on_user_id_changed_listener(UserIDType user_id_type)
    {
        // Changes to other id types are ignored.
        if (m_user_id_type == user_id_type)
        {
            set_user_id(UserIDs.get_user_id(m_user_id_type));
        }
    }

    public void set_user_id(string user_id)
    {
        GCIronSource.set_user_id(user_id);
    }

    public override void shutdown()
    {
        // do nothing
    }

    public override void enable_test_mode()
    {
        // do nothing
    }

    public override void create_platform_interstitial(Dictionary<string, object> value_table)
    {
        //nothing to do here since we can "initialize" c# stuff at startup since
        //we don't rely on any external libraries or external addons
    }

    public override void create_platform_incentivized(Dictionary<string, object> value_table)
    {
        //nothing to do here since we can "initialize" c# stuff at startup since
        //we don't rely on any external libraries or external addons
    }

    public override void create_platform_banner(Dictionary<string, object> value_table)
    {
        // do nothing
    }

    #region IIncentivized implementation
    void IIncentivized.show(string placement_alias, string placement_id)
    {
        // Index 0 makes the next heartbeat wait the shortest (1 s with defaults). A wait already
        // in progress still runs at its old length, because the coroutine read its index before
        // yielding.
        m_heartbeat_index = 0; //reset heartbeats
        m_heartbeat_elapsed = 0f;
        // Placement ids are matched case-insensitively by substring. "Main_OfferWall" lowers to
        // "main_offerwall" and contains "offerwall", so it opens the offerwall; any other id goes
        // to rewarded video. placement_id must not be null, or ToLower throws.
        var lower_placement_id = placement_id.ToLower();
        if (lower_placement_id.Contains(DEFAULT_OFFERWALL_PLACEMENT) || lower_placement_id.Contains(DEFAULT_OFFERWALL_PLACEMENT_SNAKE))
        {
            if (!s_offerwall_initialized)
            {
                return;
            }
            GCIronSource.show_offerwall(placement_alias);
        }
        else
        {
            if (!s_incent_video_initialized)
            {
                return;
            }
            // The false flag asks for a show; cache sends the same request with true.
            GCIronSource.request_incentivized(placement_alias, placement_id, false);
        }
    }

    void IIncentivized.cache(string placement_alias, string placement_id)
    {
        var lower_placement_id = placement_id.ToLower();
        // Offerwall ids are skipped, so only rewarded video placements are cached.
        if (lower_placement_id.Contains(DEFAULT_OFFERWALL_PLACEMENT) || lower_placement_id.Contains(DEFAULT_OFFERWALL_PLACEMENT_SNAKE))
        {
            // the offerwall can't be cached
        }
        else
        {
            if (!s_incent_video_initialized)
            {
                return;
            }
            GCIronSource.request_incentivized(placement_alias, placement_id, true);
        }
    }

    bool IIncentivized.has_cached(string placement_id)
    {
        var lower_placement_id = placement_id.ToLower();
        // Offerwall ids always report not cached. For other ids the answer comes from
        // has_cached_incentivized, which is called without a placement, so it is not per
        // placement.
        if (lower_placement_id.Contains(DEFAULT_OFFERWALL_PLACEMENT) || lower_placement_id.Contains(DEFAULT_OFFERWALL_PLACEMENT_SNAKE))
        {
            return false;
        }
        if (!s_incent_video_initialized)
        {
            return false;
        }
        return GCIronSource.has_cached_incentivized();
    }

    void IIncentivized.on_pause()
    {
        //iron source doesn't support this yet
    }

    void IIncentivized.on_unpause()
    {
        //iron source doesn't support this yet
    }

    void IIncentivized.on_quit()
    {
        //iron source doesn't support this yet
    }
    #endregion

    #region IInterstitial implementation
    bool IInterstitial.show(string placement_alias, string placement_id)
    {
        // Interstitial shows also restart offerwall polling at its shortest interval, even when
        // the interstitial path is uninitialized and false is returned.
        m_heartbeat_index = 0; //reset heartbeats
        m_heartbeat_elapsed = 0f;
        if (!s_interstitial_initialized)
        {
            return false;
        }
        return GCIronSource.request_interstitial(placement_alias, placement_id, false);
    }

    bool IInterstitial.cache(string placement_alias, string placement_id)
    {
        if (!s_interstitial_initialized)
        {
            return false;
        }
        return GCIronSource.request_interstitial(placement_alias, placement_id, true);
    }

    bool IInterstitial.has_cached(string placement_id)
    {
        if (!s_interstitial_initialized)
        {
            return false;
        }
        return GCIronSource.has_cached_interstitial();
    }

    void IInterstitial.on_pause()
    {
        //iron source doesn't support this yet
    }

    void IInterstitial.on_unpause()
    {
        //iron source doesn't support this yet
    }

    void IInterstitial.on_quit()
    {
        //iron source doesn't support this yet
    }
    #endregion

    #region IBanner
    bool IBanner.enable(int refresh_frequency_in_sec, AdSystemBannerPosition position, string params_in)
    {
        // No banner is created in the editor or while offline, and false reports that. Otherwise
        // true is returned whatever create_banner did.
        if (Application.isEditor)
        {
            return false;
        }

        if (!NetworkStateManager.isConnected)
        {
            return false;
        }

        GCIronSource.create_banner(position, params_in);
        
        return true;
    }

    void IBanner.disable()
    {
        GCIronSource.destroy_banner ();
    }

    void IBanner.show()
    {
        GCIronSource.show_banner();
    }

    void IBanner.hide()
    {
        GCIronSource.hide_banner();
    }

    void IBanner.next()
    {
        GCIronSource.refresh_banner();
    }
    #endregion

    private void send_get_points_request()
    {
        GCIronSource.check_offerwall_account();
    }

    /// <summary>
    /// Loops for as long as the coroutine runs. Each pass takes the wait for the current index,
    /// advances the index until it reaches the last entry, waits, then asks the bridge to check the
    /// offerwall account. For example, at index 4 it waits 10 s and moves to 5; at 5 it waits 15 s
    /// and stays there.
    /// </summary>
    private IEnumerator get_points_heartbeat_coroutine()
    {
        while (true)
        {
            int current_index = m_heartbeat_index;
            if (m_heartbeat_index < m_get_points_heartbeat_seconds.Length - 1)
            {
                m_heartbeat_index++;
            }

            m_heartbeat_elapsed += m_get_points_heartbeat_seconds[current_index];
            yield return new WaitForSeconds(m_get_points_heartbeat_seconds[current_index]);
            send_get_points_request();
        }
    }
}
