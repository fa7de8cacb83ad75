/*
 * An activity that behaves like ConfirmedDeliveryRequest except that it reports delivery status 3.
 */
using Android.App;

namespace AndroidGesture
{
    [Activity(Label = "PostponedDeliveryRequest")]
    public class PostponedDeliveryRequest : ConfirmedDeliveryRequest
    {
        protected override int DeliveryStatus
        {
            get { return 3; }
        }
    }
}
