/*
 * Opens the app's private "user" preferences once, shared by every caller.
 */
using Android.Content;

namespace AndroidGesture.Classes
{
    class LocalData
    {
        public static ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("user", FileCreationMode.Private);
    }
}
