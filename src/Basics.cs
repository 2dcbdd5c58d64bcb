using UnityEngine;
using DG.Tweening;

public class Basics : MonoBehaviour
{
    public Transform cubeA;
    public Transform cubeB;
    private void Start()
    {
        // Safe mode off, tween capacity recycling on, and only errors are logged.
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        // start relative animation
        cubeA.DOMove(new Vector3(-2, 2, 0), 1)
             .SetRelative()
             .SetLoops(-1, LoopType.Yoyo);

        // same thing using ToExtensions (doesn't need the Transform target)
        DOTween.To(() => cubeB.position,
                   x => cubeB.position = x,
                   new Vector3(-2, 2, 0), 1)
             .SetRelative()
             .SetLoops(-1, LoopType.Yoyo);
    }
}
