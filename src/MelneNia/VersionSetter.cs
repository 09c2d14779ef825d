/*
 * Fills a UI label at start with the shared version string, prefixed "Versão ".
 */
using UnityEngine;

using UnityEngine.UI;

namespace MelneNia
{
    public class VersionSetter : MonoBehaviour
    {
        public Text LabelVersion;

        void Start()
        {
            LabelVersion.text = "Versão " + VersionCode.version;
        }
    }
}
