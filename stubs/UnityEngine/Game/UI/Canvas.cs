// Stand-in for UnityEngine's Canvas (Unity is not available here): the UI root that can be switched on and off; nothing is drawn.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}
