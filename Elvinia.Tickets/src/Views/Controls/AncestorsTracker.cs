/*
 * Follows an element's chain of parents, from the element itself up to the first one the stop
 * predicate accepts, subscribing to each one's property changes. When a tracked element gets a new
 * parent, the entries above it are released, and if the stopping element was among them or never
 * found, the chain is walked again from the new parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class AncestorsTracker
    {
        /// <summary>
        /// Ordered from the starting element upward, so index 0 is the element given to the
        /// constructor.
        /// </summary>
        private readonly List<Element> _ancestorCollection = new List<Element>();
        private readonly Action<Element> _onAttached;
        private readonly Func<Element, bool> _stopFunc;
        private readonly Action<Element> _onReleased;
        /// <summary>
        /// The first element the predicate accepted; it stays null when the walk reaches the top
        /// without a match.
        /// </summary>
        private Element _stopElement;

        public AncestorsTracker(Element element, Func<Element, bool> stopFunc, Action<Element> onAttached, Action<Element> onReleased)
        {
            _onAttached = onAttached;
            _stopFunc = stopFunc;
            _onReleased = onReleased;
            AddNewAncestors(element);
        }
        
        public void Stop()
        {
            // An index of -1 makes the loop release every entry, the starting element included.
            RemoveAllNextAnsectors(-1);
        }

        private void AddNewAncestors(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                current.PropertyChanged += OnPropertyChanged;
                _onAttached(current);
                var shouldStop = _stopFunc(current);
                // The accepted element is added before returning, so it is tracked and later
                // released like the rest.
                _ancestorCollection.Add(current);
                if (shouldStop)
                {
                    _stopElement = current;
                    return;
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var current = (Element)sender;
            if (e.PropertyName == nameof(Element.Parent))
            {
                RemoveAllNextAnsectors(current);
                // Contains(null) is false, so a chain that never met the predicate is also
                // rebuilt.
                if (!_ancestorCollection.Contains(_stopElement))
                {
                    _stopElement = null;
                    AddNewAncestors(current.Parent);
                }
            }
        }

        private void RemoveAllNextAnsectors(Element lastAnsector)
        {
            var index = _ancestorCollection.IndexOf(lastAnsector);
            RemoveAllNextAnsectors(index);
        }
        private void RemoveAllNextAnsectors(int lastIndex)
        {
            // Releases from the top down: with [A, B, C] and B reparented, only C at index 2 is
            // released, and B keeps its subscription.
            for (var i = _ancestorCollection.Count - 1; i > lastIndex; i--)
            {
                var ancestor = _ancestorCollection[i];
                ancestor.PropertyChanged -= OnPropertyChanged;
                _onReleased?.Invoke(ancestor);
                _ancestorCollection.RemoveAt(i);
            }
        }
    }
}
