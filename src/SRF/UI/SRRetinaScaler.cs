/*
 * On start, switches the sibling CanvasScaler to a constant pixel size scaled by RetinaScale when
 * the screen DPI exceeds ThresholdDpi. For example, 326 DPI against the default 250 gives scale 2.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine.EventSystems;

namespace SRF.UI
{
    using UnityEngine.UI;

    [AddComponentMenu("SRF/UI/Retina Scaler")]
    [RequireComponent(typeof(CanvasScaler))]
    public class SRRetinaScaler : SRMonoBehaviour
    {
        [SerializeField]
        private float _retinaScale = 2;
        [SerializeField]
        private int _thresholdDpi = 250;

        public int ThresholdDpi
        {
            get { return _thresholdDpi; }
        }

        public float RetinaScale
        {
            get { return _retinaScale; }
        }

        void Start()
        {
            var dpi = Screen.dpi;
            // Unity reports 0 when the DPI is unknown, so in that case the scaler is left as
            // configured.
            if (dpi <= 0) return;

            if (dpi > ThresholdDpi)
            {
                var scaler = GetComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
                // Runs only once, so later DPI changes are not tracked.
                scaler.scaleFactor = RetinaScale;
            }
        }
    }
}
