/*
 * Declares a page contract of two parameterless methods that return nothing.
 */
namespace Zenbedex.Silverlight.MyPageViewer
{
    public interface IBookPage
    {
        void OnActive();
        void OnNotActive();
    }
}
