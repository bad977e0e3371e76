// Stand-in for the Android.Locations namespace: the app names it in a using directive only, so nothing in it is called.
namespace Android.Locations
{
	// A namespace exists in C# only when it holds a type.
	internal static class NamespaceMarker
	{
	}
}
