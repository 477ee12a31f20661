/// <summary>
/// Like IIncentivized, but show and cache return a bool the caller can check.
/// </summary>
public interface IInterstitial
{
    bool show(string placement_alias, string placement_id);

    bool cache(string placement_alias, string placement_id);

    bool has_cached(string placement_id);

    void on_pause();

    void on_unpause();

    void on_quit();
}
