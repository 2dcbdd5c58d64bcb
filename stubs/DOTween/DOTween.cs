// Stand-in for DOTween (DG.Tweening; no registry serves it): a small working tween engine that
// runs on the engine stand-in's frames. A tween goes linearly from its value at start to the
// end value (start plus value when relative), the setter gets the exact end value last; loops
// of -1 run for ever and Yoyo goes back and forth; OnComplete runs after the last loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T iValue);
    public delegate void TweenCallback();

    public enum LoopType
    {
        Yoyo
    }

    public enum LogBehaviour
    {
        ErrorsOnly
    }

    public enum RotateMode
    {
        Fast
    }

    public class Tween
    {
        protected float m_Duration;
        protected bool m_IsRelative;
        int m_Loops = 1;
        bool m_IsYoyo;
        TweenCallback m_OnComplete;
        float m_Position;
        internal bool m_IsStarted;
        internal bool m_IsActive = true;

        public Tween SetRelative()
        {
            m_IsRelative = true;
            return this;
        }

        public Tween SetLoops(int iLoops, LoopType iLoopType)
        {
            m_Loops = iLoops;
            m_IsYoyo = iLoopType == LoopType.Yoyo;
            return this;
        }

        public Tween OnComplete(TweenCallback iAction)
        {
            m_OnComplete = iAction;
            return this;
        }

        /// <summary>
        /// Stops the tween where it is, or at its end when iComplete is set.
        /// </summary>
        public void Kill(bool iComplete)
        {
            if (m_IsActive && iComplete)
            {
                Advance(float.MaxValue);
            }
            m_IsActive = false;
        }

        internal float FullDuration
        {
            get { return m_Duration * m_Loops; }
        }

        /// <summary>
        /// Moves the play head on by iDelta seconds; ends the tween after its last loop.
        /// </summary>
        internal void Advance(float iDelta)
        {
            m_Position += iDelta;
            bool _IsDone = m_Loops >= 0 && m_Position >= FullDuration;
            if (_IsDone)
            {
                m_Position = FullDuration;
            }
            Goto(m_Position);
            if (_IsDone)
            {
                m_IsActive = false;
                if (m_OnComplete != null)
                {
                    m_OnComplete();
                }
            }
        }

        /// <summary>
        /// Shows the tween at a time counted over all its loops.
        /// </summary>
        internal void Goto(float iPosition)
        {
            if (!m_IsStarted)
            {
                m_IsStarted = true;
                Begin();
            }
            if (m_Duration <= 0f)
            {
                Apply(0f);
                return;
            }
            int _Loop = (int)(iPosition / m_Duration);
            float _Time = iPosition - _Loop * m_Duration;
            if (_Loop > 0 && _Time <= 0f)
            {
                _Loop--;
                _Time = m_Duration;
            }
            Apply(m_IsYoyo && _Loop % 2 == 1 ? m_Duration - _Time : _Time);
        }

        protected virtual void Begin()
        {
        }

        protected virtual void Apply(float iTime)
        {
        }
    }

    class Tweener<T> : Tween
    {
        DOGetter<T> m_Getter;
        DOSetter<T> m_Setter;
        T m_EndValue;
        T m_StartValue;
        T m_TargetValue;
        Func<T, T, float, T> m_Lerp;
        Func<T, T, T> m_Add;

        internal Tweener(DOGetter<T> iGetter, DOSetter<T> iSetter, T iEndValue, float iDuration, Func<T, T, float, T> iLerp, Func<T, T, T> iAdd)
        {
            m_Getter = iGetter;
            m_Setter = iSetter;
            m_EndValue = iEndValue;
            m_Duration = iDuration;
            m_Lerp = iLerp;
            m_Add = iAdd;
        }

        protected override void Begin()
        {
            m_StartValue = m_Getter();
            m_TargetValue = m_IsRelative ? m_Add(m_StartValue, m_EndValue) : m_EndValue;
        }

        protected override void Apply(float iTime)
        {
            float _Fraction = m_Duration <= 0f ? 1f : iTime / m_Duration;
            // Easing is always linear in this stub, whereas DOTween eases new tweens with OutQuad
            // unless its default ease is changed.
            m_Setter(_Fraction >= 1f ? m_TargetValue : m_Lerp(m_StartValue, m_TargetValue, _Fraction));
        }
    }

    /// <summary>
    /// Runs its tweens on one time line; each starts when the play head first reaches it.
    /// </summary>
    public class Sequence : Tween
    {
        List<Tween> m_Tweens = new List<Tween>();
        List<float> m_Starts = new List<float>();
        float m_LastStart;

        public Sequence Append(Tween iTween)
        {
            return Insert(Duration(), iTween);
        }

        public Sequence Join(Tween iTween)
        {
            return Insert(m_LastStart, iTween);
        }

        public Sequence Insert(float iTime, Tween iTween)
        {
            DOTween.Remove(iTween);
            m_Tweens.Add(iTween);
            m_Starts.Add(iTime);
            m_LastStart = iTime;
            m_Duration = Math.Max(m_Duration, iTime + iTween.FullDuration);
            return this;
        }

        public float Duration()
        {
            return m_Duration;
        }

        protected override void Apply(float iTime)
        {
            for (int i = 0; i < m_Tweens.Count; i++)
            {
                float _Time = iTime - m_Starts[i];
                if (_Time >= 0f || m_Tweens[i].m_IsStarted)
                {
                    m_Tweens[i].Goto(Math.Max(0f, Math.Min(_Time, m_Tweens[i].FullDuration)));
                }
            }
        }
    }

    public static class DOTween
    {
        static List<Tween> s_Tweens = new List<Tween>();
        static DOTweenComponent s_Component;

        /// <summary>
        /// All three arguments are ignored here. DOTween itself uses them to set recycling, safe
        /// mode and log behaviour. This call only makes sure the updating object exists.
        /// </summary>
        public static void Init(bool iRecycleAllByDefault, bool iUseSafeMode, LogBehaviour iLogBehaviour)
        {
            Start();
        }

        public static Tween To(DOGetter<float> iGetter, DOSetter<float> iSetter, float iEndValue, float iDuration)
        {
            return Play(new Tweener<float>(iGetter, iSetter, iEndValue, iDuration, (iA, iB, iT) => iA + (iB - iA) * iT, (iA, iB) => iA + iB));
        }

        public static Tween To(DOGetter<Color> iGetter, DOSetter<Color> iSetter, Color iEndValue, float iDuration)
        {
            return Play(new Tweener<Color>(iGetter, iSetter, iEndValue, iDuration,
                (iA, iB, iT) => new Color(iA.r + (iB.r - iA.r) * iT, iA.g + (iB.g - iA.g) * iT, iA.b + (iB.b - iA.b) * iT, iA.a + (iB.a - iA.a) * iT),
                (iA, iB) => new Color(iA.r + iB.r, iA.g + iB.g, iA.b + iB.b, iA.a + iB.a)));
        }

        public static Tween To(DOGetter<Vector3> iGetter, DOSetter<Vector3> iSetter, Vector3 iEndValue, float iDuration)
        {
            return Play(new Tweener<Vector3>(iGetter, iSetter, iEndValue, iDuration, (iA, iB, iT) => iA + (iB - iA) * iT, (iA, iB) => iA + iB));
        }

        public static Sequence Sequence()
        {
            return Play(new Sequence());
        }

        internal static T Play<T>(T iTween) where T : Tween
        {
            Start();
            s_Tweens.Add(iTween);
            return iTween;
        }

        internal static void Remove(Tween iTween)
        {
            s_Tweens.Remove(iTween);
        }

        static void Start()
        {
            if (s_Component == null)
            {
                s_Component = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            }
        }

        internal static void Update(float iDelta)
        {
            foreach (Tween _Tween in s_Tweens.ToArray())
            {
                if (_Tween.m_IsActive)
                {
                    _Tween.Advance(iDelta);
                }
                if (!_Tween.m_IsActive)
                {
                    s_Tweens.Remove(_Tween);
                }
            }
        }

        internal static void Clear()
        {
            s_Tweens.Clear();
            s_Component = null;
        }
    }

    /// <summary>
    /// Moves the tweens on each frame; destroying it with the scene drops them.
    /// </summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update(Time.deltaTime);
        }

        void OnDestroy()
        {
            // DOTween keeps its own updating object across scene loads, so its tweens survive a
            // scene change. In this stub that object is destroyed along with the rest of the
            // scene, and every tween is dropped.
            DOTween.Clear();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform iTarget, Vector3 iEndValue, float iDuration)
        {
            return DOTween.To(() => iTarget.position, iValue => iTarget.position = iValue, iEndValue, iDuration);
        }

        public static Tween DOMoveX(this Transform iTarget, float iEndValue, float iDuration)
        {
            return DOTween.To(() => iTarget.position.x, iValue => iTarget.position = new Vector3(iValue, iTarget.position.y, iTarget.position.z), iEndValue, iDuration);
        }

        public static Tween DOMoveY(this Transform iTarget, float iEndValue, float iDuration)
        {
            return DOTween.To(() => iTarget.position.y, iValue => iTarget.position = new Vector3(iTarget.position.x, iValue, iTarget.position.z), iEndValue, iDuration);
        }

        public static Tween DOScaleY(this Transform iTarget, float iEndValue, float iDuration)
        {
            return DOTween.To(() => iTarget.localScale.y, iValue => iTarget.localScale = new Vector3(iTarget.localScale.x, iValue, iTarget.localScale.z), iEndValue, iDuration);
        }

        /// <summary>
        /// Fast turns each angle the shorter way round.
        /// </summary>
        public static Tween DORotate(this Transform iTarget, Vector3 iEndValue, float iDuration, RotateMode iMode)
        {
            return DOTween.Play(new Tweener<Vector3>(() => iTarget.eulerAngles, iValue => iTarget.eulerAngles = iValue, iEndValue, iDuration,
                (iA, iB, iT) => iA + new Vector3(Shorter(iB.x - iA.x), Shorter(iB.y - iA.y), Shorter(iB.z - iA.z)) * iT, (iA, iB) => iA + iB));
        }

        static float Shorter(float iAngle)
        {
            float _Angle = iAngle % 360f;
            return _Angle > 180f ? _Angle - 360f : (_Angle < -180f ? _Angle + 360f : _Angle);
        }
    }
}
