/*
 * Checks page navigation and screen fitting through Harness. The first test picks a language and
 * walks the menu through a fixed list of page changes, each time waiting until the new page is
 * fully shown and the old one inactive. It then checks the title of the chosen language. The
 * second test builds a fresh server-less scene for three screen sizes and checks how the canvas,
 * fill bars, opening video, curtain and camera viewport are fitted.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// Page switching with languages, and fitting the screen.
/// </summary>
public class PageTests
{
    /// <summary>
    /// Gives the first page controller listed for a UI state, the same one Harness.Shown checks.
    /// </summary>
    static PageController Page(GlobalEnum.UIState iPage)
    {
        return FlowControl.Instance.m_AllPageControllers[(int)iPage].m_PageControllerList[0];
    }

    /// <summary>
    /// Returns the text of each LanguageMarker that FindObjectsOfType returns; the test expects
    /// exactly one, the main menu's title.
    /// </summary>
    static string[] ShownTitles()
    {
        return Object.FindObjectsOfType<LanguageMarker>().Select(iMarker => iMarker.GetComponent<Text>().text).ToArray();
    }

    [Fact]
    public void PagesFadeInTurnAndShowTheChosenLanguage()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            _Host.Launch();
            _Host.Do("click FlowControl.LanguageSelected 1");
            Assert.Equal(GlobalEnum.Language.ENG, GlobalParam.Instance.m_CurLanguage);
            // While the fade runs, the guarded handlers do nothing.
            _Host.Do("click FlowControl.ShowHelpInfo");
            _Host.Until(() => Harness.Shown(GlobalEnum.UIState.MainMenu));
            Assert.False(Page(GlobalEnum.UIState.LanguageSelect).gameObject.activeInHierarchy);
            Assert.False(Page(GlobalEnum.UIState.Help).gameObject.activeInHierarchy);
            Assert.Equal(new[] { "Insect AR" }, ShownTitles());

            // Each pair is a FlowControl handler and the page it must lead to. The last pair
            // switches to language 2, so the title check after the loop sees the other language.
            string[][] _Steps =
            {
                new[] { "ShowHelpInfo", "Help" }, new[] { "HideHelpInfo", "MainMenu" },
                new[] { "ShowQRCode", "QRCode" }, new[] { "HideQRCode", "MainMenu" },
                new[] { "BackToLanguageSelect", "LanguageSelect" }, new[] { "LanguageSelected 2", "MainMenu" }
            };
            GlobalEnum.UIState _Previous = GlobalEnum.UIState.MainMenu;
            foreach (string[] _Step in _Steps)
            {
                // Turns the page name into its UIState, e.g. "Help" gives GlobalEnum.UIState.Help.
                GlobalEnum.UIState _Page = (GlobalEnum.UIState)System.Enum.Parse(typeof(GlobalEnum.UIState), _Step[1]);
                _Host.Do("click FlowControl." + _Step[0]);
                // The lambda reads _Previous before it moves on, since Until returns only once the
                // condition holds or fails the test.
                _Host.Until(() => Harness.Shown(_Page) && !Page(_Previous).gameObject.activeInHierarchy);
                _Previous = _Page;
            }
            Assert.Equal(new[] { "昆虫図鑑" }, ShownTitles());
        }
    }

    [Fact]
    public void ScreensWiderLikeAndNarrowerThanTheTemplateAreFitted()
    {
        // Screen, canvas match, fill size and position (side fills for the first two), video fit.
        object[][] _Cases =
        {
            new object[] { 2400, 1080, 1f, new Vector2(240f, 1080f), 1080f, VideoAspectRatio.FitVertically },
            new object[] { 1920, 1080, 0f, new Vector2(120f, 1080f), 1020f, VideoAspectRatio.FitVertically },
            new object[] { 1440, 1080, 0f, new Vector2(1920f, 180f), 630f, VideoAspectRatio.FitHorizontally }
        };
        // With a height of 1080, a screen counts as wide above 1440 pixels. For example, 2400
        // expects a height match of 1 and side fills of 240 by 1080 at ±1080, while 1440 expects
        // top and bottom fills of 1920 by 180 at ±630.
        foreach (object[] _Case in _Cases)
        {
            int _Width = (int)_Case[0];
            // Each case gets its own Harness, since the screen size is given when the scene is
            // built; null serves no folder.
            using (Harness _Host = new Harness(null, _Width, (int)_Case[1]))
            {
                CanvasScaleDecider _Decider = CanvasScaleDecider.Instance;
                bool _IsWide = _Width > 1440;
                RectTransform _Fill = _IsWide ? _Decider.m_RightFill : _Decider.m_TopFill;
                RectTransform _Opposite = _IsWide ? _Decider.m_LeftFill : _Decider.m_BottomFill;
                Assert.Equal((float)_Case[2], _Decider.GetComponent<CanvasScaler>().matchWidthOrHeight);
                // Vectors are compared as text, so both sides pass through the same Vector2
                // formatting.
                Assert.Equal(_Case[3].ToString(), _Fill.sizeDelta.ToString());
                float _Position = (float)_Case[4];
                Assert.Equal((_IsWide ? new Vector2(_Position, 0f) : new Vector2(0f, _Position)).ToString(), _Fill.anchoredPosition.ToString());
                Assert.Equal((_IsWide ? new Vector2(-_Position, 0f) : new Vector2(0f, -_Position)).ToString(), _Opposite.anchoredPosition.ToString());
                Assert.Equal(_IsWide, _Decider.m_IsWideScreen);
                Assert.Equal(!_IsWide, _Decider.m_TopFill.gameObject.activeInHierarchy);
                Assert.Equal(_IsWide, _Decider.m_LeftFill.gameObject.activeInHierarchy);
                Assert.Equal((VideoAspectRatio)_Case[5], GlobalParam.Instance.m_OpeningVideoPlayer.aspectRatio);
                // The curtain's scale follows the width only, e.g. 2400 gives 2400 / 1920 × 1.1 =
                // 1.375, checked to four places.
                Assert.Equal(_Width / 1920f * 1.1f, Object.FindObjectsOfType<CurtainModifier>()[0].m_CanvasScaler.scaleFactor, 4);
                // The viewport is the same in all cases, a centred band: 0.0625 + 0.875 + 0.0625 =
                // 1.
                Assert.Equal(new Rect(0.0625f, 0f, 0.875f, 1f).ToString(), Object.FindObjectsOfType<ViewportScaler>()[0].GetComponent<Camera>().rect.ToString());

                // Only the 1920 case checks the top fill fading out on scanning and back in on the
                // main menu, although in this wide case that fill is inactive.
                if (_Width == 1920)
                {
                    Image _Image = _Decider.m_TopFill.GetComponent<Image>();
                    _Host.Do("click FlowControl.StartScan");
                    _Host.Until(() => _Image.color.a == 0f);
                    _Host.Do("click FlowControl.BackToMain");
                    _Host.Until(() => _Image.color.a == 1f);
                }
            }
        }
    }
}
