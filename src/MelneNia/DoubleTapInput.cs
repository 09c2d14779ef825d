using UnityEngine;
#if UNITY_5_3
using UnityEngine.SceneManagement;
#endif
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace MelneNia
{
    [AddComponentMenu("DorvoLio/DoubleTapInputField")]
    public class DoubleTapInput : InputField
    {
        public override void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.clickCount == 2)
            {
                Debug.Log("Double click");
                ActivateInputField();
            }
        }

        public override void OnSelect(BaseEventData eventData)
        { }
    }
}
