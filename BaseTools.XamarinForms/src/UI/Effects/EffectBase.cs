using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace BaseTools.XamarinForms.UI.Effects
{
    public class BindablePropertyChangedEventArgs : EventArgs
    {
        public BindableProperty Property { get; set; }

        public object OldValue { get; set; }

        public object NewValue { get; set; }
    }

    /// <summary>
    /// A routing effect that tells its platform effect when one of its own properties changes
    /// (PropertyChanged) or when an attached property it manages changes on its element
    /// (BindablePropertyChanged).
    /// </summary>
    public class EffectBase : RoutingEffect, INotifyPropertyChanged
    {
        protected EffectBase(string effectId)
            : base(effectId)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<BindablePropertyChangedEventArgs> BindablePropertyChanged;

        public void RaiseBindablePropertyChanged(BindableProperty property, object oldValue, object newValue)
        {
            BindablePropertyChanged?.Invoke(this, new BindablePropertyChangedEventArgs { Property = property, OldValue = oldValue, NewValue = newValue });
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
