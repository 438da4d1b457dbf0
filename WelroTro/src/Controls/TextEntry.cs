/*
 * Subclasses the Xamarin.Forms Entry text input without adding behavior; its empty constructor
 * only runs the base constructor.
 */
using Xamarin.Forms;

namespace WelroTro.Controls
{
    public class TextEntry : Entry
    {
        public TextEntry()
        {

        }
    }
}
