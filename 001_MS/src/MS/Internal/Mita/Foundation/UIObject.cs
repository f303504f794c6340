using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Automation;

namespace MS.Internal.Mita.Foundation
{
    /// <summary>
    /// Makes objects of type T from UI Automation elements.
    /// </summary>
    public interface IFactory<T>
    {
        T Create(AutomationElement element);
    }

    /// <summary>
    /// A UI element, over its UI Automation element. Reading a property of an element that is
    /// gone throws ElementNotAvailableException.
    /// </summary>
    public class UIObject
    {
        public UIObject(AutomationElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// Makes UIObjects from elements (for UIAncestors and the like).
        /// </summary>
        public static IFactory<UIObject> Factory
        {
            get { return factory; }
        }

        /// <summary>
        /// The element at the screen point, or null.
        /// </summary>
        public static UIObject FromPoint(Point point)
        {
            return Wrap(AutomationElement.FromPoint(new System.Windows.Point(point.X, point.Y)));
        }

        /// <summary>
        /// The element that has the keyboard focus, or null.
        /// </summary>
        public static UIObject Focused
        {
            get { return Wrap(AutomationElement.FocusedElement); }
        }

        public AutomationElement AutomationElement
        {
            get { return element; }
        }

        public string Name
        {
            get { return element.Current.Name; }
        }

        public string ClassName
        {
            get { return element.Current.ClassName; }
        }

        public string AutomationId
        {
            get { return element.Current.AutomationId; }
        }

        public string FrameworkId
        {
            get { return element.Current.FrameworkId; }
        }

        public string AccessKey
        {
            get { return element.Current.AccessKey; }
        }

        public bool IsPassword
        {
            get { return element.Current.IsPassword; }
        }

        public ControlType ControlType
        {
            get { return element.Current.ControlType; }
        }

        /// <summary>
        /// The runtime id as its numbers joined with dots, e.g. "42.1234".
        /// </summary>
        public string RuntimeId
        {
            get
            {
                int[] runtimeId = element.GetRuntimeId();
                string[] parts = new string[runtimeId.Length];
                for (int i = 0; i < runtimeId.Length; i++)
                {
                    parts[i] = runtimeId[i].ToString(CultureInfo.InvariantCulture);
                }
                return string.Join(".", parts);
            }
        }

        /// <summary>
        /// The element's screen rectangle; empty for an element with none.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                System.Windows.Rect rect = element.Current.BoundingRectangle;
                if (rect.IsEmpty)
                {
                    return Rectangle.Empty;
                }
                return new Rectangle((int)rect.Left, (int)rect.Top, (int)rect.Width, (int)rect.Height);
            }
        }

        public bool Matches(UICondition condition)
        {
            return condition.Matches(element);
        }

        /// <summary>
        /// The property's raw value (an element comes back as a UIObject). Throws
        /// InvalidOperationException when the value cannot be read.
        /// </summary>
        public object GetProperty(UIProperty property)
        {
            object value;
            try
            {
                value = element.GetCurrentPropertyValue(property.AutomationProperty);
            }
            catch (ElementNotAvailableException e)
            {
                throw new InvalidOperationException(e.Message, e);
            }
            AutomationElement other = value as AutomationElement;
            return other == null ? value : new UIObject(other);
        }

        /// <summary>
        /// A picture of the element's area of the screen.
        /// </summary>
        public Bitmap GetImage()
        {
            Rectangle rectangle = BoundingRectangle;
            Bitmap bitmap = new Bitmap(rectangle.Width, rectangle.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(rectangle.Location, Point.Empty, rectangle.Size);
            }
            return bitmap;
        }

        /// <summary>
        /// Types the keys into the focused window, see Keyboard.SendKeys for the syntax.
        /// </summary>
        public void SendKeys(string keys)
        {
            Keyboard.Instance.SendKeys(keys);
        }

        public override bool Equals(object obj)
        {
            UIObject other = obj as UIObject;
            return other != null && element.Equals(other.element);
        }

        public override int GetHashCode()
        {
            return element.GetHashCode();
        }

        /// <summary>
        /// E.g. button "OK" (Button, 1, 42.1234).
        /// </summary>
        public override string ToString()
        {
            try
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} \"{1}\" ({2}, {3}, {4})",
                    element.Current.LocalizedControlType, Name, ClassName, AutomationId, RuntimeId);
            }
            catch (ElementNotAvailableException)
            {
                return "(element not available)";
            }
        }

        private static UIObject Wrap(AutomationElement element)
        {
            return element == null ? null : new UIObject(element);
        }

        private sealed class UIObjectFactory : IFactory<UIObject>
        {
            public UIObject Create(AutomationElement element)
            {
                return new UIObject(element);
            }
        }

        private readonly AutomationElement element;
        private static readonly IFactory<UIObject> factory = new UIObjectFactory();
    }
}
