// Stand-in for Android.OS.Bundle (Mono.Android): the saved instance state an activity receives
// in OnCreate and passes on to Popup.Init and Forms.Init.
namespace Android.OS
{
    public sealed class Bundle
    {
    }
}
