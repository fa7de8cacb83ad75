/*
 * Turns raw gestures from an Android GestureDetector into three events. A fast, mostly horizontal
 * fling raises LeftEvent or RightEvent according to its direction, and a single tap raises
 * SingleTapEvent. Long presses, scrolls and show-press callbacks are ignored.
 */
using System;
using Android.Views;

namespace AndroidGesture.Classes
{
    public class GestureListener : Java.Lang.Object, GestureDetector.IOnGestureListener
    {
        private const int SwipeMinDistance = 100;
        private const int SwipeMinVelocity = 100;

        public event Action LeftEvent;
        public event Action RightEvent;
        public event Action SingleTapEvent;

        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            float distanceX = e2.GetX() - e1.GetX();
            // A fling counts only with at least 100 px and 100 px/s along x and more x travel than
            // y travel. For example, x going from 600 to 120 at y 640 gives distanceX -480, which
            // fires LeftEvent.
            if (Math.Abs(distanceX) < SwipeMinDistance || Math.Abs(velocityX) < SwipeMinVelocity
                || Math.Abs(distanceX) < Math.Abs(e2.GetY() - e1.GetY()))
            {
                return false;
            }
            if (distanceX < 0)
            {
                LeftEvent?.Invoke();
            }
            else
            {
                RightEvent?.Invoke();
            }
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return false;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            SingleTapEvent?.Invoke();
            return true;
        }
    }
}
