// Stand-in for FreshMvvm's FreshPageModelResolver: finds a page model's page by name
// (…PageModels.XPageModel to …Pages.XPage in the same assembly), creates both and binds them.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel =>
            ResolvePageModel(typeof(T), initData);

        public static Page ResolvePageModel(Type pageModelType, object initData)
        {
            if (pageModelType == null)
                throw new ArgumentNullException(nameof(pageModelType));
            if (!typeof(FreshBasePageModel).GetTypeInfo().IsAssignableFrom(pageModelType.GetTypeInfo()))
                throw new ArgumentException($"{pageModelType.FullName} is not a page model.", nameof(pageModelType));

            // The page is found only by replacing "PageModel" with "Page" in the page model's full
            // name. FreshMvvm instead asks FreshPageModelResolver.PageModelMapper, a mapper that
            // can be replaced and that also maps a "ViewModel" suffix.
            var pageTypeName = pageModelType.FullName.Replace("PageModel", "Page");
            var pageType = pageModelType.GetTypeInfo().Assembly.GetType(pageTypeName)
                ?? throw new InvalidOperationException($"No page {pageTypeName} for {pageModelType.FullName}.");

            var page = (Page)FreshIOC.Container.Resolve(pageType);
            var pageModel = (FreshBasePageModel)FreshIOC.Container.Resolve(pageModelType);

            pageModel.CoreMethods = new PageModelCoreMethods(page);
            page.BindingContext = pageModel;
            pageModel.AttachToPage(page);
            pageModel.Init(initData);
            return page;
        }
    }
}
