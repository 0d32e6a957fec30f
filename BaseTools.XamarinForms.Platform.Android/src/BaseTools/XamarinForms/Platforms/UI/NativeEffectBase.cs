/*
 * Connects a Forms-side effect to its Android implementation. Subclasses register callbacks keyed
 * by property name or by BindableProperty before attachment. OnAttached finds the Android Context,
 * picks the element's first TFormsEffect, subscribes to its change events, replays non-default
 * bindable values and runs every name-keyed action once. Later events reach the first matching
 * registration, and OnDetached unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using BaseTools.XamarinForms.UI.Effects;
using Xamarin.Forms.Platform.Android;

namespace BaseTools.XamarinForms.Platforms.UI;

public class NativeEffectBase<TFormsEffect> : PlatformEffect where TFormsEffect : EffectBase {
    /// <summary>
    /// All entries run on attach, but a change event runs only the first entry with that name.
    /// </summary>
    private readonly List<Tuple<string, Action>> _actions = new();
    /// <summary>
    /// Lookup compares the BindableProperty by reference, so only the first handler per property
    /// fires on change.
    /// </summary>
    private readonly List<Tuple<Xamarin.Forms.BindableProperty, Action<BindablePropertyChangedEventArgs>>> _bindablePropertyHandlers = new();


    protected TFormsEffect FormsEffect { get; private set; }
    protected Context     Context     { get; private set; }

    protected void InvokeOnPropertyChanged(string propertyName, Action action) =>
        _actions.Add(new Tuple<string, Action>(propertyName, action));

    protected void InvokeOnPropertyChanged(Xamarin.Forms.BindableProperty property, Action<BindablePropertyChangedEventArgs> action) =>
        _bindablePropertyHandlers.Add(new Tuple<Xamarin.Forms.BindableProperty, Action<BindablePropertyChangedEventArgs>>(property, action));

    protected override void OnAttached() {
        // try to find core native control first, if exits - this is good
        Context = Control?.Context;

        if (Context is null)
            // then try to fallback to container, not a good option but works in worse case
            Context = (Container as View)?.Context;


        FormsEffect = Element.Effects.FirstOrDefault(e => e is TFormsEffect) as TFormsEffect;

        FormsEffect.PropertyChanged += OnPropertyChanged;
        FormsEffect.BindablePropertyChanged += OnBindablePropertyChanged;

        // Values are read from Element, not from the effect.
        foreach (var (property, action) in _bindablePropertyHandlers) {
            // retrieve current value, and emulate change event
            var value        = Element.GetValue(property);
            var defaultValue = property.DefaultValue;

            // With default 0, a current value of 0 is skipped, while 5 calls the handler with
            // OldValue 0 and NewValue 5.
            if (!object.Equals(value, defaultValue)) {
                var args = new BindablePropertyChangedEventArgs {
                    Property = property,
                    NewValue = value,
                    OldValue = property.DefaultValue
                };

                action(args);
            }
        }

        // invoke attached actions
        foreach (var tuple in _actions)
            tuple.Item2();
    }

    void OnBindablePropertyChanged(object sender, BindablePropertyChangedEventArgs e) =>
        _bindablePropertyHandlers.FirstOrDefault(h => ReferenceEquals(h.Item1, e.Property))?.Item2.Invoke(e);

    void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
        _actions.FirstOrDefault(a => a.Item1 == e.PropertyName)?.Item2.Invoke();

    protected override void OnDetached() {
        if (FormsEffect is null)
            return;

        FormsEffect.BindablePropertyChanged -= OnBindablePropertyChanged;
        FormsEffect.PropertyChanged         -= OnPropertyChanged;

        // Clearing the reference makes a repeated detach stop at the null guard.
        FormsEffect = default;
    }
}
