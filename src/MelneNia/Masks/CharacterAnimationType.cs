namespace MelneNia.Masks
{
    /// <summary>
    /// The animations NorbenoApp asks for. The masks name their second animation after what it
    /// shows; those names all stand for the raised-eyebrows gesture.
    /// </summary>
    public enum CharacterAnimationType
    {
        MouthOpenAnimation,
        EyebrowsRaisedAnimation,
        EyesOpenAnimation = EyebrowsRaisedAnimation,
        EyeOpenAnimation = EyebrowsRaisedAnimation,
        HeadAnimation = EyebrowsRaisedAnimation,
        ExplodesAnimation = EyebrowsRaisedAnimation
    }
}
