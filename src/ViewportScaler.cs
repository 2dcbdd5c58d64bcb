/*
 * Shrinks the attached camera's viewport by a gap on both the left and right sides, scaled to the
 * template width.
 */
using UnityEngine;

public class ViewportScaler : MonoBehaviour
{
    public int m_GapWidth;
    // Use this for initialization
    void Start()
    {
        Camera cam = GetComponent<Camera>();
        float normalizeWidth = m_GapWidth / GlobalParam.Instance.m_TemplateWidth;
        cam.rect = new Rect(normalizeWidth, 0f, 1f - normalizeWidth * 2, 1f);
    }

}
