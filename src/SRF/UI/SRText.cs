/*
 * A UI Text that raises LayoutDirty with itself after the base marks its layout dirty, so
 * listeners can react to layout changes.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace SRF.UI
{
    using UnityEngine.UI;

    [AddComponentMenu("SRF/UI/SRText")]
    public class SRText : Text
    {
        public event Action<SRText> LayoutDirty;

        public override void SetLayoutDirty()
        {
            base.SetLayoutDirty();
            if (LayoutDirty != null)
                LayoutDirty.Invoke(this);
        }
    }
}
