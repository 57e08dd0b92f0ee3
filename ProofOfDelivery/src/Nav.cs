using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using com.valtatia.ProofOfDelivery.ViewModels;
using com.valtatia.ProofOfDelivery.Views;

namespace com.valtatia.ProofOfDelivery
{
    /// <summary>
    /// The app's frame: the menu in the flyout and the page stack as its detail.
    /// </summary>
    internal class Nav : FlyoutPage
    {
        private static Nav ms_nInstance;

        public Nav(Page pRoot)
        {
            ms_nInstance = this;
            Flyout = new MenuPage();
            Detail = new NavigationPage(pRoot);
        }

        public static MenuPageViewModel MenuModel
        {
            get { return (MenuPageViewModel)ms_nInstance.Flyout.BindingContext; }
        }

        private static NavigationPage Stack
        {
            get { return (NavigationPage)ms_nInstance.Detail; }
        }

        public static Task Push(Page pPage)
        {
            ms_nInstance.IsPresented = false;
            return Stack.PushAsync(pPage);
        }

        public static Task Back()
        {
            return Stack.PopAsync();
        }

        /// <summary>
        /// Starts a new stack with this page alone.
        /// </summary>
        public static void AsRoot(Page pPage)
        {
            ms_nInstance.IsPresented = false;
            ms_nInstance.Detail = new NavigationPage(pPage);
        }

        /// <summary>
        /// Shows the page in place of the current one, so Back skips the current one.
        /// </summary>
        public static Task Replace(Page pPage)
        {
            Stack.Navigation.InsertPageBefore(pPage, Stack.CurrentPage);
            return Stack.PopAsync();
        }

        /// <summary>
        /// Goes back to the nearest page of the type, leaving out the pages in between.
        /// </summary>
        public static async Task PopToPage(Type typPage)
        {
            List<Page> lstPages = Stack.Navigation.NavigationStack.ToList();
            int intIndex = lstPages.FindLastIndex(p => typPage.IsInstanceOfType(p));

            if (intIndex >= 0 && intIndex < lstPages.Count - 1)
            {
                foreach (Page pPage in lstPages.GetRange(intIndex + 1, lstPages.Count - intIndex - 2))
                    Stack.Navigation.RemovePage(pPage);

                await Stack.PopAsync();
            }
        }
    }
}
