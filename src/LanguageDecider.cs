/*
 * Shows each LanguageMarker whose language equals GlobalParam's current language and hides all
 * others, so all are hidden when none match; the language is read only when called.
 */
using UnityEngine;

public class LanguageDecider : MonoBehaviour
{
    public LanguageMarker[] m_LanguageMarkers;

    public void DecideLanguage()
    {
        for (int i = 0; i < m_LanguageMarkers.Length; i++)
        {
            if (m_LanguageMarkers[i].m_Language == GlobalParam.Instance.m_CurLanguage)
            {
                m_LanguageMarkers[i].gameObject.SetActive(true);
            }
            else
            {
                m_LanguageMarkers[i].gameObject.SetActive(false);
            }
        }
    }
}
