/*
 * Compares the screen aspect ratio with the template's at startup. Depending on whether the screen
 * is wider, about equal or narrower, it sets the CanvasScaler match mode, the opening video's fit,
 * and the size and position of filler bars that cover the space outside the template. Start lays
 * the bars out and caches their images. ShowFill then fades all four together, so it needs Start
 * to have run first.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CanvasScaleDecider : MonoBehaviour
{
    public RectTransform m_TopFill;
    public RectTransform m_BottomFill;
    public RectTransform m_LeftFill;
    public RectTransform m_RightFill;

    private static CanvasScaleDecider s_Instance;
    public static CanvasScaleDecider Instance => s_Instance;

    public bool m_IsWideScreen;
    /// <summary>
    /// Ratio differences within this margin count as equal.
    /// </summary>
    private float m_Epsilon = 0.05f;

    private Image m_TopFillImage;
    private Image m_BottomFillImage;
    private Image m_LeftFillImage;
    private Image m_RightFillImage;

    void Awake()
    {
        s_Instance = this;
    }

    void Start()
    {
        CanvasScaler _CanvasScaler = GetComponent<CanvasScaler>();

        float _ScreenW = UnityEngine.Screen.width;
        float _ScreenH = UnityEngine.Screen.height;

        float _TemplateRatio = GlobalParam.Instance.m_TemplateWidth / GlobalParam.Instance.m_TemplateHeight;
        float _ScreenRatio = _ScreenW / _ScreenH;
        float _RatioDiff = _ScreenRatio - _TemplateRatio;

        // With a 1920x1080 template and a 2400x1080 screen, the difference is about 0.44, so side
        // bars are used: the factor is 1, 480 units are left over, and each bar is 240 by 1080 and
        // centred at x = (1920 + 240) / 2 = 1080, just beyond the template edge at 960.
        if(_RatioDiff>m_Epsilon)
        {
            m_IsWideScreen = true;
            // A match of 1 scales the canvas by screen height, so the template height fills the
            // screen.
            _CanvasScaler.matchWidthOrHeight = 1.0f;

            GlobalParam.Instance.m_OpeningVideoPlayer.aspectRatio = UnityEngine.Video.VideoAspectRatio.FitVertically;

            float _Factor = _ScreenH / GlobalParam.Instance.m_TemplateHeight;
            float _ScreenW_Current = _ScreenW / _Factor;
            float _LeftOverW = _ScreenW_Current - GlobalParam.Instance.m_TemplateWidth;
            float _HalfLeftOverW = _LeftOverW * 0.5f;

            Vector2 _FillSize = new Vector2(_HalfLeftOverW, GlobalParam.Instance.m_TemplateHeight);
            float _FillPosX = (GlobalParam.Instance.m_TemplateWidth + _HalfLeftOverW) * 0.5f;

            m_RightFill.sizeDelta = _FillSize;
            m_RightFill.anchoredPosition = new Vector2(_FillPosX, 0);
            
            m_LeftFill.sizeDelta = _FillSize;
            m_LeftFill.anchoredPosition = new Vector2(-_FillPosX, 0);
            
            m_TopFill.gameObject.SetActive(false);
            m_BottomFill.gameObject.SetActive(false);
        }
        else if(Mathf.Abs(_RatioDiff) < m_Epsilon)
        {
            m_IsWideScreen = true;
            GlobalParam.Instance.m_OpeningVideoPlayer.aspectRatio = UnityEngine.Video.VideoAspectRatio.FitVertically;

            float _WidthExt = 120f;
            Vector2 _FillSize = new Vector2(_WidthExt, GlobalParam.Instance.m_TemplateHeight);
            float _FillPosX = (GlobalParam.Instance.m_TemplateWidth + _WidthExt) * 0.5f;

            m_RightFill.sizeDelta = _FillSize;
            m_RightFill.anchoredPosition = new Vector2(_FillPosX, 0);

            m_LeftFill.sizeDelta = _FillSize;
            m_LeftFill.anchoredPosition = new Vector2(-_FillPosX, 0);

            m_TopFill.gameObject.SetActive(false);
            m_BottomFill.gameObject.SetActive(false);
        }
        else//ScreenRatio<TemplateRatio
        {
            m_IsWideScreen = false;
            _CanvasScaler.matchWidthOrHeight = 0f;
            GlobalParam.Instance.m_OpeningVideoPlayer.aspectRatio = UnityEngine.Video.VideoAspectRatio.FitHorizontally;

            // A 1440x1080 screen against a 1920x1080 template gives a factor of 0.75, a height of
            // 1440 template units, 360 units left over, and top and bottom bars of 1920 by 180.
            float _Factor = _ScreenW / GlobalParam.Instance.m_TemplateWidth;
            float _ScreenH_Current = _ScreenH / _Factor;
            float _LeftOverH = _ScreenH_Current - GlobalParam.Instance.m_TemplateHeight;
            float _HalfLeftOverH = _LeftOverH * 0.5f;

            Vector2 _FillSize = new Vector2(GlobalParam.Instance.m_TemplateWidth, _HalfLeftOverH);
            // Bar centre sits half the template height plus half a bar from the middle.
            float _FillPosY = (GlobalParam.Instance.m_TemplateHeight + _HalfLeftOverH) * 0.5f;

            m_TopFill.sizeDelta = _FillSize;
            m_TopFill.anchoredPosition = new Vector2(0, _FillPosY);

            m_BottomFill.sizeDelta = _FillSize;
            m_BottomFill.anchoredPosition = new Vector2(0, -_FillPosY);

            m_LeftFill.gameObject.SetActive(false);
            m_RightFill.gameObject.SetActive(false);
        }

        // Images are fetched for all four bars, including deactivated ones, since ShowFill tweens
        // every one.
        m_TopFillImage = m_TopFill.GetComponent<Image>();
        m_BottomFillImage = m_BottomFill.GetComponent<Image>();
        m_LeftFillImage = m_LeftFill.GetComponent<Image>();
        m_RightFillImage = m_RightFill.GetComponent<Image>();
    }

    public void ShowFill(bool iIsShow, float iFadeTime = 1.0f)
    {
        Color _TargetColor = m_TopFillImage.color;
        if (iIsShow == true)
            _TargetColor.a = 1;
        else
            _TargetColor.a = 0;

        // Every bar fades towards the top bar's colour with the new alpha, so all four end with
        // that RGB.
        DOTween.To(() => m_TopFillImage.color, x => m_TopFillImage.color = x, _TargetColor, iFadeTime);
        DOTween.To(() => m_BottomFillImage.color, x => m_BottomFillImage.color = x, _TargetColor, iFadeTime);
        DOTween.To(() => m_LeftFillImage.color, x => m_LeftFillImage.color = x, _TargetColor, iFadeTime);
        DOTween.To(() => m_RightFillImage.color, x => m_RightFillImage.color = x, _TargetColor, iFadeTime);
    }
}
