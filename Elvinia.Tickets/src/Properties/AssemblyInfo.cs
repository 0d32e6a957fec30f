using Xamarin.Forms.Xaml;

// Every page and view is compiled from its XAML at build time.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
