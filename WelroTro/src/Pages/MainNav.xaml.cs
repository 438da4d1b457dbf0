using WelroTro.ViewModels;
using Xamarin.Forms;

namespace WelroTro.Pages {
    public partial class MainNav : ContentPage {
        private double width;
        private double height;
        
        public MainNav() {
            this.InitializeComponent();
            this.BindingContext = new BaseViewModel(false, Navigation);
        }
        
        protected async void OpenArchive(object sender, System.EventArgs args) {
            var tappedEvent = args as TappedEventArgs;
            // args must be TappedEventArgs with a non-null Parameter, or the access throws
            // NullReferenceException.
            await Navigation.PushAsync(new MagNav(tappedEvent.Parameter.ToString()));
        }

		protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (this.width != width || this.height != height) {
                this.width = width;
                this.height = height;
                this.ChangeOrientation(width, height);
            }
        }

		protected void ChangeOrientation(double width, double height)
		{
			// The magazine stacks run against the screen: vertical in landscape, horizontal in
			// portrait.
			if (width > height)
			{
				//Landscape orientation.
				Magazines.Orientation = StackOrientation.Vertical;
				Magazines1.Orientation = StackOrientation.Vertical;

				if(Device.Idiom != TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS){
					this.Padding = new Thickness(0, 20, 0, 0);
				}

				if(Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS){
					ResizeMenu(150);
				}

				if(Device.RuntimePlatform == Device.Android)
				{
					if (width < 480)
					{
						ResizeMenu(150);
					}
					else if (width < 568)
					{
						ResizeMenu(200);
					}
				}
			}
			else
			{
				//Portrait orientation.
				Magazines.Orientation = StackOrientation.Horizontal;
				Magazines1.Orientation = StackOrientation.Horizontal;

				if(Device.Idiom != TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS){
					this.Padding = new Thickness(0, 47, 0, 0);
				}

				if(Device.RuntimePlatform == Device.Android)
				{
					if (height < 480)
					{
						ResizeMenu(150);
					}
					else if (height < 568)
					{
						ResizeMenu(200);
					}
				}
			}
		}

		/// <summary>
		/// Sets all four menu items alike; a width stays until the next call, since sizes from 568
		/// up make none.
		/// </summary>
		protected void ResizeMenu(int width){
			ah.WidthRequest = width;
			ar.WidthRequest = width;
			si.WidthRequest = width;
			freedom.WidthRequest = width;
		}
    }
}
