// Stand-in for the Android.Hardware namespace: the app names it in a using directive only, so nothing in it is called.
namespace Android.Hardware
{
	// A namespace exists in C# only when it holds a type.
	internal static class NamespaceMarker
	{
	}
}
