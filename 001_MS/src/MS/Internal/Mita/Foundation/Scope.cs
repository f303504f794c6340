namespace MS.Internal.Mita.Foundation
{
    /// <summary>
    /// Where below a root element a waiter watches (values of UI Automation's TreeScope).
    /// </summary>
    public enum Scope
    {
        /// <summary>
        /// The element itself.
        /// </summary>
        Element = 1,

        /// <summary>
        /// The element itself and its children, e.g. the windows a window opens.
        /// </summary>
        WindowElementChildren = 3,

        /// <summary>
        /// Everything below the element, not the element itself.
        /// </summary>
        Descendants = 4
    }
}
