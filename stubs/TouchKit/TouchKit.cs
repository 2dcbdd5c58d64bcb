// Stand-in for TouchKit (no registry serves it): a small working tap recogniser. Each frame
// with touches is a tap; taps with the right number of fingers that follow each other within
// half a second are counted, and the event is raised when the count is reached.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TKTapRecognizer
{
    const float c_MaxGapSeconds = 0.5f;

    public int numberOfTapsRequired = 1;
    public int numberOfTouchesRequired = 1;
    public event Action<TKTapRecognizer> gestureRecognizedEvent;

    int m_TapCount;
    float m_LastTapTime;

    internal void OnTap(int iTouchCount)
    {
        if (iTouchCount != numberOfTouchesRequired)
        {
            m_TapCount = 0;
            return;
        }
        if (Time.time - m_LastTapTime > c_MaxGapSeconds)
        {
            m_TapCount = 0;
        }
        m_TapCount++;
        m_LastTapTime = Time.time;
        if (m_TapCount == numberOfTapsRequired)
        {
            m_TapCount = 0;
            if (gestureRecognizedEvent != null)
            {
                gestureRecognizedEvent(this);
            }
        }
    }
}

public class TouchKit : MonoBehaviour
{
    static TouchKit s_Instance;
    List<TKTapRecognizer> m_Recognizers = new List<TKTapRecognizer>();

    public static void addGestureRecognizer(TKTapRecognizer iRecognizer)
    {
        if (s_Instance == null)
        {
            s_Instance = new GameObject("TouchKit").AddComponent<TouchKit>();
        }
        s_Instance.m_Recognizers.Add(iRecognizer);
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            foreach (TKTapRecognizer _Recognizer in m_Recognizers.ToArray())
            {
                _Recognizer.OnTap(Input.touchCount);
            }
        }
    }

    void OnDestroy()
    {
        s_Instance = null;
    }
}
