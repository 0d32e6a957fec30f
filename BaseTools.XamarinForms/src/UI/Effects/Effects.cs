using System;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Effects
{
    // Each routing id is the resolution group "BaseService" and the name the platform exports.

    /// <summary>
    /// Native text-input tweaks driven by the TextInputExtensions attached properties.
    /// </summary>
    public class TextInputEffect : EffectBase
    {
        public TextInputEffect()
            : base("BaseService.TextInputNativeEffect")
        {
        }
    }

    public class LetterSpacingEffect : RoutingEffect
    {
        private float _letterSpacing;

        public LetterSpacingEffect()
            : base("BaseService.NativeLetterSpacingEffect")
        {
        }

        public event EventHandler LetterSpacingChanged;

        public float LetterSpacing
        {
            get => _letterSpacing;
            set
            {
                if (_letterSpacing != value)
                {
                    _letterSpacing = value;
                    LetterSpacingChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    public class LinesCountEffect : RoutingEffect
    {
        private int _linesCount;

        public LinesCountEffect()
            : base("BaseService.NativeLinesCountEffect")
        {
        }

        public event EventHandler LinesCountChanged;

        public int LinesCount
        {
            get => _linesCount;
            set
            {
                if (_linesCount != value)
                {
                    _linesCount = value;
                    LinesCountChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// A two-colour top-to-bottom background gradient.
    /// </summary>
    public class GradientEffect : RoutingEffect
    {
        public GradientEffect()
            : base("BaseService.GradientEffect")
        {
        }

        public Color StartColor { get; set; }

        public Color EndColor { get; set; }
    }

    /// <summary>
    /// Paints a label's text with a vertical gradient of Colors at Positions (0..1).
    /// </summary>
    public class LabelTextColorGradientEffect : RoutingEffect
    {
        public LabelTextColorGradientEffect()
            : base("BaseService.LabelTextColorGradientEffect")
        {
        }

        public Color[] Colors { get; set; }

        public double[] Positions { get; set; }
    }

    /// <summary>
    /// Touch feedback on the element's background; RippleBackground.Color on the element wins
    /// over BackgroundColor.
    /// </summary>
    public class RippleBackgroundEffect : RoutingEffect
    {
        public RippleBackgroundEffect()
            : base("BaseService.RippleBackgroundEffect")
        {
        }

        public Color BackgroundColor { get; set; } = Color.Default;

        public double BorderRadius { get; set; }
    }
}
