// Stand-in for Firebase Analytics (Firebase.Analytics): the game only imports the namespace, so it is all there is.
namespace Firebase.Analytics
{
    internal static class NamespaceMarker
    {
    }
}
