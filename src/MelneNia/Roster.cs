namespace MelneNia
{
    /// <summary>
    /// Every character the app knows; Character's name table and each mask's Identifier use it.
    /// </summary>
    public enum Roster
    {
        AppleWhite,
        HomerSimpson,
        SubZero,
        TitioAvo,
        Garfield,
        Snoopy,
        Chaves,
        Olivia,
        HelloKitty,
        Finn,
        Kratos,
        TwilightSparkle,
        MonicaToy
    }
}
