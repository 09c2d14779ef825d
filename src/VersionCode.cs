/*
 * Holds the app's version string, which VersionSetter reads for display.
 */
using UnityEngine;
using MelneNia;

public static class VersionCode
{
    public static string version = "1.5.2 (3-atc)";
}
