/*
 * Load states a banner placement can record; unknown ids read Idle.
 */
namespace XAds {
    public enum PlacementStatus {
        Idle,
        Pending,
        Loaded,
        Error,
    }
}
