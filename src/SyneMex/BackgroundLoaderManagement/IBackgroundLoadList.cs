/*
 * Iterator-style contract yielding strings through HasNext and GetNext.
 */
namespace SyneMex.BackgroundLoaderManagement
{
    public interface IBackgroundLoadList
    {
        bool HasNext();
        string GetNext();
    }
}
