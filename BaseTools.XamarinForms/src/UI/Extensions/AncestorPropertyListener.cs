/*
 * Resolves a value by walking from an element toward the root and taking the first element that
 * supplies one. The constructor builds the chain of element and ancestors, subscribes to each and
 * evaluates at once. A Parent change anywhere rebuilds the chain. A change to a tracked property
 * only re-evaluates. Handlers stay on every element of the chain until Stop removes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Extensions
{
    /// <summary>
    /// Gives the value of the nearest element, from the element itself up the Parent chain, that
    /// sets the property (or for which the selector returns non-null), else the default value.
    /// It re-evaluates when a Parent or a tracked property changes anywhere on the chain, and
    /// raises ValueChanged when the value differs.
    /// </summary>
    public class AncestorPropertyListener<T>
    {
        private readonly Element _element;
        /// <summary>
        /// Found is returned apart from the value, so a value equal to default(T), such as an
        /// explicitly set 0 or false, still counts as a hit and ends the walk.
        /// </summary>
        private readonly Func<Element, (bool Found, T Value)> _selector;
        private readonly T _defaultValue;
        /// <summary>
        /// Only property names are kept, because changes are matched against
        /// PropertyChangedEventArgs.PropertyName.
        /// </summary>
        private readonly string[] _trackedProperties;
        private readonly List<Element> _chain = new List<Element>();

        public AncestorPropertyListener(Element element, BindableProperty property)
            : this(element, property, default(T))
        {
        }

        public AncestorPropertyListener(Element element, BindableProperty property, T defaultValue)
            : this(element, defaultValue, new[] { property }, e => e.IsSet(property) ? (true, (T)e.GetValue(property)) : (false, default(T)))
        {
        }

        public AncestorPropertyListener(Element element, Func<Element, T> valueSelector, T defaultValue, params BindableProperty[] trackedProperties)
            : this(element, defaultValue, trackedProperties, e =>
            {
                var value = valueSelector(e);
                // Here null means not found, so with a non-nullable value type T every element
                // counts as found and the element itself decides.
                return (value != null, value);
            })
        {
        }

        private AncestorPropertyListener(Element element, T defaultValue, BindableProperty[] trackedProperties, Func<Element, (bool, T)> selector)
        {
            _element = element;
            _selector = selector;
            _defaultValue = defaultValue;
            _trackedProperties = trackedProperties.Select(p => p.PropertyName).ToArray();
            // Value starts at the default, so the first Evaluate changes it only when an element
            // in the chain supplies a different value.
            Value = defaultValue;
            Attach();
        }

        public event EventHandler ValueChanged;

        public T Value { get; private set; }

        public void Stop()
        {
            Detach();
        }

        private void Attach()
        {
            // The chain is collected nearest first, up to the root that exists at this moment,
            // which is the order Evaluate searches.
            for (var current = _element; current != null; current = current.Parent)
            {
                current.PropertyChanged += OnChainPropertyChanged;
                _chain.Add(current);
            }

            Evaluate();
        }

        private void Detach()
        {
            foreach (var element in _chain)
            {
                element.PropertyChanged -= OnChainPropertyChanged;
            }

            _chain.Clear();
        }

        private void OnChainPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Element.Parent))
            {
                // A new Parent anywhere can add or drop ancestors. Detach runs first so no element
                // is subscribed twice, then the chain is rebuilt from _element.
                Detach();
                Attach();
            }
            else if (_trackedProperties.Contains(e.PropertyName))
            {
                Evaluate();
            }
        }

        private void Evaluate()
        {
            var value = _defaultValue;
            foreach (var element in _chain)
            {
                var (found, elementValue) = _selector(element);
                if (found)
                {
                    value = elementValue;
                    break;
                }
            }

            // Setting a tracked property to an equal value, or changing it above the element that
            // wins, raises no ValueChanged.
            if (!EqualityComparer<T>.Default.Equals(value, Value))
            {
                Value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
