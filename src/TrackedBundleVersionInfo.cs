/// <summary>
/// One tracked build of the app: its version text (index, its place in TrackedBundleVersion.history, is not kept).
/// </summary>
public class TrackedBundleVersionInfo {
    public readonly string version;

    public TrackedBundleVersionInfo(string version, int index) {
        this.version = version;
    }
}
