// Stand-in for the unserved package CarouselView.FormsPlugin: shows the item of ItemsSource at
// Position, made from ItemTemplate (or the template its selector picks).
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carousel = (CarouselViewControl)bindable;
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= carousel.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += carousel.OnCollectionChanged;
            carousel.ShowCurrent();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowCurrent();
        }

        /// <summary>
        /// Builds and shows only the one item at Position, and Position changes only when it is set
        /// from outside; in the CarouselView.FormsPlugin package the control is a carousel the user
        /// swipes through, and each swipe updates Position.
        /// </summary>
        private void ShowCurrent()
        {
            var item = ItemsSource?.Cast<object>().ElementAtOrDefault(Position);
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            if (item == null || template == null)
            {
                Content = null;
                return;
            }

            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            view.BindingContext = item;
            Content = view;
        }
    }

    public static class IEnumerableExtensions
    {
        public static int GetCount(this IEnumerable source)
        {
            return source?.Cast<object>().Count() ?? 0;
        }
    }
}
