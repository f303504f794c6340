/*
 * Lazily yields the ancestors of start that pass condition, nearest first, each wrapped by the
 * factory. Every enumeration walks the raw tree again from scratch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Automation;

namespace MS.Internal.Mita.Foundation.Collections
{
    /// <summary>
    /// The ancestors of an element that match a condition, parent first; the desktop, which is
    /// every element's ancestor, always comes last.
    /// </summary>
    public class UIAncestors<T> : IEnumerable<T>
    {
        public UIAncestors(UIObject start, UICondition condition, IFactory<T> factory)
        {
            this.start = start;
            this.condition = condition;
            this.factory = factory;
        }

        public IEnumerator<T> GetEnumerator()
        {
            AutomationElement root = AutomationElement.RootElement;
            TreeWalker walker = TreeWalker.RawViewWalker;
            // Starts at the parent, so start itself is never yielded, and follows the raw view,
            // which hides no elements.
            for (AutomationElement element = walker.GetParent(start.AutomationElement); element != null; element = walker.GetParent(element))
            {
                // The root is yielded without testing condition and ends the walk. A chain that
                // never reaches the root stops when GetParent returns null.
                if (element.Equals(root))
                {
                    yield return factory.Create(element);
                    yield break;
                }
                if (condition.Matches(element))
                {
                    yield return factory.Create(element);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private readonly UIObject start;
        private readonly UICondition condition;
        private readonly IFactory<T> factory;
    }
}
