// Stand-in for the framework's own resources (Android.Resource), written from the app's calls.
namespace Android
{
    public sealed class Resource
    {
        public sealed class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }
    }
}
