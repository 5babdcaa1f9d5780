/*
 * A XAML markup extension that turns a resource key into localized text when the page loads, and
 * keeps that target updated when the language changes. During ProvideValue it appends a (root
 * type, (property name, key)) entry to the target's attached UiElementMulAttached list, so
 * ChangeMultiLanguageHelper.EnumVisual can reapply it later. It also registers with
 * MultiLanguageProvider as a listener. The static DummyContextProvider.ClassUri set is shared by
 * all instances and is cleared and refilled under its lock on every evaluation. Loaded and
 * Unloaded handlers turn the listener registration on and off across the element's life.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Reflection;
using System.Xaml;

namespace WelneTro.Utility.MultiLanguage
{
    /// <summary>
    /// 多语言扩展类
    /// </summary>
    public class MultiLanguageOld : MarkupExtension, IEventListener
    {
        /// <summary>
        /// The resource key given in XAML, fixed at construction.
        /// </summary>
        private readonly string _key;
        /// <summary>
        /// Full name of the XAML root object's type, passed to GetValue as the lookup scope. It is
        /// null when no root object provider is available.
        /// </summary>
        public string _classPath;
        /// <summary>
        /// Set only when the target is a FrameworkElement; only such targets get the Unloaded and
        /// Loaded handlers.
        /// </summary>
        private FrameworkElement _targetObject;
        private PropertyInfo _targetProperty;

        /// <summary>
        /// 元标记语言构造函数
        /// </summary>
        /// <param name="key"></param>
        public MultiLanguageOld(string key)
        {
            this._key = key;
        }
        /// <summary>
        /// 元标记语言执行方法，将资源信息注入到元素属性里
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            bool dataContextExistAtLast = false;

            // Clearing here means that, after this call, ClassUri holds at most the current root
            // type name.
            lock (DummyContextProvider.s_classUriLock)
            {
                //新建默认的资源查找类型列表
                if (DummyContextProvider.ClassUri == null)
                {
                    DummyContextProvider.ClassUri = new HashSet<string>();
                }
                DummyContextProvider.ClassUri.Clear();
            }

            try
            {
                IProvideValueTarget provideValueTarget = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
                IUriContext uriContext = (IUriContext)serviceProvider.GetService(typeof(IUriContext));
                IRootObjectProvider objectProvider = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));

                if (provideValueTarget.TargetObject is FrameworkElement)
                {
                    _targetObject = (FrameworkElement)provideValueTarget.TargetObject;
                    _targetObject.Unloaded += new RoutedEventHandler(_targetObject_Unloaded);
                }

                // This check is wider than the FrameworkElement check above. Non-visual dependency
                // objects such as a DataGridColumn still get their tag entry, which EnumVisual
                // reads through the column header.
                DependencyObject dependencyObject = provideValueTarget.TargetObject as DependencyObject;
                //保存选择属性和关键字的对应关系到附加属性
                if (dependencyObject != null)
                {
                    DependencyProperty prop = provideValueTarget.TargetProperty as DependencyProperty;
                    if (prop != null)
                    {
                        // The CLR property with the dependency property's name is used later
                        // through reflection; a dependency property without a same-named CLR
                        // wrapper leaves this null, so later language changes do not reach it.
                        _targetProperty = dependencyObject.GetType().GetProperty(prop.Name);
                        // use attach property to save list of property and its' language resource key.
                        List<KeyValuePair<Type, KeyValuePair<string, string>>> propertyLangueKeyList = UiElementMulAttached.GetPropertyLangueKeyList(dependencyObject);
                        // The first tagged property on an element creates the list; later
                        // properties on the same element append to it.
                        if (propertyLangueKeyList == null)
                        {
                            propertyLangueKeyList = new List<KeyValuePair<Type, KeyValuePair<string, string>>>();
                        }

                        // DBNull stands in when there is no root object, and EnumVisual then looks
                        // the key up without a type.
                        Type p_Type;
                        if (objectProvider != null)
                        {
                            p_Type = objectProvider.RootObject.GetType();
                        }
                        else
                        {
                            p_Type = typeof(DBNull);
                        }
                        propertyLangueKeyList.Add(new KeyValuePair<Type, KeyValuePair<string, string>>(p_Type, new KeyValuePair<string, string>(prop.Name, this._key)));
                        UiElementMulAttached.SetPropertyLangueKeyList(dependencyObject, propertyLangueKeyList);
                    }
                }

                lock (DummyContextProvider.s_classUriLock)
                {
                    if (DummyContextProvider.ClassUri != null)
                    {
                        if (!dataContextExistAtLast && objectProvider != null)
                        {
                            DummyContextProvider.ClassUri.Add(objectProvider.RootObject.GetType().ToString());
                        }
                    }
                }
                //计算字符串资源属性的类型名称
                _classPath = objectProvider != null ? objectProvider.RootObject.GetType().ToString() : null;

                //增加监听者，如果语言发生变化，触发语言变化事件，自动更新值
                MultiLanguageProvider.Instance.AddListener(this);

                // The initial value comes from the same key and class path that
                // InformCultureChanged uses later, so the first and the updated text match.
                return MultiLanguageProvider.Instance.GetValue(this._key, this._classPath);
            }
            catch (Exception)
            {
                // Any failure shows the raw key instead of a translation.
                return _key;
            }
        }

        /// <summary>
        /// When the element is unloaded, the handler swaps Unloaded for Loaded and removes the
        /// listener, so language changes are not pushed to an unloaded element.
        /// </summary>
        void _targetObject_Unloaded(object sender, RoutedEventArgs e)
        {
            _targetObject.Unloaded -= new RoutedEventHandler(_targetObject_Unloaded);
            _targetObject.Loaded += new RoutedEventHandler(_targetObject_Loaded);
            MultiLanguageProvider.Instance.RemoveListener(this);
        }

        /// <summary>
        /// On reload the handler re-registers, restores the Unloaded hook, and refreshes at once,
        /// picking up any language change made while the element was unloaded.
        /// </summary>
        private void _targetObject_Loaded(object sender, RoutedEventArgs e)
        {
            _targetObject.Loaded -= new RoutedEventHandler(_targetObject_Loaded);
            _targetObject.Unloaded += new RoutedEventHandler(_targetObject_Unloaded);
            MultiLanguageProvider.Instance.AddListener(this);
            InformCultureChanged();
        }

        /// <summary>
        /// 语言变更监听处理函数
        /// </summary>
        public void InformCultureChanged()
        {
            //如果语言发生了变化，这里会更新指定控件的属性
            try
            {
                // Any failure in the lookup or in the reflection set is ignored, and the property
                // keeps its previous value.
                var val = MultiLanguageProvider.Instance.GetValue(this._key, this._classPath);
                _targetProperty.SetValue(_targetObject, val, null);
            }
            catch (Exception)
            {
            }
        }
    }
}
