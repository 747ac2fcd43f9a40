/*
 * Holds the app's bundle identifier and a history list of tracked versions; the constructor fills
 * the history with the older entry followed by current.
 */
using System.Collections;
using UnityEngine;

public class TrackedBundleVersion {
    public static readonly string bundleIdentifier = "com.welvatro.game.spacedarts";
    public static readonly TrackedBundleVersionInfo Version_0_3_8 = new TrackedBundleVersionInfo("0.3.8", 0);
    public static readonly TrackedBundleVersionInfo Version_0_3_9 = new TrackedBundleVersionInfo("0.3.9", 1);
    public ArrayList history = new ArrayList();
    public TrackedBundleVersionInfo current = new TrackedBundleVersionInfo("0.3.9", 1);

    public TrackedBundleVersion() {
        history.Add(Version_0_3_8);
        history.Add(current);
    }
}
