// Stand-in for SRF: SRMonoBehaviour, a MonoBehaviour that caches its GameObject.
using UnityEngine;

namespace SRF
{
    public abstract class SRMonoBehaviour : MonoBehaviour
    {
        private GameObject _cachedGameObject;

        public GameObject CachedGameObject
        {
            get
            {
                if (_cachedGameObject == null)
                    _cachedGameObject = gameObject;
                return _cachedGameObject;
            }
        }
    }
}
