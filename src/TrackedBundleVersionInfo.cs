/// <summary>
/// One tracked build of the app: its version text.
/// </summary>
public class TrackedBundleVersionInfo {
    public readonly string version;

    public TrackedBundleVersionInfo(string version, int index) {
        this.version = version;
    }
}
