namespace Elvinia.Tickets.Views.Effects
{
    /// <summary>
    /// The look of the soft keyboard of the entry it is put on (an iOS setting).
    /// </summary>
    public class KeyboardAppearanceEffect : ElviniaEffect
    {
        public KeyboardAppearanceEffect()
            : base(nameof(KeyboardAppearanceEffect))
        {
        }

        public KeyboardAppearance KeyboardAppearance { get; set; } = KeyboardAppearance.Default;
    }
}
