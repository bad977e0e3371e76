// Stand-in for the Android.Provider namespace: the app names it in a using directive only, so nothing in it is called.
namespace Android.Provider
{
	// A namespace exists in C# only when it holds a type.
	internal static class NamespaceMarker
	{
	}
}
