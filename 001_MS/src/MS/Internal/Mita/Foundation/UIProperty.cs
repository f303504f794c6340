/*
 * Keeps a fixed table of UI Automation properties, each pairing a short name with its
 * AutomationProperty and value type. Static fields initialize in the order they are written, so
 * byName exists before all calls Create, which fills it; if the two declarations were swapped,
 * Create would find byName null. Get and Find look names up in byName, while All keeps the order
 * of the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Automation;

namespace MS.Internal.Mita.Foundation
{
    /// <summary>
    /// A UI Automation property by its short name ("Name", "ProcessId", ...). There is one
    /// instance per name, so instances compare with ==.
    /// </summary>
    public sealed class UIProperty
    {
        /// <summary>
        /// Private, so Create is the only source of instances; to add a property, add a line there.
        /// </summary>
        private UIProperty(string name, AutomationProperty automationProperty, Type type)
        {
            this.name = name;
            this.automationProperty = automationProperty;
            this.type = type;
        }

        /// <summary>
        /// Returns the property of the given name; throws ArgumentException for an unknown name.
        /// </summary>
        public static UIProperty Get(string name)
        {
            // Find ignores case, so Get("processid") returns the ProcessId instance; Get("Foo")
            // gets null here and throws.
            UIProperty property = Find(name);
            if (property == null)
            {
                throw new ArgumentException("Unknown property: " + name, "name");
            }
            return property;
        }

        /// <summary>
        /// Every property an element has, in the order the property list shows them.
        /// </summary>
        public static ReadOnlyCollection<UIProperty> All
        {
            get { return all; }
        }

        /// <summary>
        /// The short name, e.g. "AutomationId".
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        public override string ToString()
        {
            return name;
        }

        internal AutomationProperty AutomationProperty
        {
            get { return automationProperty; }
        }

        /// <summary>
        /// The type of the property's value.
        /// </summary>
        internal Type Type
        {
            get { return type; }
        }

        /// <summary>
        /// Returns the property of the given name (case-insensitive), or null.
        /// </summary>
        internal static UIProperty Find(string name)
        {
            UIProperty property;
            // TryGetValue leaves property null on a miss, and a null name makes it throw
            // ArgumentNullException instead of returning null.
            return byName.TryGetValue(name, out property) ? property : null;
        }

        private static ReadOnlyCollection<UIProperty> Create()
        {
            List<UIProperty> list = new List<UIProperty>();
            list.Add(new UIProperty("Name", AutomationElement.NameProperty, typeof(string)));
            list.Add(new UIProperty("ClassName", AutomationElement.ClassNameProperty, typeof(string)));
            list.Add(new UIProperty("AutomationId", AutomationElement.AutomationIdProperty, typeof(string)));
            list.Add(new UIProperty("FrameworkId", AutomationElement.FrameworkIdProperty, typeof(string)));
            list.Add(new UIProperty("AccessKey", AutomationElement.AccessKeyProperty, typeof(string)));
            list.Add(new UIProperty("ControlType", AutomationElement.ControlTypeProperty, typeof(ControlType)));
            list.Add(new UIProperty("LocalizedControlType", AutomationElement.LocalizedControlTypeProperty, typeof(string)));
            // This is the WPF Rect that UI Automation returns, not the System.Drawing.Rectangle
            // that UIObject.BoundingRectangle converts it to.
            list.Add(new UIProperty("BoundingRectangle", AutomationElement.BoundingRectangleProperty, typeof(System.Windows.Rect)));
            list.Add(new UIProperty("ProcessId", AutomationElement.ProcessIdProperty, typeof(int)));
            list.Add(new UIProperty("NativeWindowHandle", AutomationElement.NativeWindowHandleProperty, typeof(int)));
            // Each number of the runtime id is one element of the array; UIObject.RuntimeId joins
            // them with dots, as in "42.1234".
            list.Add(new UIProperty("RuntimeId", AutomationElement.RuntimeIdProperty, typeof(int[])));
            list.Add(new UIProperty("IsPassword", AutomationElement.IsPasswordProperty, typeof(bool)));
            list.Add(new UIProperty("IsEnabled", AutomationElement.IsEnabledProperty, typeof(bool)));
            list.Add(new UIProperty("HasKeyboardFocus", AutomationElement.HasKeyboardFocusProperty, typeof(bool)));
            list.Add(new UIProperty("IsKeyboardFocusable", AutomationElement.IsKeyboardFocusableProperty, typeof(bool)));
            list.Add(new UIProperty("IsOffscreen", AutomationElement.IsOffscreenProperty, typeof(bool)));
            list.Add(new UIProperty("IsControlElement", AutomationElement.IsControlElementProperty, typeof(bool)));
            list.Add(new UIProperty("IsContentElement", AutomationElement.IsContentElementProperty, typeof(bool)));
            // Runs after every entry is added, so a failure leaves byName partly filled but the
            // class unusable anyway.
            foreach (UIProperty property in list)
            {
                // Add throws on a repeated name, even one differing only in case, and that
                // surfaces as a TypeInitializationException on first use of UIProperty.
                byName.Add(property.name, property);
            }
            // AsReadOnly wraps the list so callers of All cannot change it; this order is the one
            // PropertyChangedWaiter registers.
            return list.AsReadOnly();
        }

        private readonly string name;
        private readonly AutomationProperty automationProperty;
        private readonly Type type;
        /// <summary>
        /// OrdinalIgnoreCase makes "name" and "NAME" both find Name, whatever the current culture.
        /// </summary>
        private static readonly Dictionary<string, UIProperty> byName = new Dictionary<string, UIProperty>(StringComparer.OrdinalIgnoreCase);
        private static readonly ReadOnlyCollection<UIProperty> all = Create();
    }
}
