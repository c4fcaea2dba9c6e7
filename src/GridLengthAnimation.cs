/*
 * Animates a GridLength, such as a column width, by moving in a straight line between the numbers
 * of From and To; each frame's value is given in GridUnitType.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace talnelor
{
    /// <summary>
    /// Animates a GridLength (a column width) from From to To in the given unit.
    /// </summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register(nameof(From), typeof(GridLength), typeof(GridLengthAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register(nameof(To), typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>
        /// The unit of every value produced; From and To contribute only their Value, so a From of
        /// 2* animates from 2 pixels here.
        /// </summary>
        public GridUnitType GridUnitType { get; set; } = GridUnitType.Pixel;

        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            double progress = animationClock.CurrentProgress ?? 0;
            // From 200, To 0 and progress 0.25 give 200 + (0 - 200) * 0.25 = 150; a null progress
            // counts as 0 and gives From.
            double value = From.Value + (To.Value - From.Value) * progress;
            return new GridLength(value, GridUnitType);
        }
    }
}
