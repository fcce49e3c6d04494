/*
 * Ribbon control callbacks, each given the control's window; a checkbox action also gets its
 * pressed state.
 */
namespace AbstractNorlaniaAddIn
{
    public delegate void WebContextChanged(WebContext webContext);

    public delegate bool RibbonVisibleFunc(object window);

    public delegate bool RibbonEnabledFunc(object window);

    public delegate bool RibbonPressedFunc(object window);

    public delegate void RibbonButtonAction(object window);

    public delegate void RibbonCheckboxAction(object window, bool pressed);
}
