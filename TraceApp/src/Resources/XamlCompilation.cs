using Xamarin.Forms.Xaml;

// Every XAML file of TraceApp is compiled at build time (XamlC), also those whose class carries no
// XamlCompilation attribute of its own (App, the themes, a few views and controls).
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
