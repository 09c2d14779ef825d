using UnityEngine;
using DG.Tweening;

namespace MelneNia.Animations
{
    public class CoroaOlivia : MonoBehaviour
    {
        void NOTStart()
        {
            // Runs 3.5 s in all: 1 s in to the origin, a 1.5 s hold, then 1 s out to (10, 2, 0).
            Sequence seq = DOTween.Sequence();     //Create the sequence
            seq.Append(transform.DOMove(new Vector3(0, 0, 0), 1).SetEase(Ease.OutQuint)); //Move at the center
            seq.AppendInterval(1.5f);// Interval of 1.5f
            seq.Append(transform.DOMove(new Vector3(10, 2, 0), 1).SetEase(Ease.InQuint));  //Move up and exit
            seq.SetAutoKill(true); //By default it's set to true
        }
    }
}
