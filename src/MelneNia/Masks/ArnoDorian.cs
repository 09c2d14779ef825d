namespace MelneNia.Masks
{
    /// <summary>
    /// Arno Dorian's mask settings, static like SubZero's so the debug panel can edit them.
    /// </summary>
    public static class ArnoDorian
    {
        public static float Scale = 1.5f;
        public static float zIndex = 500.0f;
    }
}
