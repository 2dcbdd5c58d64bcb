/*
 * Opens the address in m_Link with the platform's default handler.
 */
using UnityEngine;

public class MoreInfo : MonoBehaviour
{
    public string m_Link;

    public void OpenLink()
    {
        Application.OpenURL(m_Link);
    }
}
