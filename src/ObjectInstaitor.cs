/*
 * On Start, loads the asset at TargetPath from Resources asynchronously. It instantiates the asset
 * under this object, keeping local coordinates, and tweens the new object's scale from zero to one
 * over 0.3 s.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;

public class ObjectInstaitor : MonoBehaviour
{
    public string TargetPath;

    public void Start()
    {
        if (string.IsNullOrEmpty(TargetPath))
            return;

        Resources.LoadAsync(TargetPath).AsAsyncOperationObservable()
            .Subscribe(x =>
            {
                // Ignores notifications before loading finishes and does nothing when no asset
                // exists at that path; AddTo(this) ends the subscription when this object is
                // destroyed.
                if (!x.isDone)
                    return;
                if (x.asset == null)
                    return;

                var go = Instantiate(x.asset as GameObject);
                go.transform.SetParent(transform, false);
                go.transform.localScale = Vector3.zero;
                go.transform.DOScale(Vector3.one, 0.3f);

            }).AddTo(this);

    }


}
