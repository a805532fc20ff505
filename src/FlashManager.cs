/*
 * A Unity component holding page parameters and in-app purchase prices. It is found as an existing
 * scene object, not created on demand. Its parameters arrive through SetParams, which sets
 * paramsInitialized once both values are read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class FlashManager : MonoBehaviour
{
    private object responder;

    public bool paramsInitialized = false;
    public string GAME_DATA = string.Empty;
    public string LANGUAGE = string.Empty;

    protected Dictionary<string, string> iapPrices = new Dictionary<string, string>();

    private FlashManager() {}

    private static FlashManager instance = null;

    public static FlashManager Instance
    {
        get {
            // Looks for a root object named FlashManager. It returns null when the scene has none,
            // and a found object is kept alive across scene loads.
            if (instance == null) {
                GameObject managerGameObj = GameObject.Find("/FlashManager");
                if (managerGameObj != null) {
                    instance = managerGameObj.GetComponent<FlashManager>();
                    DontDestroyOnLoad(managerGameObj);
                }
            }

            return instance;
        }
    }

    public void init() {
    }

    public string GetPrice(string sku)
    {
        // An unknown SKU gives null rather than throwing.
        if (!iapPrices.ContainsKey(sku)) {
            return null;
        }

        return iapPrices[sku];
    }

    /// <summary>
    /// The page's parameters: the player's sync answer as GAME_DATA, and LANGUAGE.
    /// </summary>
    public void SetParams(object param) {
        Utils.DebugLog("SetParams");
        Dictionary<string, object> p = (Dictionary<string, object>) param;
        GAME_DATA = (string) p["GAME_DATA"];
        LANGUAGE = (string) p["LANGUAGE"];
        // A missing key or a non-string value throws before this line, so the flag stays false.
        paramsInitialized = true;
    }

    public void LoadingDone() {

    }

    public string ExternalCall(string functionName, string parameters = "") {
        return null;
    }

    public void ExternalCallCallback(object param) {

    }

    IEnumerator MakeScreenshotDelayed()
    {
        // Waits until the frame has finished rendering before calling ScreenshotCallback.
        yield return new WaitForEndOfFrame();
        ScreenshotCallback();
    }

    public bool ScreenshotCallback()
    {
        return true;
    }
}
