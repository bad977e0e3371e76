// Stand-in for Mono.Android: Android.Text.Style (the app imports the namespace but uses none of its spans).
namespace Android.Text.Style
{
	internal static class NamespaceMarker
	{
	}
}
