/*
 * Tags a GameObject with the language under which LanguageDecider shows it.
 */
using UnityEngine;

public class LanguageMarker : MonoBehaviour
{
    public GlobalEnum.Language m_Language;
}
