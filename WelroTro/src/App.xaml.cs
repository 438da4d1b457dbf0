/*
 * Starts the app on a login page inside a navigation page.
 */
using WelroTro.Pages;
using Xamarin.Forms;

namespace WelroTro
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new LoginPage());
        }
    }
}
