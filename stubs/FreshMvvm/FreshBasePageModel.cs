// Stand-in for the unserved package FreshMvvm: the page model base the app's view models derive from.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IPageModelCoreMethods CoreMethods { get; set; }

        public Page CurrentPage { get; set; }

        /// <summary>
        /// The page model that pushed this one; PopPageModel(data) hands data to its ReverseInit.
        /// </summary>
        public FreshBasePageModel PreviousPageModel { get; set; }

        public string CurrentNavigationServiceName { get; set; } = FreshNavigationContainer.DefaultNavigationServiceName;

        public string PreviousNavigationServiceName { get; set; }

        public virtual void Init(object initData)
        {
        }

        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WirePage(Page page)
        {
            CurrentPage = page;
            page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }
}
