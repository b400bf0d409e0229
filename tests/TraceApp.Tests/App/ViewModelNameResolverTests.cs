/*
 * Checks that ViewModelNameResolver pairs view and view-model types by name in both directions,
 * through both its generic and its Type overloads, and returns null for a type such as string that
 * has no pair.
 */
using TraceApp.Utils;
using TraceApp.ViewModels;
using TraceApp.Views;
using Xunit;

namespace TraceApp.Tests.App
{
    public class ViewModelNameResolverTests
    {
        [Fact]
        public void ViewsAndViewModelsPairByName()
        {
            var resolver = new ViewModelNameResolver();

            Assert.Equal(typeof(WorkView), resolver.ViewNameFromModel<WorkViewModel>());
            Assert.Equal(typeof(NDTView), resolver.ViewNameFromModel(typeof(NDTViewModel)));
            Assert.Equal(typeof(WelcomeViewModel), resolver.ModelNameFromView<WelcomeView>());
            Assert.Equal(typeof(ABDSearchViewModel), resolver.ModelNameFromView(typeof(ABDSearchView)));
            Assert.Null(resolver.ViewNameFromModel(typeof(string)));
        }
    }
}
