/*
 * View-model base holding the navigation stack, a back-navigation flag, a URL-opening command and
 * a command that pops the current page.
 */
using System;
using Xamarin.Forms;

namespace WelroTro.ViewModels
{
    public class BaseViewModel
    {
        public Command OpenUrlCommand { get; set; }
        public bool CanNavigateBack { get; set; }
        public Command NavigationBackCommand { get; set; }
        public INavigation Navigation { get; set; }

        public BaseViewModel(bool canNavigateBack, INavigation navigation)
        {
            CanNavigateBack = canNavigateBack;
            Navigation = navigation;

            OpenUrlCommand = new Command<string>(async (key) => await Xamarin.Essentials.Launcher.OpenAsync(new Uri(key)));
            // The lambda reads the Navigation property only when it runs, so the stack assigned at
            // that moment is the one popped.
            NavigationBackCommand = new Command(async () => await Navigation.PopAsync());
        }
    }
}
