/*
 * Page base giving each page a command that opens its string parameter as a URI with the system
 * launcher.
 */
using System;
using Xamarin.Forms;

namespace WelroTro.Pages
{
    public class BasePage : ContentPage
    {
        public Command OpenUrlCommand { get; set; }

        public BasePage()
        {
            OpenUrlCommand = new Command<string>(async (key) => await Xamarin.Essentials.Launcher.OpenAsync(new Uri(key)));
        }
    }
}
