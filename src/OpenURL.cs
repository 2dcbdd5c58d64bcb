/*
 * Opens m_URL with the platform's default handler when Open is called.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour
{
    public string m_URL;

    public void Open()
    {
        Application.OpenURL( m_URL );
    }
}
