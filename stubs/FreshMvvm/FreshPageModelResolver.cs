// Stand-in for the unserved package FreshMvvm: turns a page model type into its page through the
// mapper the app sets, binds the two and starts the model.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshPageModelMapper
    {
        string GetPageTypeName(Type pageModelType);
    }

    public static class FreshPageModelResolver
    {
        public static IFreshPageModelMapper PageModelMapper { get; set; }

        public static Page ResolvePageModel<T>() where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(null);
        }

        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel
        {
            return ResolvePageModel(typeof(T), initData, null);
        }

        internal static Page ResolvePageModel(Type pageModelType, object initData, FreshBasePageModel previousModel)
        {
            // Unset, this stub throws; FreshMvvm itself starts with a default mapper already in
            // place.
            if (PageModelMapper == null)
                throw new InvalidOperationException("FreshPageModelResolver.PageModelMapper is not set.");

            var model = (FreshBasePageModel)FreshIOC.Resolve(pageModelType);
            var pageName = PageModelMapper.GetPageTypeName(pageModelType);
            var pageType = Type.GetType(pageName) ?? pageModelType.Assembly.GetType(pageName)
                ?? throw new InvalidOperationException($"No page type '{pageName}' for {pageModelType.FullName}.");
            var page = (Page)Activator.CreateInstance(pageType);

            if (previousModel != null)
            {
                model.PreviousPageModel = previousModel;
                model.CurrentNavigationServiceName = previousModel.CurrentNavigationServiceName;
            }
            model.WirePage(page);
            model.CoreMethods = new PageModelCoreMethods(page, model);
            model.Init(initData);
            page.BindingContext = model;
            return page;
        }

        public static FreshBasePageModel GetModel(this Page page)
        {
            return page?.BindingContext as FreshBasePageModel;
        }
    }
}
