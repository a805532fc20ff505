/*
 * Keeps app-wide endpoints, service keys and Facebook permission lists in static fields, filled
 * once by the static constructor before any field is first read. APP_URL is the only value that
 * depends on BuildInfo.IS_DEBUG; LANGUAGE is never assigned here and stays at 0.
 */
using UnityEngine;

public class Config {

    public static string APP_URL;
    public static string FB_CANVAS_URL;
    public static string FB_CANVAS_NAME;
    public static string CDN_URL;
    public static string[] FACEBOOK_PERMISSIONS_READ;
    public static string[] FACEBOOK_PERMISSIONS_PUBLISH;
    public static string PACKAGE_NAME;
    public static string UNITY_ANALYTICS_KEY;
    public static string ADLIGATOR_KEY;
    public static string APPSFLYER_KEY;
    public static string GOOGLE_PLAY_SERVICES_CLIENT_ID;
    public static string FYBER_APP_ID;
    public static string FYBER_SEC_TOKEN;
    public static string ITUNES_APP_ID;
    public static string GOOGLE_PLAY_PUBLIC_KEY;
    public static string GCM_SENDER_ID;
    public static int LANGUAGE;

    public static string FACEBOOK_IMAGE_URL;

    /// <summary>
    /// Runs once, on first access to Config, so IS_DEBUG must be set before then; changing it later
    /// leaves APP_URL unchanged.
    /// </summary>
    static Config () {
        APP_URL = "https://game.example/";

        if (BuildInfo.IS_DEBUG) {
            APP_URL = "https://game.example/debug/";
        }
        UNITY_ANALYTICS_KEY = "YOUR_UNITY_ANALYTICS_KEY";
        ADLIGATOR_KEY = "YOUR_ADLIGATOR_KEY";
        FYBER_APP_ID = "YOUR_FYBER_APP_ID";
        FYBER_SEC_TOKEN = "YOUR_FYBER_SEC_TOKEN";
        FACEBOOK_IMAGE_URL = "https://graph.facebook.com/%s/picture?type=square";

        PACKAGE_NAME = "com.selsarix.oceanblast";
        CDN_URL = "https://cdn.game.example/";
        FB_CANVAS_URL = "https://apps.facebook.com/oceanblast/";
        FB_CANVAS_NAME = "oceanblast";
        // Read and publish permissions sit in separate arrays, one for each kind of permission
        // request.
        FACEBOOK_PERMISSIONS_READ = new string[] { "user_friends", "email" };
        FACEBOOK_PERMISSIONS_PUBLISH = new string[] { "publish_actions" };
        APPSFLYER_KEY = "YOUR_APPSFLYER_KEY";
        GOOGLE_PLAY_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        GCM_SENDER_ID = "YOUR_GCM_SENDER_ID";
        GOOGLE_PLAY_SERVICES_CLIENT_ID = "YOUR_GOOGLE_PLAY_SERVICES_CLIENT_ID";
        ITUNES_APP_ID = "YOUR_ITUNES_APP_ID";
    }
}
