namespace MelneNia
{
    /// <summary>
    /// The eye cascades EyeRecognizer can load; each value names one cascade file.
    /// </summary>
    public enum EyeDatabase
    {
        EyeMCSBig,
        EyeMCSLeft,
        EyeMCSRight,
        EyeMCSSmall,
        EyeTree,
        EyeTreeEyeglasses
    }
}
