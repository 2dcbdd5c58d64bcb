/*
 * Plays a DOTween sequence on one target: it rises while rotating, then squashes, with a relative
 * sideways move spanning both, looped four times back and forth.
 */
using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour
{

    public Transform target;

    private void Start()
    {
        Sequence seq = DOTween.Sequence(); // Create a Sequence

        seq.Append(target.DOMoveY(2, 1));
        seq.Join(target.DORotate(new Vector3(0f, 135f, 0f), 1f, RotateMode.Fast));
        seq.Append(target.DOScaleY(0.2f, 1f));

        seq.Insert(0, target.DOMoveX(4, seq.Duration()).SetRelative());

        seq.SetLoops(4, LoopType.Yoyo); // Loop the entire Sequence
    }
}
