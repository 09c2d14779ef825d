/*
 * Maps string keys to Style values (a sprite plus four state colours) and falls back through a
 * chain of parent sheets when a key is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SRF.UI
{
    [Serializable]
    public class Style
    {
        public Sprite Image;
        public Color ActiveColor = Color.white;
        public Color DisabledColor = Color.white;
        public Color HoverColor = Color.white;
        public Color NormalColor = Color.white;

        /// <summary>
        /// Copies field by field, so the Sprite reference is shared with the source.
        /// </summary>
        public Style Copy()
        {
            Style style = new Style();
            style.CopyFrom(this);
            return style;
        }

        public void CopyFrom(Style style)
        {
            Image = style.Image;
            NormalColor = style.NormalColor;
            HoverColor = style.HoverColor;
            ActiveColor = style.ActiveColor;
            DisabledColor = style.DisabledColor;
        }
    }

    [Serializable]
    public class StyleSheet : ScriptableObject
    {
        [SerializeField]
        public StyleSheet Parent;

        /// <summary>
        /// Parallel to _styles: _styles[i] belongs to _keys[i].
        /// </summary>
        [SerializeField]
        private List<string> _keys = new List<string>();

        [SerializeField]
        private List<Style> _styles = new List<Style>();

        public Style GetStyle(string key, bool searchParent = true)
        {
            int index = _keys.IndexOf(key);
            if (index < 0)
            {
                // The recursive call uses the default searchParent, so the whole parent chain is
                // searched.
                if (searchParent && Parent != null)
                    return Parent.GetStyle(key);
                else
                    return null;
            }
            return _styles[index];
        }
    }
}
