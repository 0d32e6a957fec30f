/*
 * Data-simulator settings view that stays hidden and unbuilt until an ancestor sets the attached
 * IsEmbedded flag. The constructor resolves its view model from the service factory and listens
 * for IsEmbedded changes on ancestors. A true value initializes the view, false hides it, and null
 * leaves it as it is.
 */
using System;
using System.Runtime.CompilerServices;
using BaseTools.Core.DI;
using BaseTools.XamarinForms.UI.Extensions;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Controls
{
    public partial class DataSimulatorSettingsControl : ContentView
    {
        /// <summary>
        /// Nullable and null by default, so "not yet set" differs from an explicit false.
        /// </summary>
        public static readonly BindableProperty IsEmbeddedProperty = BindableProperty.CreateAttached("IsEmbedded", typeof(bool?), typeof(DataSimulatorSettingsControl), null, BindingMode.OneWay);

        private readonly AncestorPropertyListener<bool?> _isEmbeddedListener;

        public bool DisableRendering { get; }

        public static bool? GetIsEmbedded(
            View control)
            => (bool?)control.GetValue(IsEmbeddedProperty);

        public static void SetIsEmbedded(
            View control,
            bool? value)
            => control.SetValue(IsEmbeddedProperty, value);

        public DataSimulatorSettingsControl()
        {
            // Starts hidden so nothing shows before IsEmbedded turns true.
            IsVisible = false;

            DisableRendering = true;

            BindingContext = ServiceFactory.Instance.Resolve<DataSimulatorViewModel>();

            _isEmbeddedListener = new AncestorPropertyListener<bool?>(this, IsEmbeddedProperty);
            _isEmbeddedListener.ValueChanged += OnIsEmbeddedChanged;
        }

        private void OnIsEmbeddedChanged(
            object sender,
            EventArgs e)
        {
            var isEmbedded = _isEmbeddedListener.Value;

            if (isEmbedded == null)
                return;

            if (isEmbedded.Value)
                Initialize();
            else
                IsVisible = false;
        }

        private void Initialize()
        {
            // InitializeComponent runs only when DisableRendering is false, and that get-only
            // property is fixed in the constructor.
            if (DisableRendering)
                return;

            InitializeComponent();
            IsVisible = true;
        }
    }
}
