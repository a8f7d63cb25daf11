/*
 * The application; it opens the main window, Cladr.CladrBrowser, at start.
 */
namespace CladrBrowser
{
    public partial class App
    {
    }
}
