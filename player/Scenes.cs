// Stand-in for the Unity player's scene files: each scene of the app set up in code.
using System;
using System.Linq;
using System.Reflection;
using MelneNia.Masks;
using SomeTimeLeft.Plugins;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace MelneNia.Player
{
    /// <summary>
    /// The app's scenes, set up in code as the scene files would: the objects, names, tags and
    /// references that the scripts look up.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// One scene per character, named as the carousel's buttons are, in the carousel's order.
        /// </summary>
        public static readonly Type[] Characters =
        {
            typeof(HomerSimpson), typeof(SubZero), typeof(TitioAvo), typeof(Garfield), typeof(Chaves), typeof(Olivia),
            typeof(HelloKitty), typeof(Finn), typeof(Kratos), typeof(TwilightSparkle), typeof(MonicaToy)
        };

        /// <summary>
        /// Each scene name maps to a builder that Engine runs when SceneManager.LoadScene asks for
        /// that name; each character scene is registered under its type's Name, and foreach gives
        /// every lambda its own type, so each builds only that character.
        /// </summary>
        public static void Register()
        {
            Engine.RegisterScene("Boot", () => CameraQuad<BootCheck>());
            Engine.RegisterScene("TOS", () => CameraQuad<TOSController>());
            Engine.RegisterScene("Tutorial", Tutorial);
            Engine.RegisterScene("NorbenoApp", NorbenoApp);
            Engine.RegisterScene("NextNorbenoApp", () => CameraQuad<NextNorbenoApp>());
            Engine.RegisterScene("AlternateTOS", AlternateTOS);
            Engine.RegisterScene("Screenshot", Screenshot);
            foreach (var type in Characters)
                Engine.RegisterScene(type.Name, () => Character(type));
        }

        static Camera MainCamera()
        {
            // The "MainCamera" tag is what lets Camera.main find this camera, which PlayVideo uses
            // to place videos.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.position = new Vector3(0, 0, -10);
            return camera.GetComponent<Camera>();
        }

        /// <summary>
        /// Boot, TOS and NextNorbenoApp need only this: a camera plus a Quad holding a Renderer and
        /// the one script T.
        /// </summary>
        static T CameraQuad<T>() where T : Component
        {
            MainCamera();
            return new GameObject("Quad", typeof(Renderer), typeof(T)).GetComponent<T>();
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            // RectTransform is put first so every UI child has one, which the TOS button cast in
            // NorbenoApp relies on.
            var child = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
            child.transform.SetParent(parent.transform);
            return child;
        }

        static T Child<T>(GameObject parent, string name, bool active = true) where T : Component
        {
            var child = Child(parent, name, typeof(T));
            // The active flag is applied before the component is returned, so callers can build
            // hidden objects such as "CV View" and "Caption".
            child.SetActive(active);
            return child.GetComponent<T>();
        }

        /// <summary>
        /// Reaches public and non-public instance fields alike; GetField returns null for a name
        /// the type lacks, so a misspelt field fails when the scene is built.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        static void Tutorial()
        {
            var tutorial = CameraQuad<TutorialController>();
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            tutorial.SkipCaption = Child(canvas, "Skip Caption");
            tutorial.StartCaption = Child(canvas, "Start Caption");
            // The start caption begins hidden while the skip caption shows.
            tutorial.StartCaption.SetActive(false);
            tutorial.LastPage = Child<Toggle>(canvas, "Last Page");
            // Player's "toggle Last Page on" sets isOn, which raises onValueChanged and so reaches
            // OnPageSelected as a tap would.
            tutorial.LastPage.onValueChanged.AddListener(_ => tutorial.OnPageSelected());
            tutorial.Mouth = Child<Image>(canvas, "Mouth");
            tutorial.Eyebrow = Child<Image>(canvas, "Eyebrow");
        }

        static void NorbenoApp()
        {
            var mainCamera = MainCamera();
            // A second camera, tagged "UICamera" so it can be found apart from the main one.
            new GameObject("UI Camera", typeof(Camera)) { tag = "UICamera" };
            new GameObject("Screenshot Texture", typeof(ScreenshotInformation));
            var logo = new GameObject("Logo Header");
            // The logo header starts hidden.
            logo.SetActive(false);

            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var carousel = Child(canvas, "Characters", typeof(ScrollSnap));
            // The carousel's buttons take the names and order of Characters, matching the
            // character scenes registered above.
            foreach (var type in Characters)
                Child(carousel, type.Name, typeof(Image), typeof(Button));

            var shutter = Child(canvas, "Shutter", typeof(Animator), typeof(ShutterButton)).GetComponent<ShutterButton>();
            shutter.Recorder = Child<Capture>(canvas, "Recorder");
            shutter.ProgressImage = Child<Image>(shutter.gameObject, "Progress");

            // The cast holds because Child always adds a RectTransform.
            var tosButton = (RectTransform)Child(canvas, "TOS Button").transform;
            tosButton.rect = new UnityEngine.Rect(-40, -40, 80, 80);
            // An 80 by 80 rect centred 60 pixels in from the top-right corner; on the 720 x 1280
            // screen Player.Start sets, that puts it at (660, 1220).
            tosButton.position = new Vector3(Screen.width - 60, Screen.height - 60, 0);

            // This Quad carries NorbenoApp itself rather than going through CameraQuad, since the
            // main camera is already made and kept for ARCamera.
            var app = new GameObject("Quad", typeof(Renderer), typeof(NorbenoApp)).GetComponent<NorbenoApp>();
            app.CVTexture = Child<RawImage>(canvas, "CV View", false);
            app.LabelName = Child<Text>(canvas, "Label");
            app.ScrollSnap = carousel.GetComponent<ScrollSnap>();
            app.shutterButton = shutter;
            app.animationButton = (RectTransform)Child(canvas, "Animation Button").transform;
            app.ARCamera = mainCamera;
            app.BottomPanel = Child(canvas, "Bottom Panel").transform;
            app.FlashButton = Child(canvas, "Flash Button").transform;
            app.ToggleCameraButton = Child(canvas, "Toggle Camera Button").transform;
            // These three fields are reached by name through Set, since they are not set by plain
            // assignment like the ones above.
            Set(app, "_logoHeader", logo.transform);
            Set(app, "characterList", carousel);
            Set(app, "TOSButton", tosButton);
        }

        static void AlternateTOS()
        {
            CameraQuad<AlternateTOSController>();
            var label = new GameObject("Version", typeof(RectTransform), typeof(Text), typeof(VersionSetter));
            // The label's own Text is what VersionSetter writes to.
            label.GetComponent<VersionSetter>().LabelVersion = label.GetComponent<Text>();
        }

        static void Screenshot()
        {
            MainCamera();
            var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            var content = Child(canvas, "Content");
            var editor = new GameObject("Photo Editor", typeof(ScreenshotController)).GetComponent<ScreenshotController>();
            Set(editor, "_screenshot", Child<RawImage>(content, "Photo"));
            // The caption starts inactive.
            Set(editor, "_input", Child<DoubleTapInput>(content, "Caption", false));
            // A blank 64 x 64 texture fills the logo reference.
            Set(editor, "_logo", new Texture2D(64, 64));
            Set(editor, "_mainCanvas", canvas.GetComponent<Canvas>());
            Set(editor, "_scrollableContent", content.transform);
        }

        /// <summary>
        /// Each prefab the mask instantiates is a blank placeholder (with an Animator, which Finn's
        /// mouth drives).
        /// </summary>
        static void Character(Type type)
        {
            var holder = new GameObject(type.Name);
            // AddComponent with the Type yields the concrete mask, which the cast exposes as its
            // CharacterMask base.
            var mask = (CharacterMask)holder.AddComponent(type);
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // Only public instance fields of type Transform or ParticleSystem are filled, each
                // with a prefab named after the field; other fields keep their values.
                if (field.FieldType == typeof(Transform))
                    field.SetValue(mask, Engine.CreatePrefab(field.Name, typeof(Animator)).transform);
                else if (field.FieldType == typeof(ParticleSystem))
                    field.SetValue(mask, Engine.CreatePrefab(field.Name, typeof(ParticleSystem)).GetComponent<ParticleSystem>());
            }
            // LoadCharacter is handed the mask built here on the same holder object.
            holder.AddComponent<LoadCharacter>().CurrentCharacter = mask;
        }
    }
}
