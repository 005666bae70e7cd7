/*
 * Event data holding four frame indices of an animation: its start, the previous frame, the
 * current frame and its end, all fixed at construction.
 */
using System;

namespace ObroRia.App.Controls.Events
{
    public class AnimationFrameUpdateEventArgs : EventArgs
    {
        public int StartIndex { get; }

        public int OldIndex { get; }

        public int CurrentIndex { get; }

        public int EndIndex { get; }

        public AnimationFrameUpdateEventArgs(int startIndex, int oldIndex, int currentIndex, int endIndex)
        {
            StartIndex = startIndex;
            OldIndex = oldIndex;
            CurrentIndex = currentIndex;
            EndIndex = endIndex;
        }
    }
}
