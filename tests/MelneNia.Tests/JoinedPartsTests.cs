/*
 * Runs the whole app through the console player on the bundled face picture, and checks behaviour
 * that only appears when several parts work together: the terms screen's camera, eye counting with
 * Sub-Zero's rotation, the mouth gesture switch, and the NextNorbenoApp scene. Statics such as
 * SimplePositioner.rotation, SubZero.useRotation and the GestureRecognizer settings outlive a
 * test, so each test puts back what it changes in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MelneNia;
using MelneNia.Masks;
using MelneNia.Player;
using OpenCVForUnity;
using UnityEngine;
using Xunit;

public class JoinedPartsTests
{
    static readonly string Face = Path.Combine(AppContext.BaseDirectory, "data", "face.jpg");

    /// <summary>
    /// Starts the player with these PlayerPrefs lines, as a phone that has run the app before.
    /// </summary>
    static void Start(params string[] prefs)
    {
        // Each start gets a fresh temporary prefs file, so lines such as "TOS=1" or "Page=1"
        // decide which screen the boot reaches.
        PlayerPrefs.FilePath = Path.GetTempFileName();
        File.WriteAllLines(PlayerPrefs.FilePath, prefs);
        Player.Start(Face);
    }

    static NorbenoApp App => GameObject.Find("Quad").GetComponent<NorbenoApp>();

    [Fact]
    public void TheTermsScreenShowsTheSharedCamera()
    {
        // Stopping the shared camera first means the later IsUserCameraInitialized check shows
        // that the terms screen started it, not an earlier test.
        WebCamUtils.Instance.StopCamera();
        Start();
        Player.Execute("wait 1");

        Assert.Equal(new[] { "TOS" }, Engine.LoadedScenes);
        Assert.True(WebCamUtils.Instance.IsUserCameraInitialized);
        Assert.Same(WebCamUtils.Instance.UserCamera, GameObject.Find("Quad").GetComponent<Renderer>().material.mainTexture);
    }

    [Fact]
    public void EachTrackedFrameCountsTheEyesAndTurnsSubZero()
    {
        // Zeroed first, so the NotEqual check below can only pass if tracking wrote a new
        // rotation.
        SimplePositioner.rotation = Vector3.zero;
        Start("TOS=1", "Page=1");
        try
        {
            Player.Execute("set Sub-Zero/Rotate Mask? = true");
            Player.Execute("wait 2");

            Assert.True(SROptions.Current.EyeCount > 0);
            Assert.NotEqual(Vector3.zero, SimplePositioner.rotation);
            var mask = Engine.Objects.Single(g => g.name == "SourceMask(Clone)").transform;
            Assert.NotEqual(Quaternion.identity.eulerAngles, mask.rotation.eulerAngles);
        }
        finally
        {
            SubZero.useRotation = false;
        }
    }

    [Fact]
    public void AnOpenMouthPlaysTheMouthAnimationUnlessSwitchedOff()
    {
        float threshold = GestureRecognizer.MouthThreshold;
        try
        {
            foreach (var enabled in new[] { true, false })
            {
                // Each pass starts from the saved threshold, because the commands in the previous
                // pass may have changed the gesture settings.
                GestureRecognizer.MouthThreshold = threshold;
                Start("TOS=1");
                Player.Execute("wait 2");
                var mask = (IAnimationSupport)App.CurrentCharacter;
                Assert.False(mask.IsAnimationRunning);

                Player.Execute("set Boca/Reconhecer? = " + enabled);
                Player.Execute("set Boca/Boca/Olhos = 0");
                // Straight after the commands, nothing plays yet; the mouth animation only shows
                // after a second of frames, and only when recognition was left on.
                Assert.False(mask.IsAnimationRunning);
                Player.Execute("wait 1");
                Assert.Equal(enabled, mask.IsAnimationRunning);
            }
        }
        finally
        {
            GestureRecognizer.MouthThreshold = threshold;
            GestureRecognizer.IsMouthGestureEnabled = true;
        }
    }

    [Fact]
    public void NextNorbenoAppFindsTheFace()
    {
        Player.Start(Face, "NextNorbenoApp");
        Engine.RunSeconds(1);
        var quad = GameObject.Find("Quad");

        // lastTrackStatus is private, so reflection reads it from the component.
        var tracked = typeof(NextNorbenoApp).GetField("lastTrackStatus", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.True((bool)tracked.GetValue(quad.GetComponent<NextNorbenoApp>()));
        Assert.Equal(480, quad.transform.localScale.x);
    }
}
