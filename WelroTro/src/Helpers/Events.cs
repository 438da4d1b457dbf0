/*
 * Declares two event handler signatures: each passes the sender, plus an integer id or a url
 * string.
 */
namespace WelroTro.Helpers
{
    public delegate void ImageSuccesEventHandler(object sender, int id);
    public delegate void MenuClickEventHandler(object sender, string url);

}
