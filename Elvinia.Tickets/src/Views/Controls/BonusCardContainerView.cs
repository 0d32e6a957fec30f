/*
 * Centres its content in a CardWidth by CardHeight box and scales it to fit the available space.
 */
using System;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Controls
{
    public class BonusCardContainerView : ContentView
    {
        public int CardWidth { get; set; }

        public int CardHeight { get; set; }
        
        public Thickness ContentPadding { get; set; }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (Content == null)
            {
                return;
            }

            // The incoming x and y are replaced, so the box is centred in the full width and
            // height.
            x = (width - CardWidth) / 2;
            y = (height - CardHeight) / 2;

            base.LayoutChildren(x, y, CardWidth, CardHeight);

            // With width 300, height 500, CardHeight 250, CardWidth 400 and padding 25 all round,
            // the ratios are 300/300 = 1 and 500/450 ≈ 1.11, so the scale is 1.
            var heightScale = width / (CardHeight + ContentPadding.HorizontalThickness);
            var widthScale = height / (CardWidth + ContentPadding.VerticalThickness);

            var scale = Math.Min(heightScale, widthScale);
            Content.Scale = scale;
        }
    }
}
