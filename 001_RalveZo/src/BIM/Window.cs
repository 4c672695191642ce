/*
 * Window is a ComponentElement subtype that adds no members of its own.
 */
namespace RalveZo.BIM
{
    public class Window : ComponentElement
    {
        public Window() { }
    }
}
