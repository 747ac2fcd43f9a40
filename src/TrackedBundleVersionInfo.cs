/// <summary>
/// One tracked build of the app: its version text and its place in TrackedBundleVersion.history.
/// </summary>
public class TrackedBundleVersionInfo {
    public readonly string version;
    public readonly int index;

    public TrackedBundleVersionInfo(string version, int index) {
        this.version = version;
        this.index = index;
    }
}
