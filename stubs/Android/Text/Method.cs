// Stand-in for Mono.Android: Android.Text.Method (the app imports the namespace but uses none of its methods).
namespace Android.Text.Method
{
	internal static class NamespaceMarker
	{
	}
}
