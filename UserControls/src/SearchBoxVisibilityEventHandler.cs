/*
 * Defines a callback type that takes one string and returns nothing.
 */
namespace UserControls
{
    public delegate void SearchBoxVisibilityEventHandler(string text);
}
