/*
 * Holds global build flags; Config reads IS_DEBUG to pick its server URL.
 */
using UnityEngine;

public class BuildInfo {

    public static bool IS_DEBUG = false;
    public static int ANDROID_VERSION;
}
