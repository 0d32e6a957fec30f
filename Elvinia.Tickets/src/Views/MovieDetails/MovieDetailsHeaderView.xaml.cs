/*
 * Stack layout built from its XAML that exposes one bindable ICommand, so a parent or binding
 * context can supply the command.
 */
using System.Windows.Input;
using Elvinia.Tickets.Views.Controls;
using Xamarin.Forms;

namespace Elvinia.Tickets.Views.MovieDetails
{
    public partial class MovieDetailsHeaderView : StackLayout
    {
        public MovieDetailsHeaderView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to null and binds one way, so a source can set the command but the view never
        /// writes it back.
        /// </summary>
        public static readonly BindableProperty FilterChangedCommandProperty =
            BindableProperty.Create(nameof(FilterChangedCommand), typeof(ICommand), typeof(MovieDetailsHeaderView),
                null,
                BindingMode.OneWay);

        public ICommand FilterChangedCommand
        {
            get => (ICommand)GetValue(FilterChangedCommandProperty);
            set => SetValue(FilterChangedCommandProperty, value);
        }
	}
}
