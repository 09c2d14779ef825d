using UnityEngine;
using MelneNia.Masks;

public class LoadCharacter : MonoBehaviour
{
    public CharacterMask CurrentCharacter;

    /// <summary>
    /// Needs a scene object named "Quad" carrying NorbenoApp; otherwise Find returns null and this
    /// line throws.
    /// </summary>
    private void Start()
    {
        // Find the component that displays the current selected character
        MelneNia.NorbenoApp norbenoApp = GameObject.Find("Quad").GetComponent<MelneNia.NorbenoApp>();

        // Update the component
        norbenoApp.CurrentCharacter = CurrentCharacter;
        norbenoApp.CurrentCharacterHolder = this;
    }
}
