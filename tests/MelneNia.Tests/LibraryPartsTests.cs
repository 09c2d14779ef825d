/*
 * Gives each library component the app uses one short test on the engine simulation. Most tests
 * reset the engine, build the GameObjects they need, step with Engine.RunFrame and check the
 * result. Tests that change a static (Screen.dpi, EyeRecognizer settings,
 * SimplePositioner.rotation) put it back in finally. Sheet builds a StyleSheet by filling its
 * private lists through reflection. Gray turns a picture from the data folder into a grayscale Mat
 * for the eye recognizer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelneNia;
using OpenCVForUnity;
using SRF.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using AggregateException = U3D.AggregateException;
using Rect = OpenCVForUnity.Rect;

/// <summary>
/// One short test for each library part the app takes in.
/// </summary>
public class LibraryPartsTests
{
    [Fact]
    public void SRTextTellsItsListenersWhenItsLayoutIsDirty()
    {
        Engine.Reset();
        var label = new GameObject("Label", typeof(SRText)).GetComponent<SRText>();
        var dirty = new List<SRText>();
        // The list's Add method is the handler, so the list records every SRText that raises the
        // event, in order; a single entry means one raise for one text change.
        label.LayoutDirty += dirty.Add;

        label.text = "Olá";

        Assert.Equal(new[] { label }, dirty);
    }

    [Fact]
    public void UnselectableDropsTheSelectionOnTheNextUpdate()
    {
        Engine.Reset();
        var events = new GameObject("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>();
        var button = new GameObject("Button", typeof(Unselectable));
        var other = new GameObject("Other");

        events.SetSelectedGameObject(button);
        Assert.Same(button, events.currentSelectedGameObject);
        // The selection survives until a frame runs, so Unselectable clears it during its update,
        // not at the moment of selection.
        Engine.RunFrame();
        Assert.Null(events.currentSelectedGameObject);

        // A selection that has already moved elsewhere is left alone.
        events.SetSelectedGameObject(button);
        events.SetSelectedGameObject(other);
        Engine.RunFrame();
        Assert.Same(other, events.currentSelectedGameObject);
    }

    [Fact]
    public void SRRetinaScalerDoublesTheUiOnlyOverTheThresholdDpi()
    {
        // Screen.dpi is shared by every test, so it is saved here and restored in finally.
        float dpi = Screen.dpi;
        try
        {
            // The expected result is worked out from ThresholdDpi for each value: a dpi above the
            // threshold expects ConstantPixelSize with factor 2, and one at or below it expects
            // ScaleWithScreenSize with factor 1.
            foreach (var screenDpi in new[] { 320f, 200f })
            {
                Engine.Reset();
                Screen.dpi = screenDpi;
                var canvas = new GameObject("Canvas", typeof(CanvasScaler), typeof(SRRetinaScaler));
                var scaler = canvas.GetComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;

                Engine.RunFrame();

                bool retina = screenDpi > canvas.GetComponent<SRRetinaScaler>().ThresholdDpi;
                Assert.Equal(retina ? CanvasScaler.ScaleMode.ConstantPixelSize : CanvasScaler.ScaleMode.ScaleWithScreenSize,
                    scaler.uiScaleMode);
                Assert.Equal(retina ? 2f : 1f, scaler.scaleFactor);
            }
        }
        finally
        {
            Screen.dpi = dpi;
        }
    }

    /// <summary>
    /// Builds a sheet holding one key and one style by writing the private _keys and _styles lists,
    /// each with a single entry; parent may be null for a root sheet.
    /// </summary>
    private static StyleSheet Sheet(StyleSheet parent, string key, Style style)
    {
        var sheet = new StyleSheet { Parent = parent };
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        typeof(StyleSheet).GetField("_keys", flags).SetValue(sheet, new List<string> { key });
        typeof(StyleSheet).GetField("_styles", flags).SetValue(sheet, new List<Style> { style });
        return sheet;
    }

    [Fact]
    public void StyleSheetFallsBackToItsParentsAndStylesCopy()
    {
        var button = new Style { NormalColor = new Color(1, 0, 0, 1), Image = new Sprite() };
        var label = new Style();
        var own = new Style();
        var root = Sheet(null, "Button", button);
        // Chain built: "Title" in sheet, whose parent holds "Label", whose parent (root) holds
        // "Button"; a missed lookup climbs parent by parent.
        var sheet = Sheet(Sheet(root, "Label", label), "Title", own);

        Assert.Same(own, sheet.GetStyle("Title"));
        Assert.Same(label, sheet.GetStyle("Label"));
        Assert.Same(button, sheet.GetStyle("Button"));
        // Passing false stops the lookup at this sheet, so "Button", which only the root has,
        // comes back null.
        Assert.Null(sheet.GetStyle("Button", false));
        Assert.Null(sheet.GetStyle("Missing"));

        var copy = button.Copy();
        Assert.NotSame(button, copy);
        Assert.Equal(button.NormalColor, copy.NormalColor);
        // The copy shares the same Sprite object, while its colour is its own: setting the copy's
        // NormalColor leaves the original red.
        Assert.Same(button.Image, copy.Image);
        copy.NormalColor = new Color(0, 0, 1, 1);
        Assert.Equal(new Color(1, 0, 0, 1), button.NormalColor);
    }

    [Fact]
    public void DoubleTapInputFocusesOnADoubleTapOnly()
    {
        Engine.Reset();
        var field = new GameObject("Caption", typeof(DoubleTapInput)).GetComponent<DoubleTapInput>();

        field.Select();
        // Select followed by a single click leaves the field unfocused; only a clickCount of 2
        // focuses it.
        field.OnPointerClick(new PointerEventData(EventSystem.current) { clickCount = 1 });
        Assert.False(field.isFocused);
        field.OnPointerClick(new PointerEventData(EventSystem.current) { clickCount = 2 });
        Assert.True(field.isFocused);
    }

    [Fact]
    public void AggregateExceptionShowsItsOnlyInnerAndALiveList()
    {
        var inner = new InvalidOperationException("no camera");
        // With exactly one inner exception, ToString gives that exception's own text.
        Assert.Equal(inner.ToString(), new AggregateException(inner).ToString());

        var aggregate = new AggregateException();
        // The view is taken before anything is added, yet it counts 2 afterwards, so
        // InnerExceptions reflects later AddException calls.
        var view = aggregate.InnerExceptions;
        aggregate.AddException(inner);
        aggregate.AddException(new ArgumentException("size"));
        Assert.Equal(2, view.Count);
        Assert.Same(inner, view[0]);
        Assert.StartsWith("[AggregateException: InnerExceptions=", aggregate.ToString());
    }

    /// <summary>
    /// Reads the picture's pixels into a texture, copies it to an RGBA Mat, then converts that to a
    /// single-channel grayscale Mat, the form NumberOfEyesInMat receives in these tests.
    /// </summary>
    private static Mat Gray(string file)
    {
        var pixels = ImageFile.Read(Path.Combine(AppContext.BaseDirectory, "data", file), out int width, out int height);
        var texture = new Texture2D(width, height);
        texture.SetPixels32(pixels);
        var rgba = new Mat();
        Utils.fastTexture2DToMat(texture, rgba);
        var gray = new Mat();
        Imgproc.cvtColor(rgba, gray, Imgproc.COLOR_RGBA2GRAY);
        return gray;
    }

    [Fact]
    public void EyeRecognizerCountsTheEyesOfAFace()
    {
        var recognizer = new EyeRecognizer();
        recognizer.Prepare();
        var face = Gray("face.jpg");
        var whole = new Rect(0, 0, face.cols(), face.rows());

        int eyes = recognizer.NumberOfEyesInMat(face, whole);
        Assert.True(eyes >= 1, eyes + " eyes");
        // Each call also stores its count in the static EyeCount and overwrites it, so the no-face
        // call leaves 0.
        Assert.Equal(eyes, EyeRecognizer.EyeCount);
        Assert.Equal(0, recognizer.NumberOfEyesInMat(Gray("noface.jpg"), whole));
        Assert.Equal(0, EyeRecognizer.EyeCount);

        // Cropped to the detected face (76, 160, 200 x 200) it still finds them; a corner
        // with no face has none.
        EyeRecognizer.CropToEyes = true;
        try
        {
            // A crop can only lose eyes, so the cropped count must lie between 1 and the
            // full-picture count.
            Assert.InRange(recognizer.NumberOfEyesInMat(face, new Rect(76, 160, 200, 200)), 1, eyes);
            Assert.Equal(0, recognizer.NumberOfEyesInMat(face, new Rect(0, 0, 100, 100)));
        }
        finally
        {
            EyeRecognizer.CropToEyes = false;
        }

        // Each database's cascade is there and finds an eye.
        try
        {
            // Prepare runs again after each DatabaseToUse change so that database's cascade is
            // loaded before counting; finally returns to EyeTree.
            foreach (EyeDatabase database in Enum.GetValues(typeof(EyeDatabase)))
            {
                EyeRecognizer.DatabaseToUse = database;
                recognizer.Prepare();
                Assert.True(recognizer.NumberOfEyesInMat(face, whole) >= 1, database + " finds no eye");
            }
        }
        finally
        {
            EyeRecognizer.DatabaseToUse = EyeDatabase.EyeTree;
        }
    }

    [Fact]
    public void SimplePositionerEstimatesThePoseFromLandmarks()
    {
        var tracker = new FaceTracker("");
        tracker.addPoints(new MatOfRect(new Rect(76, 160, 200, 200)));
        // The tracker lays landmarks into the given rectangle; element 0 is the point set for that
        // first face.
        var points = tracker.getPoints()[0];
        var picture = new Mat(480, 360, CvType.CV_8UC4);
        var positioner = new SimplePositioner();
        try
        {
            // Starting from NaN makes the range checks fail if RunEstimationPose never writes a
            // rotation.
            SimplePositioner.rotation = new Vector3(float.NaN, float.NaN, float.NaN);
            positioner.RunEstimationPose(picture, points);
            var frontal = SimplePositioner.rotation;
            // The first row of a rotation matrix, offset by (pi/2, -pi, 0).
            Assert.InRange(frontal.x, Mathf.PI / 2 - 1, Mathf.PI / 2 + 1);
            Assert.InRange(frontal.y, -Mathf.PI - 1, -Mathf.PI + 1);
            Assert.InRange(frontal.z, -1f, 1f);

            // The nose tip moved to one side: the head has turned.
            points[67] = new Point(points[67].x + 30, points[67].y);
            positioner.RunEstimationPose(picture, points);
            Assert.True(Vector3.Distance(frontal, SimplePositioner.rotation) > 0.1f,
                frontal + " vs " + SimplePositioner.rotation);
        }
        finally
        {
            SimplePositioner.rotation = Vector3.zero;
        }
    }
}
