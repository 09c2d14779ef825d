using UnityEngine;
#if UNITY_5_3
using UnityEngine.SceneManagement;
#endif
using OpenCVForUnity;
using System.Collections.Generic;
using UnityEngine.UI;
using MelneNia;

namespace MelneNia
{
    public class Character : MonoBehaviour
    {
        public Roster Identifier;
        public Transform Eyes;
        public Transform LeftEar;
        public Transform RightEar;
        public Transform Nose;
        public bool Active;

        private static Dictionary<Roster, string> names = new Dictionary<Roster, string>()
        {
            {Roster.AppleWhite, "Apple White"},
            {Roster.HomerSimpson, "Homer Simpson"},
            {Roster.SubZero, "Sub-Zero"},
            {Roster.TitioAvo, "Titio Avô"},
            {Roster.Garfield, "Garfield"},
            {Roster.Snoopy, "Snoopy"},
            {Roster.Chaves, "Chaves"},
            {Roster.Olivia, "Olívia"},
            {Roster.HelloKitty, "Hello Kitty"},
            {Roster.Finn, "Finn" },
            {Roster.Kratos, "Kratos"},
            {Roster.TwilightSparkle, "Twilight Sparkle"},
            {Roster.MonicaToy, "Mônica Toy"},
        };

        public string Name
        {
            get { return NameOf(Identifier); }
        }

        /// <summary>
        /// Display name of a character; the masks' Name() reads it here too.
        /// </summary>
        public static string NameOf(Roster identifier)
        {
            return names[identifier];
        }

        public virtual void RemoveMask()
        {
            Debug.Log("Removing...");
        }

        public virtual void AddMask(Point[] points2D, float width, float height)
        {

        }

        public virtual void UpdateMask(Point[] points2D)
        {

        }
    }
}
