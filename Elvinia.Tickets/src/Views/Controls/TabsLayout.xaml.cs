/*
 * A tab strip that builds one view per item of Tabs into TabsGrid and moves SliderBox under the
 * selected tab. Setting Tabs rebuilds the views, and each view gets a tap recognizer that writes
 * its own index to SelectedTabIndex. That property is two-way, so a bound source can also drive
 * it; a change animates the slider and runs TabSelectedCommand through OnPropertyChanged. Size
 * changes of the selected tab view, and width changes of the control on tablets, snap the slider
 * to that tab without animation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elvinia.Tickets.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabsLayout : AbsoluteLayout
    {
        /// <summary>
        /// Last width handled on a tablet. It starts at 0, so the first allocation with a nonzero
        /// width repositions the slider, and later ones do so only when the width really changes.
        /// </summary>
        private double _width;

        public TabsLayout()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // A rebuild does not move the slider itself; the slider is placed later by the
            // SizeChanged handler of the selected tab view once that view is measured.
            if (propertyName == TabsProperty.PropertyName)
            {
                SetTabs();
            }
            else if (propertyName == SliderHeightRequestProperty.PropertyName)
            {
                SetSliderPosition(SelectedTabIndex);
            }
            else if (propertyName == SelectedTabIndexProperty.PropertyName)
            {
                TabSelected(SelectedTabIndex);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The Double.Epsilon test treats any width difference as a change. On other idioms
            // only the per-tab SizeChanged handlers reposition the slider.
            if (Device.Idiom == TargetIdiom.Tablet && Math.Abs(_width - width) > Double.Epsilon)
            {
                _width = width;
                int index = SelectedTabIndex;
                // Rejects the default -1 and any index past the views actually added.
                if (index > -1 && index < TabsGrid.Children.Count)
                {
                    SetSliderBoxPosition(TabsGrid.Children[index]);
                }
            }
        }

        public static readonly BindableProperty SelectedTabIndexProperty = BindableProperty.Create(
            propertyName: "SelectedTabIndex", returnType: typeof(int), declaringType: typeof(TabsLayout), defaultValue: -1, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty SliderColorProperty = BindableProperty.Create(
            propertyName: "SliderColor", returnType: typeof(Color), declaringType: typeof(TabsLayout), defaultValue: Color.Transparent, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SliderHeightRequestProperty = BindableProperty.Create(
            propertyName: "SliderHeightRequest", returnType: typeof(double), declaringType: typeof(TabsLayout), defaultValue: 4.0, defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TabsProperty = BindableProperty.Create(
            propertyName: "Tabs", returnType: typeof(IEnumerable<object>), declaringType: typeof(TabsLayout), defaultValue: default(IEnumerable<object>), defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TabTemplateProperty = BindableProperty.Create(
            propertyName: "TabTemplate", returnType: typeof(DataTemplate), declaringType: typeof(TabsLayout), defaultValue: default(DataTemplate), defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TabSelectedCommandProperty = BindableProperty.Create(
            propertyName: "TabSelectedCommand", returnType: typeof(ICommand), declaringType: typeof(TabsLayout), defaultValue: default(ICommand), defaultBindingMode: BindingMode.OneWay);

        public int SelectedTabIndex
        {
            get { return (int)GetValue(SelectedTabIndexProperty); }
            set { SetValue(SelectedTabIndexProperty, value); }
        }

        public Color SliderColor
        {
            get { return (Color)GetValue(SliderColorProperty); }
            set { SetValue(SliderColorProperty, value); }
        }

        public double SliderHeightRequest
        {
            get { return (double)GetValue(SliderHeightRequestProperty); }
            set { SetValue(SliderHeightRequestProperty, value); }
        }

        public IEnumerable<object> Tabs
        {
            get { return (IEnumerable<object>)GetValue(TabsProperty); }
            set { SetValue(TabsProperty, value); }
        }

        public DataTemplate TabTemplate
        {
            get { return (DataTemplate)GetValue(TabTemplateProperty); }
            set { SetValue(TabTemplateProperty, value); }
        }

        public ICommand TabSelectedCommand
        {
            get { return (ICommand)GetValue(TabSelectedCommandProperty); }
            set { SetValue(TabSelectedCommandProperty, value); }
        }

        private void SetTabs()
        {
            // Old views are removed first, so a null Tabs leaves the strip empty.
            TabsGrid.Children.Clear();

            if (Tabs == null)
            {
                return;
            }

            int nextIndex = 0;
            foreach (var item in Tabs)
            {
                // Copied into a per-iteration local so each tap and size handler keeps its own
                // index. The counter also advances for items that produce no view.
                int tabIndex = nextIndex++;
                View itemView;
                // A template wins over an item that is already a View, and the item becomes the
                // template's BindingContext. Without a template, items that are not views are
                // dropped.
                if (TabTemplate != null)
                {
                    itemView = (View)TabTemplate.CreateContent();
                    itemView.BindingContext = item;
                }
                else if (item is View)
                {
                    itemView = (View)item;
                }
                else
                {
                    itemView = null;
                }

                if (itemView != null)
                {
                    TapGestureRecognizer tapRecognizer = new TapGestureRecognizer();
                    tapRecognizer.Tapped += (sender, args) =>
                    {
                        SelectedTabIndex = tabIndex;
                    };
                    itemView.GestureRecognizers.Add(tapRecognizer);
                    // Before layout the view has no real width, so the slider cannot be placed at
                    // selection time. This handler places it once the selected view gets its size
                    // and again whenever that size changes.
                    itemView.SizeChanged += (sender, args) =>
                    {
                        if (SelectedTabIndex == tabIndex)
                        {
                            SetSliderBoxPosition(itemView);
                        }
                    };
                    TabsGrid.Children.Add(itemView);
                }
            }
        }

        private void TabSelected(int index)
        {
            // Selecting -1 leaves the slider where it was and runs no command.
            if (index > -1)
            {
                SetSliderPosition(index);

                if (TabSelectedCommand != null
                    && TabSelectedCommand.CanExecute(index))
                {
                    TabSelectedCommand.Execute(index);
                }
            }
        }

        private void SetSliderPosition(int index)
        {
            if (index > -1 && index < TabsGrid.Children.Count)
            {
                // Tab X is relative to TabsGrid, so the grid's X is added to get coordinates in
                // this layout. For example, with the grid at X 16 and height 48, a tab at X 120
                // and width 100, and a slider height of 4, the target is (136, 44, 100, 4).
                var x = TabsGrid.Children[index].X + TabsGrid.X;
                var width = TabsGrid.Children[index].Width;
                var top = TabsGrid.Height - SliderHeightRequest;
                Rectangle rectangle = new Rectangle(x, top, width, SliderHeightRequest);
                // Animates over 250 ms with a sine ease, moving the current bounds rather than the
                // layout bounds that the next branch sets.
                SliderBox.LayoutTo(rectangle, 250, Easing.SinInOut);
            }
        }

        private void SetSliderBoxPosition(View view)
        {
            var x = view.X + TabsGrid.X;
            var width = view.Width;
            var top = TabsGrid.Height - SliderHeightRequest;
            Rectangle rectangle = new Rectangle(x, top, width, SliderHeightRequest);
            // Flags set to None make the bounds absolute units, and storing them as layout bounds
            // lets AbsoluteLayout keep the slider there on its own layout passes.
            AbsoluteLayout.SetLayoutFlags(SliderBox, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(SliderBox, rectangle);
        }
    }
}
