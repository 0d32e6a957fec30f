/*
 * Renders the FloatingActionButton control as a Material floating action button. The native button
 * is created once, on the first element attach. Its clicks are passed on to the Forms element.
 * Color and image are applied again on every element change and on the matching property changes.
 * After each layout the button is drawn above its siblings, and disposal detaches the click
 * handler once.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using AndroidX.Core.View;

using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Button = Google.Android.Material.FloatingActionButton.FloatingActionButton;
using View = Android.Views.View;

namespace Elvinia.Tickets.Renderers
{
    public class FloatingActionButtonRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<FloatingActionButton, Button>
    {
        public FloatingActionButtonRenderer(Context context)
            : base(context)
        {
        }

        public static void Initialize()
        {
            // explicitly execute class ctor by calling a fake method, 
            // so that it does not get stripped by Linker
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FloatingActionButton> e)
        {
            base.OnElementChanged(e);

            // Nothing needs to be bound when the element is being detached.
            if (e.NewElement == null)
                return;

            if (Control == null)
            {
                SetNativeControl(CreateNativeControl());

                // Without compat padding, no extra space is reserved around the button.
                Control.UseCompatPadding = false;

                Control.SetScaleType(Button.ScaleType.Center);
                Control.Click += OnButtonClick;
            }

            UpdateColor();
            UpdateImage();
        }

        protected override Button CreateNativeControl()
        {
            return new Button(Context);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == RippleButton.NormalColorProperty.PropertyName)
                UpdateColor();

            if (e.PropertyName == Xamarin.Forms.Button.ImageSourceProperty.PropertyName)
                UpdateImage();

            base.OnElementPropertyChanged(sender, e);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            // Raises the native button above its sibling views after every layout pass.
            Control.BringToFront();
        }

        private bool _isDisposed;

        protected override void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (Control != null)
            {
                Control.Click -= OnButtonClick;
            }

            // Set before base disposal, so a second Dispose call returns early and does not touch
            // Control again.
            _isDisposed = true;

            base.Dispose(disposing);
        }

        private void UpdateColor()
        {
            ViewCompat.SetBackgroundTintList(Control, ColorStateList.ValueOf(Element.NormalColor.ToAndroid()));
        }

        private void UpdateImage()
        {
            var file = Element.Image?.File;
            // Only file-based image sources are applied; any other source, or no source, leaves
            // the current drawable in place.
            if (file != null)
            {
                Control.SetImageDrawable(ResourceManager.GetDrawable(Context, file));
            }
        }

        /// <summary>
        /// Raises the element's click through the IButtonController interface.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            ((IButtonController)Element).SendClicked();
        }
    }
}
