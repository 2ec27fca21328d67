// Stand-in for the Facebook SDK (Facebook.Unity): the game only imports the namespace, so it is all there is.
namespace Facebook.Unity
{
    internal static class NamespaceMarker
    {
    }
}
