using System.Collections.Generic;

/// <summary>
/// The base of every ad-network adapter. The ad system creates an adapter with new, calls initialize
/// with the name of its own GameObject, then drives it through IIncentivized, IInterstitial and IBanner.
/// </summary>
public abstract class AdWrapperBase
{
    public abstract string get_identity();

    public abstract void initialize(string callback_handler);

    public abstract void shutdown();

    public abstract void enable_test_mode();

    public virtual void create_platform_interstitial(Dictionary<string, object> value_table)
    {
    }

    public virtual void create_platform_incentivized(Dictionary<string, object> value_table)
    {
    }

    public virtual void create_platform_banner(Dictionary<string, object> value_table)
    {
    }
}
