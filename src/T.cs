/*
 * Translates strings by looking them up in a table for the language GameUtils reports, and builds
 * that table when the shared instance is first used. Get and the static shortcut _ both go through
 * Instance. Because init is private and runs only when instance is null, the table is built once
 * per process.
 */
using UnityEngine;
using System.Collections.Generic;

public class T
{
    private static T instance = null;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new T();
                instance.init();
            }
            return instance;
        }
    }

    // cache current language and translation here 
    private static int currentLanguage = Constants.LANGUAGE_ENGLISH;
    /// <summary>
    /// Stays null when no translations exist for the current language, and Get then returns every
    /// input unchanged.
    /// </summary>
    private static Dictionary<string, string> currentTranslation = null;

    public int CurrentLanguage
    {
        get { return currentLanguage; }
        private set { currentLanguage = value; }
    }

    void init()
    {
        // update current language and translation
        currentLanguage = GameUtils.GetLanguage();
        currentTranslation = null;
        if (Constants.getTRANSLATIONS().ContainsKey(currentLanguage))
        {
            currentTranslation = new Dictionary<string, string>();
            foreach (Constants.ExportTranslationItem item in Constants.getTRANSLATIONS()[currentLanguage].translations)
            {
                // The indexer is used instead of Add, so a duplicate original keeps its last
                // translation instead of throwing.
                currentTranslation[item.original] = item.translated;
            }
        }
    }

    public string Get(string txt)
    {
        if (currentTranslation == null)
        {
            return txt;
        }
        // Missing keys fall back to the input text, so an untranslated label shows exactly as
        // written.
        if (currentTranslation.ContainsKey(txt))
        {
            return currentTranslation[txt];
        }
        return txt;
    }

    static public string _(string txt)
    {
        return T.Instance.Get(txt);
    }
}
