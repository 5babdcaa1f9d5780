/*
 * Supplies WPF property values from a per-language configuration through a XAML markup extension
 * whose content is a fallback string. ProvideValue records the root object's type, the target
 * element and a reflected CLR property. It then returns a one-way binding to this object's Value
 * property, except in design mode, where it returns the converted DefaultValue directly. Reading
 * Value looks up a string keyed by current language, root type full name, element Name and
 * property name, and converts it with ConverterValue. If that gives nothing, Value falls back to
 * the converted DefaultValue and then to the property's current value on the element. A static
 * language-change event, reached through a weakly held listener, raises PropertyChanged for Value
 * so the binding reads it again under the new language.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xaml;
using System.Reflection;
using System.Linq.Expressions;


namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// Marking DefaultValue as the content property lets the fallback be given as element content
    /// in property-element syntax; the positional form in braces goes through the string
    /// constructor instead.
    /// </summary>
    [ContentProperty("DefaultValue")]
    public class PropertyExtend : MarkupExtension, INotifyPropertyChanged
    {
        private string m_classPath;
        /// <summary>
        /// Type of the XAML root object; its FullName is the class key in configuration lookups.
        /// </summary>
        private Type m_rootType;
        /// <summary>
        /// Each read of Value recomputes this and overwrites it, so it never short-circuits a
        /// lookup.
        /// </summary>
        private object m_value;
        private string m_DefaultValue;
        /// <summary>
        /// Null when the target is a Setter or any other object that is not a FrameworkElement,
        /// which makes the configuration lookup return null.
        /// </summary>
        private FrameworkElement m_targertElement;
        /// <summary>
        /// Reflected CLR property matching the target dependency property; its PropertyType drives
        /// conversion and its Name is the property key in the configuration.
        /// </summary>
        private PropertyInfo m_targetProperty;

        public string DefaultValue
        {
            get { return m_DefaultValue; }
            set { m_DefaultValue = value; }
        }

        public object Value
        {
            get
            {
                // In design mode the configuration is not consulted; the order is DefaultValue,
                // then the element's current property value.
                if (Services.InDesignMode)
                {
                    /*只信任DefaultValue*/
                    m_value = TryGetDefaultValue(DefaultValue, m_targetProperty);
                    if (m_value == null)
                    {
                        try
                        {
                            // A null m_targetProperty or element makes this reflection call throw,
                            // and the catch turns that into null so the check below reports it.
                            m_value = m_targetProperty.GetValue(m_targertElement, null);
                        }
                        catch
                        {
                            m_value = null;
                        }
                    }
                    // Reached when there is neither a convertible DefaultValue nor a readable
                    // non-null property value.
                    if (m_value == null) { throw new ArgumentException("DefaultValue,m_targetProperty,m_targertElement"); }
                }
                else
                {
                    // Precedence is language configuration, then DefaultValue, then the existing
                    // value. Example: a Width property with no configuration entry and
                    // DefaultValue "120" gets null here, and ConverterValue then yields the double
                    // 120.
                    m_value = GetMultiConfigPropertyValue(m_rootType, m_targertElement, m_targetProperty);
                    if (m_value == null)
                    {
                        m_value = TryGetDefaultValue(DefaultValue, m_targetProperty);
                    }
                    if (m_value == null)
                    {
                        try {
                            m_value = m_targetProperty.GetValue(m_targertElement, null);
                        }
                        catch {
                            m_value = null;
                        }
                    }
                    if (m_value == null)
                    {
                        throw new ArgumentException("DefaultValue,m_targetProperty,m_targertElement");
                    }
                }
                return m_value;
            }
            // The assigned value is not kept, because the getter recomputes and overwrites m_value
            // on every read.
            set { m_value = value; }
        }

        /// <summary>
        /// Runs only after the instance is collected, which the weak listener allows; unsubscribing
        /// here stops the static event from holding the listener for the rest of the process.
        /// </summary>
        ~PropertyExtend()
        {
            LanguageService.LanguageChangeEvent -= m_Listener.OnLanguageChanged;
        }

        /// <summary>
        /// Converts DefaultValue to the target property's type. Returns null when DefaultValue is
        /// blank, no target property was resolved, or the type is not one ConverterValue handles.
        /// </summary>
        private object TryGetDefaultValue(string value, PropertyInfo info)
        {
            object realValue = null;
            if (!string.IsNullOrWhiteSpace(DefaultValue) &&
                m_targetProperty != null &&
                m_targetProperty.PropertyType != null
                )
            {
                realValue = ConverterValue(m_targetProperty.PropertyType, DefaultValue);
            }
            return realValue;
        }

        public PropertyExtend()
        {
            // This subscribes to the static language event so that a switch raises PropertyChanged
            // for Value. The listener holds this instance weakly, so the event does not keep it and
            // its element alive, and the finalizer can remove the listener.
            m_Listener = new LanguageChangeListener(this);
            LanguageService.LanguageChangeEvent += m_Listener.OnLanguageChanged;
        }

        /// <summary>
        /// Kept so the finalizer can unsubscribe the same delegate target that the constructor
        /// subscribed.
        /// </summary>
        private readonly LanguageChangeListener m_Listener;

        /// <summary>
        /// Forwards the language event to the extension while holding it only weakly.
        /// </summary>
        private sealed class LanguageChangeListener
        {
            /// <summary>
            /// Weak so that the static event, which holds this listener, does not also keep the
            /// extension reachable.
            /// </summary>
            private readonly WeakReference m_Owner;

            public LanguageChangeListener(PropertyExtend owner)
            {
                m_Owner = new WeakReference(owner);
            }

            /// <summary>
            /// After the owner is collected this becomes a no-op until the owner's finalizer
            /// removes it from the event.
            /// </summary>
            public void OnLanguageChanged(object sender, EventArgs e)
            {
                PropertyExtend owner = m_Owner.Target as PropertyExtend;
                if (owner != null)
                {
                    owner.LanguageService_LanguageChangeEvent(sender, e);
                }
            }
        }

        /// <summary>
        /// Used by the positional form, where the first argument inside the braces becomes
        /// DefaultValue.
        /// </summary>
        public PropertyExtend(string defaultValue) : this()
        {
            this.DefaultValue = defaultValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Both services are required; if either is absent, the dereferences below throw.
            IProvideValueTarget targetProvider = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            IRootObjectProvider rootObjectProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));
            // The root type identifies the XAML class being loaded, and its FullName later becomes
            // the configuration class key.
            m_rootType = rootObjectProvider.RootObject.GetType();
            m_classPath = m_rootType.ToString();
            m_targertElement = targetProvider.TargetObject as FrameworkElement;
            DependencyProperty dp = targetProvider.TargetProperty as DependencyProperty;
            // Only a dependency property, set directly or through a Setter, resolves to a CLR
            // property of the same name. Otherwise m_targetProperty stays null, no default
            // converts, and Value ends up throwing.
            if (dp != null) {
                // Looked up on the runtime type of the target by the dependency property's name.
                m_targetProperty = targetProvider.TargetObject.GetType().GetProperty(dp.Name);
            }
            else if (targetProvider.TargetObject is Setter && ((Setter)targetProvider.TargetObject).Property != null) {
                DependencyProperty setterDp = ((Setter)targetProvider.TargetObject).Property;
                // For a Setter the property is looked up on the dependency property's owner type,
                // since the Setter itself has no such CLR property.
                m_targetProperty = setterDp.OwnerType.GetProperty(setterDp.Name);
            }
            // Returns the converted default directly, or null if it does not convert, so the
            // designer gets a plain value without a binding.
            if (Services.InDesignMode)
            {
                var value = TryGetDefaultValue(DefaultValue, m_targetProperty);
                return value;
            }

            // The Setter stores the Binding object itself and applies it to each element the style
            // reaches, all bound to this one extension instance.
            if (targetProvider.TargetObject is Setter)
            {
                Binding binding = new Binding("Value") { Source = this, Mode = BindingMode.OneWay };
                return binding;
            }
            else
            {
                // Evaluating the binding here yields an expression attached to the target
                // property; with Source set to this, the element re-reads Value on each
                // PropertyChanged.
                Binding binding = new Binding("Value") { Source = this, Mode = BindingMode.OneWay };
                return binding.ProvideValue(serviceProvider);
            }
        }



        /// <summary>
        /// Converts a string only for the listed WPF and primitive types; any other type, including
        /// string and object, gives null. Int32 and Int64 yield 0 on a parse failure, and Double
        /// yields null. The remaining types fall back to a fixed default when their converter
        /// throws or returns null. Example: Thickness with "2,4" gives left and right 2, top and
        /// bottom 4.
        /// </summary>
        public static object ConverterValue(Type targetType, string stringValue)
        {
            object value = null;
            if (string.IsNullOrWhiteSpace(stringValue) || targetType == null) { return null; }
            if (targetType == typeof(Int32))
            {
                int result = 0;
                // TryParse leaves result at 0 on failure, so "abc" still yields a boxed 0 rather
                // than null.
                int.TryParse(stringValue, out result);
                value = result;
            }
            else if (targetType == typeof(Int64))
            {
                long result = 0;
                long.TryParse(stringValue, out result);
                value = result;
            }
            else if (targetType == typeof(Double))
            {
                double result = 0;
                // Unlike the integer cases, a failed double parse leaves value null, so the method
                // returns null.
                if (double.TryParse(stringValue, out result))
                {
                    value = result;
                }
            }
            else if (targetType == typeof(Thickness))
            {
                try
                {
                    ThicknessConverter converter = new ThicknessConverter();
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = new Thickness(1); }//全局默认值是1像素
            }
            else if (targetType == typeof(GridLength))
            {
                try
                {
                    GridLengthConverter converter = new GridLengthConverter();
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = GridLength.Auto; }
            }
            else if (targetType == typeof(DataGridLength))
            {
                try
                {
                    DataGridLengthConverter converter = new DataGridLengthConverter();
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = DataGridLength.Auto; }
            }
            else if (targetType == typeof(Brush))
            {
                try
                {
                    // BrushConverter returns a SolidColorBrush, a subclass of Brush, which the
                    // final check accepts through IsSubclassOf.
                    BrushConverter converter = new BrushConverter();
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = Brushes.White; }
            }
            else if (targetType == typeof(VerticalAlignment))
            {
                try
                {
                    System.ComponentModel.EnumConverter converter = new EnumConverter(typeof(VerticalAlignment));
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = VerticalAlignment.Center; }
            }
            else if (targetType == typeof(HorizontalAlignment))
            {
                try
                {
                    System.ComponentModel.EnumConverter converter = new EnumConverter(typeof(HorizontalAlignment));
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = HorizontalAlignment.Center; }
            }
            else if (targetType == typeof(Orientation))
            {
                try
                {
                    System.ComponentModel.EnumConverter converter = new EnumConverter(typeof(Orientation));
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = Orientation.Horizontal; }
            }
            else if (targetType == typeof(Boolean))
            {
                try
                {
                    System.ComponentModel.BooleanConverter converter = new System.ComponentModel.BooleanConverter();
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                // An unparseable string such as "yes" makes the converter throw and ends here as
                // true.
                if (value == null) { value = true; }
            }
            else if (targetType == typeof(Visibility))
            {
                try
                {
                    System.ComponentModel.EnumConverter converter = new EnumConverter(typeof(Visibility));
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = Visibility.Visible; }
            }
            else if (targetType == typeof(ScrollBarVisibility))
            {
                try
                {
                    System.ComponentModel.EnumConverter converter = new EnumConverter(typeof(ScrollBarVisibility));
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = ScrollBarVisibility.Auto; }
            }
            else if (targetType == typeof(FontWeight))
            {
                try
                {
                    FontWeightConverter converter = new FontWeightConverter();
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = FontWeights.Normal; }
            }
            else if (targetType == typeof(FontStyle))
            {
                try
                {
                    FontStyleConverter converter = new FontStyleConverter();
                    value = converter.ConvertFromString(stringValue);
                }
                catch
                {
                    value = null;
                }
                if (value == null) { value = FontStyles.Normal; }
            }

            if (value != null)
            {
                // Accepts an exact type match or a subclass, so a Brush subtype passes while boxed
                // structs and enums must match exactly.
                if (value.GetType() == targetType || value.GetType().IsSubclassOf(targetType))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null so that callers fall back in these cases: no language is set, any input is
        /// null, the element has no Name, or the configuration has no non-blank string for the key
        /// made of language, rootType.FullName, element name and property name. A found string is
        /// converted by ConverterValue, which may give null or the type's fixed default.
        /// </summary>
        public static object GetMultiConfigPropertyValue(Type rootType, FrameworkElement element, PropertyInfo propertyInfo)
        {
            LanguageService service = new LanguageService();
            var currentLanguage = service.CurrentLanguage;
            if (string.IsNullOrWhiteSpace(currentLanguage) ||
                rootType == null ||
                element == null ||
                propertyInfo == null)
            {
                return null;
            }
            // Unnamed elements cannot be keyed in the configuration, so they always take the
            // fallback path.
            var elementName = element.Name ?? string.Empty;
            if (string.IsNullOrWhiteSpace(elementName))
            {
                return null;
            }
            var stringValue = PropertyExtendConfigHelper.GetPropertyValueString(currentLanguage,
                                                                         rootType.FullName,
                                                                         elementName,
                                                                         propertyInfo.Name);
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return null;
            }
            var value = PropertyExtend.ConverterValue(propertyInfo.PropertyType, stringValue);
            return value;
        }


        /// <summary>
        /// Raising PropertyChanged for Value makes each binding created in ProvideValue call the
        /// getter again, which repeats the configuration lookup for the new language.
        /// </summary>
        private void LanguageService_LanguageChangeEvent(object sender, EventArgs e)
        {
            NotifyValueChanged();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyValueChanged()
        {
            if (PropertyChanged != null)
            {
                // One static args object is reused because every notification names the same
                // property, Value.
                PropertyChanged(this, s_ValueChangedEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs s_ValueChangedEventArgs =
                                            new PropertyChangedEventArgs("Value");
        #endregion
    }
}
