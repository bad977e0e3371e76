// Stand-in for the Android.Database.Sqlite namespace: the app names it in a using directive only, so nothing in it is called.
namespace Android.Database.Sqlite
{
	// A namespace exists in C# only when it holds a type.
	internal static class NamespaceMarker
	{
	}
}
