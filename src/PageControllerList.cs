/*
 * Serializable wrapper that holds a list of PageController objects as one field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Networking;
using DG.Tweening;

[Serializable]
public class PageControllerList
{
    public List<PageController> m_PageControllerList;
}
