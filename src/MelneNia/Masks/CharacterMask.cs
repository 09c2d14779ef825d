using OpenCVForUnity;
using UnityEngine;

namespace MelneNia.Masks
{
    /// <summary>
    /// Base of every character's mask. The landmarks come in the upright camera picture, in
    /// camera pixels, which are also the world units of the camera quad; MakeVector turns them
    /// into world positions centred on the picture.
    /// </summary>
    public abstract class CharacterMask : MonoBehaviour, ICharacterMask
    {
        /// <summary>
        /// Seconds one easing step takes: one camera frame at the 20 fps the app asks for.
        /// </summary>
        public const float DefaultFrameSize = 1f / 20f;

        /// <summary>
        /// Size of the upright picture: width across, half of it, and half of its height.
        /// </summary>
        protected float width;
        protected float halfWidth;
        protected float halfHeight;

        public bool Active { get; set; }

        public abstract Roster Identifier { get; }

        /// <summary>
        /// Width and height are the camera's frame as delivered (landscape, e.g. 1280 x 720); the
        /// upright picture is turned 90 degrees, so it is height wide and width tall. The points
        /// are already in camera pixels, so scale is not needed here.
        /// </summary>
        public void AddMask(Point[] points, float width, float height, float scale)
        {
            this.width = height;
            halfWidth = height / 2f;
            halfHeight = width / 2f;

            UpdateMask(points);
        }

        public abstract void UpdateMask(Point[] points);

        public void DestroyMask()
        {
            RemoveMask();
        }

        /// <summary>
        /// Destroys whatever the mask has placed in the scene.
        /// </summary>
        protected abstract void RemoveMask();

        public string Name()
        {
            return Character.NameOf(Identifier);
        }

        protected Vector3 MakeVector(Point p)
        {
            return MakeVector(p.x, p.y);
        }

        /// <summary>
        /// Picture point to world: origin at the picture's centre, y up.
        /// </summary>
        protected Vector3 MakeVector(double x, double y)
        {
            return new Vector3((float)(x - halfWidth), (float)(halfHeight - y), 0);
        }
    }
}
