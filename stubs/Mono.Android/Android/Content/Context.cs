// Stand-in for Android.Content.Context (Mono.Android): the base of every activity, handed to
// Popup.Init and Forms.Init.
namespace Android.Content
{
    public abstract class Context
    {
    }
}
