using System.Linq;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.Effects
{
    /// <summary>
    /// A routing effect of the app: the id is the resolution group "Elvinia" and the name a
    /// platform exports; where no platform exports it, the effect does nothing there.
    /// </summary>
    public abstract class ElviniaEffect : RoutingEffect
    {
        protected ElviniaEffect(string name)
            : base("Elvinia." + name)
        {
        }

        /// <summary>
        /// Puts an effect of type T on the element while isAttached is true, and takes it off again.
        /// </summary>
        public static void Toggle<T>(BindableObject bindable, bool isAttached)
            where T : Effect, new()
        {
            if (!(bindable is Element element))
            {
                return;
            }

            var effect = element.Effects.OfType<T>().FirstOrDefault();
            if (isAttached && effect == null)
            {
                element.Effects.Add(new T());
            }
            else if (!isAttached && effect != null)
            {
                element.Effects.Remove(effect);
            }
        }
    }
}
