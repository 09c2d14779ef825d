/*
 * Checks the rules the masks and gestures depend on, using landmarks the FaceTracker lays into a
 * chosen rectangle instead of a camera picture. Rig builds any CharacterMask with a named
 * placeholder prefab for each Transform field. MainCamera gives a scene its camera and a 720 x
 * 1280 screen. Moved, MouthOpen and EyebrowsRaised copy a face, shift chosen landmarks up or down,
 * and ask a fresh GestureRecognizer. The gesture and video-scale statics are snapshotted in field
 * initialisers and restored in Dispose, because several tests change them without finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneNia;
using MelneNia.Masks;
using OpenCVForUnity;
using UnityEngine;
using Xunit;
using Rect = OpenCVForUnity.Rect;

/// <summary>
/// The rules the masks and gestures rest on.
/// </summary>
public class MaskRulesTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test and disposes it afterwards, so these
    /// initialisers take a snapshot just before each test.
    /// </summary>
    private readonly bool mouthEnabled = GestureRecognizer.IsMouthGestureEnabled;
    private readonly float mouthThreshold = GestureRecognizer.MouthThreshold;
    private readonly int mouthConfirmations = GestureRecognizer.MinMouthConfirmations;
    private readonly bool eyebrowEnabled = GestureRecognizer.IsEyebrowGestureEnabled;
    private readonly float eyebrowThreshold = GestureRecognizer.EyebrowThreshold;
    private readonly int eyebrowConfirmations = GestureRecognizer.MinEyebrowConfirmations;
    private readonly float videoScale = AnimationSupportExtensions.VideoScale;

    public void Dispose()
    {
        GestureRecognizer.IsMouthGestureEnabled = mouthEnabled;
        GestureRecognizer.MouthThreshold = mouthThreshold;
        GestureRecognizer.MinMouthConfirmations = mouthConfirmations;
        GestureRecognizer.IsEyebrowGestureEnabled = eyebrowEnabled;
        GestureRecognizer.EyebrowThreshold = eyebrowThreshold;
        GestureRecognizer.MinEyebrowConfirmations = eyebrowConfirmations;
        AnimationSupportExtensions.VideoScale = videoScale;
    }

    /// <summary>
    /// The landmarks the tracker lays into a detected face, as the app gets them.
    /// </summary>
    private static Point[] Face(int x, int y, int width, int height)
    {
        var tracker = new FaceTracker("");
        tracker.addPoints(new MatOfRect(new Rect(x, y, width, height)));
        return tracker.getPoints()[0];
    }

    /// <summary>
    /// A mask on an object, each of its prefab fields a placeholder named after the field.
    /// </summary>
    private static CharacterMask Rig(Type type)
    {
        var mask = new GameObject(type.Name, type).GetComponent<CharacterMask>();
        // Only public fields typed Transform get a placeholder. Each prefab carries the field's
        // name, so its clones appear as, for example, "Chin(Clone)".
        foreach (var field in type.GetFields().Where(f => f.FieldType == typeof(Transform)))
            field.SetValue(mask, Engine.CreatePrefab(field.Name).transform);
        return mask;
    }

    /// <summary>
    /// The camera a scene has, on a phone's 720 x 1280 screen.
    /// </summary>
    private static void MainCamera()
    {
        Screen.width = 720;
        Screen.height = 1280;
        // The MainCamera tag lets lookups through Camera.main find this camera; it sits 10 units
        // back along z.
        var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        // Positions count as equal within 0.001 units, which absorbs float rounding in the
        // conversions.
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected + ", got " + actual);
    }

    [Fact]
    public void AddMaskPlacesPartsOnTheLandmarksAndDestroyMaskRemovesThem()
    {
        Engine.Reset();
        var kratos = (Kratos)Rig(typeof(Kratos));
        // A 480 x 360 camera frame turned upright: the picture is 360 wide and 480 tall, so
        // a landmark (x, y) goes to (x - 180, 240 - y).
        var face = Face(80, 160, 200, 200);
        // Worked example: a landmark at the picture's centre, (180, 240), maps to the world origin
        // (0, 0, 0).
        Func<Point, Vector3> world = p => new Vector3((float)(p.x - 180), (float)(240 - p.y), 0);

        kratos.AddMask(face, 480, 360, 1);

        // The chin goes to the MedianPoint of landmarks 6 and 8, the right eye onto landmark 27
        // and the left eye onto 34.
        Near(world(face.MedianPoint(6, 8)), GameObject.Find("Chin(Clone)").transform.position);
        Near(world(face[27]), GameObject.Find("RightEye(Clone)").transform.position);
        Near(world(face[34]), GameObject.Find("LeftEye(Clone)").transform.position);

        kratos.DestroyMask();
        // The destroyed parts only disappear once a frame has run, so RunFrame comes before the
        // Find checks.
        Engine.RunFrame();
        Assert.Null(GameObject.Find("Chin(Clone)"));
        Assert.Null(GameObject.Find("RightEye(Clone)"));
        Assert.Null(GameObject.Find("LeftEye(Clone)"));

        // A second DestroyMask (no face for a while) is harmless; the face coming back adds
        // the mask anew.
        kratos.DestroyMask();
        kratos.AddMask(face, 480, 360, 1);
        Near(world(face.MedianPoint(6, 8)), GameObject.Find("Chin(Clone)").transform.position);
    }

    [Fact]
    public void EveryMaskNamesItsCharacter()
    {
        Engine.Reset();
        // Collects every concrete CharacterMask subclass in the app's assembly; adding or removing
        // a mask changes the count of 11 checked below.
        var types = typeof(CharacterMask).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(CharacterMask)) && !t.IsAbstract).ToList();
        var names = types.Select(t => Rig(t).Name()).ToList();

        Assert.Equal(11, types.Count);
        Assert.All(names, n => Assert.False(string.IsNullOrEmpty(n)));
        // No two masks may share a name: the distinct count must equal the full count.
        Assert.Equal(names.Count, names.Distinct().Count());
        Assert.Equal("Homer Simpson", Rig(typeof(HomerSimpson)).Name());
        Assert.Equal("Kratos", Rig(typeof(Kratos)).Name());
        Assert.Equal("Twilight Sparkle", Rig(typeof(TwilightSparkle)).Name());
        Assert.Equal("Mônica Toy", Rig(typeof(MonicaToy)).Name());
    }

    [Fact]
    public void PlayVideoPlacesTheVideoAtItsAnchorScaledByVideoScale()
    {
        Engine.Reset();
        MainCamera();
        var support = (IAnimationSupport)Rig(typeof(Kratos));
        var prefab = Engine.CreatePrefab("Video").transform;
        // With a VideoScale of 50, the clone's localScale is expected to be (50, 50, 50).
        AnimationSupportExtensions.VideoScale = 50;

        // Orthographic size 5: the top of the view is 5 units over its centre.
        var centre = support.PlayVideo(prefab, "CenterCenter");
        Near(Vector3.zero, centre.position);
        Near(new Vector3(50, 50, 50), centre.localScale);
        Near(new Vector3(0, 5, 0), support.PlayVideo(prefab, "TopCenter").position);
        // With no anchor, or with a name that matches no anchor, the video is placed at the
        // centre.
        Near(Vector3.zero, support.PlayVideo(prefab).position);
        Near(Vector3.zero, support.PlayVideo(prefab, "Nowhere").position);
    }

    [Fact]
    public void EasingReachesTheTargetAfterOneCameraFrame()
    {
        Engine.Reset();
        var moved = new GameObject("Moved").transform;
        var scaled = new GameObject("Scaled").transform;
        var target = new Vector3(30, -60, 0);
        var size = new Vector3(4, 4, 1);

        moved.MoveTo(target);
        CharacterEasing.ScaleTo(scaled, size);

        // One engine frame (1/30 s) is less than DefaultFrameSize (1/20 s); two are more.
        Engine.RunFrame();
        // After one frame the values are only partway along: x lies strictly between the start and
        // the target of 30.
        Assert.InRange(moved.position.x, 1f, 29f);
        Assert.InRange(scaled.localScale.x, 1.1f, 3.9f);
        Engine.RunFrame();
        Near(target, moved.position);
        Near(size, scaled.localScale);
    }

    [Fact]
    public void EveryNameOfTheSecondAnimationPlaysOnRaisedEyebrows()
    {
        // Each mask asks for its second animation under its own name; NorbenoApp sends
        // EyebrowsRaisedAnimation.
        var cases = new Dictionary<Type, string>
        {
            { typeof(Kratos), "PrefabAnimation01" },        // EyesOpenAnimation
            { typeof(TwilightSparkle), "SourceAnimation1" }, // EyeOpenAnimation
            { typeof(SubZero), "SourceAnimation1" },         // HeadAnimation
            { typeof(Chaves), "FloatingText" },              // ExplodesAnimation
        };
        foreach (var c in cases)
        {
            Engine.Reset();
            MainCamera();
            var mask = (IAnimationSupport)Rig(c.Key);
            var clone = c.Value + "(Clone)";

            // PrepareAnimation makes the clone, and a single UpdateAnimation with a face gets it
            // running.
            mask.PrepareAnimation(CharacterAnimationType.EyebrowsRaisedAnimation);
            mask.UpdateAnimation(Face(80, 160, 200, 200));
            Assert.True(mask.IsAnimationRunning, c.Key.Name);
            Assert.NotNull(GameObject.Find(clone));

            // Still running at 3.4 s and stopped at 3.5 s, with its clone destroyed: each of these
            // animations ends in that window.
            Engine.RunSeconds(3.4f);
            Assert.True(mask.IsAnimationRunning, c.Key.Name);
            Engine.RunSeconds(0.1f);
            Assert.False(mask.IsAnimationRunning, c.Key.Name);
            Assert.Null(GameObject.Find(clone));
        }

        // The open mouth stays apart from them.
        Engine.Reset();
        MainCamera();
        var kratos = (IAnimationSupport)Rig(typeof(Kratos));
        kratos.PrepareAnimation(CharacterAnimationType.MouthOpenAnimation);
        Assert.NotNull(GameObject.Find("PrefabAnimation02(Clone)"));
        Assert.Null(GameObject.Find("PrefabAnimation01(Clone)"));

        // Homer's skate passes once, on the frames the app updates the animation, and goes.
        Engine.Reset();
        MainCamera();
        var homer = Rig(typeof(HomerSimpson));
        var face = Face(80, 160, 200, 200);
        homer.AddMask(face, 480, 360, 1);
        var skating = (IAnimationSupport)homer;
        skating.PrepareAnimation(CharacterAnimationType.EyesOpenAnimation);
        // The loop runs until the skate finishes. Each pass updates with the face, checks that at
        // most one Skate clone exists, then advances a frame.
        while (skating.IsAnimationRunning)
        {
            skating.UpdateAnimation(face);
            Assert.True(Engine.Objects.Count(g => g.name == "Skate(Clone)") <= 1);
            Engine.RunFrame();
        }
        Assert.Null(GameObject.Find("Skate(Clone)"));
    }

    private static Point[] Moved(Point[] face, double dy, params int[] indices)
    {
        // Each Point is rebuilt, so shifting y here never changes the caller's face.
        var points = face.Select(p => new Point(p.x, p.y)).ToArray();
        foreach (var i in indices)
            points[i].y += dy;
        return points;
    }

    private static bool MouthOpen(Point[] face, double opening, params int[] lowerLips)
    {
        var recognizer = new GestureRecognizer();
        // A fresh recognizer for every question means no earlier frame affects the answer.
        recognizer.UpdatePoints(Moved(face, opening, lowerLips));
        return recognizer.IsMouthOpen;
    }

    private static bool EyebrowsRaised(Point[] face, double lift, params int[] brows)
    {
        var recognizer = new GestureRecognizer();
        // Image y grows downward, so raising the brows subtracts lift from y.
        recognizer.UpdatePoints(Moved(face, -lift, brows));
        return recognizer.IsEyebrowsRaised;
    }

    [Fact]
    public void GesturesNeedPointsAndARestingFaceIsCalm()
    {
        var recognizer = new GestureRecognizer();
        Assert.False(recognizer.IsMouthOpen);
        Assert.False(recognizer.IsEyebrowsRaised);

        var frame = Face(80, 160, 200, 200);
        recognizer.UpdatePoints(frame);
        Assert.False(recognizer.IsMouthOpen);
        Assert.False(recognizer.IsEyebrowsRaised);

        // The caller reuses its array for the next frame: the recognizer keeps its own copy.
        var open = Moved(Moved(frame, 40, 63, 64, 65), -30, 17, 18, 23, 24);
        // Overwrites the caller's array in place; the answers stay false until UpdatePoints sees
        // the new frame.
        Array.Copy(open, frame, frame.Length);
        Assert.False(recognizer.IsMouthOpen);
        Assert.False(recognizer.IsEyebrowsRaised);

        recognizer.UpdatePoints(frame);
        Assert.True(recognizer.IsMouthOpen);
        Assert.True(recognizer.IsEyebrowsRaised);

        // Null points clear both gestures.
        recognizer.UpdatePoints(null);
        Assert.False(recognizer.IsMouthOpen);
        Assert.False(recognizer.IsEyebrowsRaised);
    }

    [Fact]
    public void MouthOpensWhenEnoughLipPairsPassTheThreshold()
    {
        // Measured over the eye distance (0.36 of the face's width), whatever the face's size;
        // the inner lips rest 0.028 eye distances apart, the threshold is 0.3.
        Point[] face = null;
        double eyes = 0;
        foreach (var size in new[] { 100, 400 })
        {
            face = Face(0, 0, size, size);
            // Worked numbers for size 100: eye distance 36 px, so 0.4 x 36 = 14.4 px. With the
            // resting 0.028 that gives 0.428, over 0.3, while 0.2 gives 0.228, under.
            eyes = 0.36 * size;
            Assert.True(MouthOpen(face, 0.4 * eyes, 63, 64, 65));
            Assert.True(MouthOpen(face, 0.4 * eyes, 64, 65));
            // Two lip pairs over the threshold are enough and one is not, the same as a minimum of
            // two confirmations.
            Assert.False(MouthOpen(face, 0.4 * eyes, 65));
            Assert.False(MouthOpen(face, 0.2 * eyes, 63, 64, 65));
        }

        GestureRecognizer.MinMouthConfirmations = 3;
        Assert.False(MouthOpen(face, 0.4 * eyes, 64, 65));
        GestureRecognizer.MinMouthConfirmations = 1;
        Assert.True(MouthOpen(face, 0.4 * eyes, 65));
        // At 0.5, an opening of 0.428 falls short and 0.628 passes, even with a single pair under
        // MinMouthConfirmations 1.
        GestureRecognizer.MouthThreshold = 0.5f;
        Assert.False(MouthOpen(face, 0.4 * eyes, 63, 64, 65));
        Assert.True(MouthOpen(face, 0.6 * eyes, 65));
        GestureRecognizer.IsMouthGestureEnabled = false;
        // With the gesture disabled, no opening counts.
        Assert.False(MouthOpen(face, 0.6 * eyes, 63, 64, 65));
    }

    [Fact]
    public void EyebrowsRaiseWhenEnoughBrowPointsPassTheThreshold()
    {
        // Resting brows sit 0.375 eye distances over the eye centres; the threshold is 0.5.
        Point[] face = null;
        double eyes = 0;
        foreach (var size in new[] { 100, 400 })
        {
            face = Face(0, 0, size, size);
            eyes = 0.36 * size;
            // Worked numbers: 0.375 + 0.2 = 0.575, over 0.5, while a 0.1 lift gives 0.475, under;
            // three raised points pass and two do not.
            Assert.True(EyebrowsRaised(face, 0.2 * eyes, 17, 18, 23, 24));
            Assert.True(EyebrowsRaised(face, 0.2 * eyes, 17, 18, 23));
            Assert.False(EyebrowsRaised(face, 0.2 * eyes, 17, 23));
            Assert.False(EyebrowsRaised(face, 0.1 * eyes, 17, 18, 23, 24));
        }

        GestureRecognizer.MinEyebrowConfirmations = 4;
        Assert.False(EyebrowsRaised(face, 0.2 * eyes, 17, 18, 23));
        GestureRecognizer.MinEyebrowConfirmations = 2;
        Assert.True(EyebrowsRaised(face, 0.2 * eyes, 17, 23));
        // At 0.6, a 0.575 rise fails and a 0.3 lift (0.675) passes with two points under
        // MinEyebrowConfirmations 2.
        GestureRecognizer.EyebrowThreshold = 0.6f;
        Assert.False(EyebrowsRaised(face, 0.2 * eyes, 17, 18, 23, 24));
        Assert.True(EyebrowsRaised(face, 0.3 * eyes, 18, 24));
        GestureRecognizer.IsEyebrowGestureEnabled = false;
        Assert.False(EyebrowsRaised(face, 0.3 * eyes, 17, 18, 23, 24));
    }
}
