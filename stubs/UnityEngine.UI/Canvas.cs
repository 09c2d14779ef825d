// Stand-in for uGUI (UnityEngine): Canvas, the UI root; only its enabled switch (from Behaviour)
// is used.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}
