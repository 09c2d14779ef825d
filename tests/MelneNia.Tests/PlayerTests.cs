/*
 * Drives the app end to end with the console player. Each test starts it on face.jpg and issues
 * commands such as wait, call, set, toggle, type and camera. It then checks the loaded scenes,
 * live objects, PlayerPrefs, or lines the services printed to the console. The constructor points
 * PlayerPrefs at a fresh temp file and captures console output. Dispose restores both, turns
 * ShowCVCamera off and deletes the file, so each test starts as a first launch unless it writes
 * prefs itself. StartCameraScreen is the common way into the camera screen at a chosen carousel
 * page.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MelneNia.Tests
{
    using Player = MelneNia.Player.Player;

    /// <summary>
    /// The app as a user drives it through the console player: each scene set up by the player,
    /// each tap a player command, each check on what the screen or the services show.
    /// </summary>
    public class PlayerTests : IDisposable
    {
        static readonly string Face = Path.Combine(AppContext.BaseDirectory, "data", "face.jpg");
        static readonly string NoFace = Path.Combine(AppContext.BaseDirectory, "data", "noface.jpg");

        /// <summary>
        /// Field initialisers run for every test's own instance, so each test gets its own temp
        /// file and log.
        /// </summary>
        readonly string prefs = Path.GetTempFileName();
        readonly string savedPrefsPath = PlayerPrefs.FilePath;
        readonly TextWriter savedOut = Console.Out;
        readonly StringWriter log = new StringWriter();

        public PlayerTests()
        {
            PlayerPrefs.FilePath = prefs;
            // The Synchronized wrapper makes the shared log writer safe to call from more than one
            // thread.
            Console.SetOut(TextWriter.Synchronized(log));
        }

        public void Dispose()
        {
            Console.SetOut(savedOut);
            PlayerPrefs.FilePath = savedPrefsPath;
            NorbenoApp.ShowCVCamera = false;
            File.Delete(prefs);
        }

        static void Run(params string[] commands)
        {
            foreach (var command in commands)
                Player.Execute(command);
        }

        /// <summary>
        /// FirstOrDefault yields null when no object has the name, and the tests read null as
        /// "gone".
        /// </summary>
        static GameObject Live(string name) => Engine.Objects.FirstOrDefault(g => g.name == name);

        static string Label => GameObject.Find("Label").GetComponent<Text>().text;

        string Log => log.ToString();

        /// <summary>
        /// A launch after the terms were accepted, on the face picture, with the carousel at the
        /// given page, until that character's mask (the named part) lies on the face.
        /// </summary>
        void StartCameraScreen(int page = 0, string part = "Hair(Clone)")
        {
            // Prefs accepting the terms skip the terms screen, and Page picks the character shown
            // first.
            File.WriteAllText(prefs, "TOS=1\nPage=" + page + "\n");
            Player.Start(Face);
            // Polls in 0.1 s steps, at most 100 times (10 s of engine time), until the part's
            // clone exists, then fails if it never did.
            for (int i = 0; i < 100 && Live(part) == null; i++)
                Run("wait 0.1");
            Assert.NotNull(Live(part));
        }

        [Fact]
        public void BootOpensTermsOnFirstLaunchAndCameraScreenOnceAccepted()
        {
            Player.Start(Face);
            // Boot is still the only scene at 0.2 s and has given way to TOS by 0.3 s; with TOS=1
            // saved, NorbenoApp is up by 0.3 s.
            Run("wait 0.2");
            Assert.Equal(new[] { "Boot" }, Engine.LoadedScenes);
            Run("wait 0.1");
            Assert.Equal(new[] { "TOS" }, Engine.LoadedScenes);

            File.WriteAllText(prefs, "TOS=1\n");
            Player.Start(Face);
            Run("wait 0.3");
            Assert.Equal(new[] { "NorbenoApp" }, Engine.LoadedScenes);
        }

        [Fact]
        public void AcceptingTermsStoresItAndOpensTutorial()
        {
            Player.Start(Face);
            Run("wait 0.3", "call TOSController.OnTOSAccepted");
            Assert.Equal(new[] { "Tutorial" }, Engine.LoadedScenes);
            Assert.Equal(1, PlayerPrefs.GetInt("TOS"));
        }

        [Fact]
        public void TutorialShowsStartCaptionOnLastPageAndStartsApp()
        {
            Player.Start(Face);
            Run("wait 0.3", "call TOSController.OnTOSAccepted");
            var skip = GameObject.Find("Skip Caption");
            var start = Engine.Objects.First(g => g.name == "Start Caption");

            Run("toggle Last Page on");
            Assert.True(start.activeSelf);
            Assert.False(skip.activeSelf);
            Run("toggle Last Page off");
            Assert.False(start.activeSelf);
            Assert.True(skip.activeSelf);

            Run("call TutorialController.OnStartAppAccepted");
            Assert.Equal(new[] { "NorbenoApp" }, Engine.LoadedScenes);
        }

        [Fact]
        public void CarouselLoadsCharacterShowsNameKeepsPageAndStopsAtLast()
        {
            StartCameraScreen();
            Assert.Equal("Homer Simpson", Label);

            // ChangeCharacter clears the label at once. The next character's scene, name and saved
            // page arrive within 0.6 s, and the previous mask's parts are gone.
            Run("call NorbenoApp.ChangeCharacter 1");
            Assert.Equal(string.Empty, Label);
            Run("wait 0.6");
            Assert.Contains("SubZero", Engine.LoadedScenes);
            Assert.Equal("Sub-Zero", Label);
            Assert.Equal(1, PlayerPrefs.GetInt("Page"));
            Assert.Null(Live("Hair(Clone)"));

            // Jumping to page 10 reaches Mônica Toy. A further step from there leaves the name,
            // saved page and scenes unchanged, so page 10 is the last.
            Run("call NorbenoApp.OnFastChangeButtonTapped 10", "wait 0.6");
            Assert.Equal("Mônica Toy", Label);
            var scenes = Engine.LoadedScenes.ToArray();
            Run("call NorbenoApp.ChangeCharacter 1", "wait 0.6");
            Assert.Equal("Mônica Toy", Label);
            Assert.Equal(10, PlayerPrefs.GetInt("Page"));
            Assert.Equal(scenes, Engine.LoadedScenes);

            // A relaunch reads Page=10 from prefs and opens on the same character.
            Player.Start(Face);
            Run("wait 1.2");
            Assert.Equal("Mônica Toy", Label);
        }

        [Fact]
        public void MaskLiesOnTheFaceAndGoesFiveSecondsAfterTheFace()
        {
            StartCameraScreen();
            // face.jpg (360 x 480) in world units, origin at its centre, y up: the nose tip is
            // near (-5, -45), the eyes at y 7 and x ±48, the cheeks at x ±95.
            var nose = Live("Mouth(Clone)").transform.position;
            Assert.InRange(nose.x, -20, 10);
            Assert.InRange(nose.y, -60, -30);
            Assert.InRange(Live("LeftEar(Clone)").transform.position.x, 50, 110);
            Assert.InRange(Live("RightEar(Clone)").transform.position.x, -110, -50);
            Assert.InRange(Live("Hair(Clone)").transform.position.y, 30, 160);

            // Switching to the picture with no face keeps the mask at 4.5 s and removes it by 5.5
            // s.
            Run("camera " + NoFace, "wait 4.5");
            Assert.NotNull(Live("Hair(Clone)"));
            Run("wait 1");
            Assert.Null(Live("Hair(Clone)"));
            Assert.Null(Live("Mouth(Clone)"));
        }

        [Fact]
        public void AnimationButtonPlaysMouthThenSecondAnimationEachFor3Point5Seconds()
        {
            StartCameraScreen(3, "FaceEyesOpen(Clone)");
            Assert.Equal("Garfield", Label);

            // The first tap plays the mouth animation, which is present at 3.4 s and gone at 3.6 s
            // after the tap.
            Run("call NorbenoApp.DoStandardAnimation", "wait 0.3");
            Assert.NotNull(Live("MouthAnimation(Clone)"));
            Run("wait 3.1");
            Assert.NotNull(Live("MouthAnimation(Clone)"));
            Run("wait 0.2");
            Assert.Null(Live("MouthAnimation(Clone)"));

            // The next tap, after a pause, plays the second animation (TextBalloon) for the same
            // time, with no mouth animation.
            Run("wait 0.5", "call NorbenoApp.DoStandardAnimation", "wait 0.3");
            Assert.NotNull(Live("TextBalloon(Clone)"));
            Assert.Null(Live("MouthAnimation(Clone)"));
            Run("wait 3.1");
            Assert.NotNull(Live("TextBalloon(Clone)"));
            Run("wait 0.2");
            Assert.Null(Live("TextBalloon(Clone)"));
        }

        [Fact]
        public void CameraButtonSwitchesToFrontCameraWhoseMirroredFaceTheMaskFollows()
        {
            StartCameraScreen();
            Assert.True(Live("Mouth(Clone)").transform.position.x < 0);

            // The front camera flips the Quad with a negative y scale, and an analytics event is
            // logged.
            Run("call NorbenoApp.OnChangeCameraButton", "wait 2");
            Assert.Contains("[GoogleAnalytics] event App/Using Front Camera", Log);
            Assert.True(GameObject.Find("Quad").transform.localScale.y < 0);
            // The nose tip lies left of the picture's centre; the front camera shows it mirrored.
            Assert.True(Live("Mouth(Clone)").transform.position.x > 0);
        }

        [Fact]
        public void ShutterTapOpensPhotoEditorWithThePhoto()
        {
            StartCameraScreen();
            // Press and release 0.1 s apart count as a tap: a photo is taken and nothing is
            // recorded.
            Run("call ShutterButton.Pressed", "wait 0.1", "call ShutterButton.NotPressed", "wait 0.1");
            Assert.Equal(new[] { "Screenshot" }, Engine.LoadedScenes);
            var photo = GameObject.Find("Screenshot Texture").GetComponent<ScreenshotInformation>().screenshot;
            Assert.NotNull(photo);
            // The photo has the screen's size and is the same texture the editor's RawImage shows.
            Assert.Equal((Screen.width, Screen.height), (photo.width, photo.height));
            Assert.Same(photo, GameObject.Find("Photo").GetComponent<RawImage>().texture);
            Assert.DoesNotContain("[Capture]", Log);
        }

        [Fact]
        public void ShutterHoldRecordsAndSharesAfterRelease()
        {
            StartCameraScreen();
            // Holding for 0.5 s starts recording. The share is logged between 1 and 1.5 s after
            // release, and the camera screen returns.
            Run("call ShutterButton.Pressed", "wait 0.5");
            Assert.Contains("[Capture] recording started", Log);
            Run("call ShutterButton.NotPressed");
            Assert.Contains("[Capture] recording stopped", Log);
            Run("wait 1");
            Assert.DoesNotContain("[AndroidRecorder]", Log);
            Run("wait 0.5");
            Assert.Matches(@"\[AndroidRecorder\] share recording Capture_\d+_\d+\.mp4", Log);
            Assert.Equal(new[] { "NorbenoApp", "HomerSimpson" }, Engine.LoadedScenes);
        }

        [Fact]
        public void PhotoEditorAddsCaptionHidesEmptyOneSharesAndCancels()
        {
            StartCameraScreen();
            Run("call ShutterButton.Pressed", "call ShutterButton.NotPressed", "wait 0.1");
            var caption = Engine.Objects.First(g => g.name == "Caption");
            var field = caption.GetComponent<InputField>();

            Run("call ScreenshotController.AddText", "type Hello", "call ScreenshotController.FinishedAddText");
            Assert.True(caption.activeSelf);
            Assert.Equal("Hello", field.text);

            // Finishing with an empty text hides the caption instead of keeping a blank one.
            Run("call ScreenshotController.AddText", "type ", "call ScreenshotController.FinishedAddText");
            Assert.False(caption.activeSelf);

            Run("call ScreenshotController.SharePicture", "wait 0.2");
            Assert.Contains("[Toast] Sua foto foi salva na galeria!", Log);
            Assert.Contains("[UM_Camera] saved a 720x1280 picture to the gallery", Log);
            Assert.Contains("[UM_ShareUtility] share \"MelneNia\"", Log);

            // Cancelling returns, within 1 s, to the camera screen with Homer's scene.
            Run("call ScreenshotController.CancelSharing", "wait 1");
            Assert.Equal(new[] { "NorbenoApp", "HomerSimpson" }, Engine.LoadedScenes);
        }

        [Fact]
        public void TermsOpenFromCameraScreenWithVersionAndClose()
        {
            StartCameraScreen();
            Run("call NorbenoApp.OpenTOS", "wait 0.1");
            Assert.Equal(new[] { "AlternateTOS" }, Engine.LoadedScenes);
            // The version label reads "Versão " followed by VersionCode.version.
            Assert.Equal("Versão " + VersionCode.version, GameObject.Find("Version").GetComponent<Text>().text);

            Run("call AlternateTOSController.OnCloseTOS", "wait 1");
            Assert.Equal(new[] { "NorbenoApp", "HomerSimpson" }, Engine.LoadedScenes);
            Assert.Equal("Homer Simpson", Label);
        }

        [Fact]
        public void DebugPanelOptionShowsAndHidesCVView()
        {
            StartCameraScreen();
            var view = Engine.Objects.First(g => g.name == "CV View");
            Assert.False(view.activeSelf);

            // The debug option turns the CV View on within 0.5 s, with a texture to show, and
            // turns it off again the same way.
            Run("set Debug/Display CVData = True", "wait 0.5");
            Assert.True(view.activeSelf);
            Assert.NotNull(view.GetComponent<RawImage>().texture);

            Run("set Debug/Display CVData = False", "wait 0.5");
            Assert.False(view.activeSelf);
        }
    }
}
