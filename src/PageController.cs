/*
 * Fades a page in and out by tweening its CanvasGroup alpha with DOTween over GlobalParam's fade
 * time. FadeIn shows the page and refreshes its language objects, and clears the global transition
 * flag once alpha reaches full opacity. FadeOut deactivates the object only after alpha reaches
 * zero.
 */
using DG.Tweening;
using UnityEngine;

public class PageController : MonoBehaviour
{
    public LanguageDecider[] m_MultiLanguageObjs;

    private CanvasGroup m_CG;

    /// <summary>
    /// Reads 0 and ignores writes when Awake found no CanvasGroup.
    /// </summary>
    public float Alpha
    {
        get
        {
            if( m_CG != null )
            {
                return m_CG.alpha;
            }

            return 0;
        }

        set
        {
            if( m_CG != null )
            {
                m_CG.alpha = value;
            }
        }
    }

    private void Awake()
    {
        m_CG = GetComponent<CanvasGroup>();
    }

    public void FadeIn()
    {
        // Activating first lets Awake run on a page that started inactive, so m_CG is set before
        // the tween reads it.
        gameObject.SetActive( true );

        for( int i = 0; i < m_MultiLanguageObjs.Length; i++ )
        {
            m_MultiLanguageObjs[i].DecideLanguage();
        }

        DOTween.To( () => m_CG.alpha, x => m_CG.alpha = x, 1, GlobalParam.Instance.m_FadeTime ).OnComplete( FadeInCompleted );
    }

    public void FadeOut()
    {
        DOTween.To( () => m_CG.alpha, x => m_CG.alpha = x, 0, GlobalParam.Instance.m_FadeTime ).OnComplete( FadeOutCompleted );
    }

    private void FadeInCompleted()
    {
        GlobalParam.Instance.m_IsInTransition = false;
    }

    private void FadeOutCompleted()
    {
        gameObject.SetActive(false);
    }
}
