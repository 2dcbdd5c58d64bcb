/*
 * UIState values double as indexes into FlowControl's page lists; Max marks no page.
 */
using UnityEngine;

public class GlobalEnum
{
    public enum UIState
    {
        Start,
        Connecting,
        LanguageSelect,
        MainMenu,
        Help,
        Scan,
        QRCode,
        Max
    };

    public enum Language
    {
        CHS,
        ENG,
        JPN,
        CHT
    };
}
