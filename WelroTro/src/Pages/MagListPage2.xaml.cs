/*
 * Lays out a Xamarin.Forms page that reacts to size changes by checking orientation, platform and
 * device idiom. The only layout change it makes is a 20-unit top padding for iOS phones in
 * landscape; the other branches leave Padding as it is.
 */
using Xamarin.Essentials;
using WelroTro.ViewModels;
using Xamarin.Forms;
 
namespace WelroTro.Pages
{
    public partial class MagListPage2 : ContentPage
    {

        /// <summary>
        /// Holds the last allocated size. Starting at 0 means the first nonzero allocation counts
        /// as a change.
        /// </summary>
        double width = 0;
        double height = 0;


        public MagListPage2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The string argument is not read. This constructor binds a BaseViewModel built with false
        /// and this page's Navigation; the parameterless constructor leaves BindingContext unset.
        /// </summary>
        public MagListPage2(string param)
        {
            InitializeComponent();
            BindingContext = new BaseViewModel(false, this.Navigation);
        }




        protected override void OnSizeAllocated(double width, double height)
        {
            // OnSizeAllocated can repeat with the same size; the stored values change and the
            // orientation is re-applied only when the size differs.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                ChangeOrientation(width, height);
            }

            base.OnSizeAllocated(width, height);
        }

        protected void ChangeOrientation(double width, double height)
        {
            // A square size counts as portrait: 400x400 goes to the else branch.
            if (width > height)
            { //landscape orientation
              //iOS Phone
                if (Device.Idiom != TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
                {
                    // Only an iOS phone in landscape gets here; for example, 812x375 sets the top
                    // padding to 20.
                    Padding = new Thickness(0, 20, 0, 0);
                }
                else if (Device.Idiom == TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS)
                {
                }
                //Android Phone
                else if (Device.RuntimePlatform == Device.Android && width < 480)
                {
                }
                //Android Tablet
                else if (Device.RuntimePlatform == Device.Android)
                {
                    // Nothing follows the if/else, so this return acts the same as falling
                    // through.
                    return;
                }
            }
            else
            { //portrait orientation        
              //iOS Phone
                if (Device.Idiom != TargetIdiom.Tablet && Device.RuntimePlatform == Device.iOS) { }
                else if (Device.RuntimePlatform == Device.Android && height < 480)
                { //Android Phone 
                }
                //Android Tablet
                else if (Device.RuntimePlatform == Device.Android) { }
            }

        }

    }
}
