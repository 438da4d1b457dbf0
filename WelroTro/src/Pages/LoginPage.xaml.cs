/*
 * A login screen compares the typed user name and password with fixed strings. On a match it
 * stores an "isLoggedIn" entry in Application.Current.Properties and pushes MainNav. The
 * constructor checks for that entry and goes straight to MainNav when it exists. The focus and
 * text handlers fake placeholders, either with the literal text "USER NAME" and "PASSWORD" or with
 * a separate placeholder view, and they switch the background image to match. OnSizeAllocated
 * remembers the last size so margins change only when the dimensions change.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelroTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Last size seen by OnSizeAllocated; starting at 0 means the first nonzero allocation
        /// triggers ChangeOrientation.
        /// </summary>
        double width = 0;
        double height = 0;

        public LoginPage()
        {
            InitializeComponent();

            //Remeber User Credential
            if (Application.Current.Properties.ContainsKey("isLoggedIn"))
            {
                // Only the key's presence is tested, not its stored value.
                Login();
            }
        }

        /// <summary>
        /// Returns true whenever the key exists, whatever value it holds.
        /// </summary>
        public bool CheckLogin()
        {
            if (Application.Current.Properties.ContainsKey("isLoggedIn"))
            {
                return true;
            }
            return false;
        }

        protected async Task Login()
        {
            await Navigation.PushAsync(new MainNav());
        }

        protected async void OpenUrl(object sender, EventArgs args)
        {
            // The tap parameter must convert to an absolute URI string, or the Uri constructor
            // throws.
            await Launcher.OpenAsync(new Uri(((TappedEventArgs)args).Parameter.ToString()));
        }

        async void HandleLogin_Clicked(object sender, EventArgs e)
        {
            // The user name is lowercased before comparing, so its case is ignored; the password
            // must match exactly.
            if (userName.Text.ToLower() == "your_user_name" && password.Text == "your_password")
            {
                // The flag is stored before navigating so the constructor's check finds it the
                // next time this page is built.
                Application.Current.Properties["isLoggedIn"] = true;
                await Login();
            }
            else
            {
                lblLoginError.IsVisible = true;
            }
        }

        //Login with return on Ipad
        async void Handle_Completed(object sender, EventArgs e)
        {
            // Same check as HandleLogin_Clicked, run when the entry's Completed event fires.
            if (userName.Text.ToLower() == "your_user_name" && password.Text == "your_password")
            {
                Application.Current.Properties["isLoggedIn"] = true;
                await Login();
            }
            else
            {
                lblLoginError.IsVisible = true;
            }
        }

        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The bright image shows only when both fields hold real text; for example, user "bob"
            // with an empty password gives the dark image.
            if (password.Text != "PASSWORD" && password.Text != "" && userName.Text != "USER NAME" && userName.Text != "")
            {
                imgLogin.Source = "login_bckgrnd.png";
            }
            else
            {
                imgLogin.Source = "login_bckgrnd_dark.png";
            }
        }

        void HandleUserName_Focused(object sender, FocusEventArgs e)
        {
            if (userName.Text == "USER NAME")
            {
                userName.Text = "";
            }
        }

        void HandleUserName_Unfocused(object sender, FocusEventArgs e)
        {
            if (userName.Text == "")
            {
                userName.Text = "USER NAME";
            }
        }
        void HandlePassword_Focused(object sender, FocusEventArgs e)
        {
            password.Focus();
            // The placeholder view is swapped for the real password entry.
            placeholder.IsVisible = false;
            password.IsVisible = true;
            if (password.Text == "PASSWORD")
            {
                password.Text = "";
            }
        }
        void HandlePassword_Unfocused(object sender, FocusEventArgs e)
        {
            // The placeholder comes back only when nothing was typed; any typed value keeps the
            // entry visible.
            if (password.Text == "")
            {
                placeholder.IsVisible = true;
                password.IsVisible = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // OnSizeAllocated can fire repeatedly with the same size; this guard skips redundant
            // margin updates.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;
                ChangeOrientation(width, height);
            }
        }

        public void ChangeOrientation(double width, double height)
        {
            // Wider than tall counts as landscape and pulls content further up (-150 vs -100). A
            // square size takes the portrait branch.
            if (width > height)
            {
                offset.Margin = new Thickness(0, -150, 0, 0);
                lblLoginError.Margin = new Thickness(0, 50, 0, 0);
            }
            else
            {
                offset.Margin = new Thickness(0, -100, 0, 0);
                lblLoginError.Margin = new Thickness(0, 96, 0, 0);
            }
        }
    }
}
