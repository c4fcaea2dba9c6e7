/*
 * Shows writing statistics and a ring that tracks progress toward a goal. setWordsCount derives
 * the page count and reading time from a word count. setAchievement either shows a placeholder
 * (for -1) or turns a percentage into an angle, and RenderArc rebuilds the arc geometry from
 * Angle, Radius and StrokeThickness.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace talnelor
{
    /// <summary>
    /// Interaction logic for StatsControl.xaml
    /// </summary>
    public partial class StatsControl : UserControl
    {
        int StrokeThickness = 16, Radius = 78, Angle = 330;
        public StatsControl()
        {
            InitializeComponent();
        }

        public void setWordsCount(int words)
        {
            this.wordsCountTextBlock.Text = words.ToString() + " words";
            // Pages are words divided by 300, rounded down to a tenth: 1234 gives floor(41.13) =
            // 41, shown as 4.1.
            this.pagesCountTextBlock.Text = (Math.Floor((double)words / 30) / 10).ToString() + " pages";
            // Reading time is in seconds at 150 words per minute: 1234 words gives 493 s, shown as
            // "8 min, 13 sec".
            var readingTime = (int)Math.Floor((double)words * 60 / 150);
            this.ReadingTimeCountTextBlock.Text = (readingTime / 60).ToString() + " min, " + (readingTime % 60).ToString() + " sec";
        }

        public void setSentencesCount(string sentences)
        {
            this.SentencesCountTextBlock.Text = sentences;
        }

        public void setAchievement(int complete)
        {
            // -1 means no goal is set, so the ring is hidden and the placeholder is shown.
            if (complete == -1)
            {
                this.pathRoot.Visibility = Visibility.Hidden;
                this.percentageTextBlock.Visibility = Visibility.Hidden;
                this.goalPlaceHolder.Visibility = Visibility.Visible;
            }
            else
            {
                this.pathRoot.Visibility = Visibility.Visible;
                this.percentageTextBlock.Visibility = Visibility.Visible;
                this.goalPlaceHolder.Visibility = Visibility.Hidden;
                // Integer math truncates: 33 gives 11880 / 100 = 118 degrees, and values over 100
                // give more than 360.
                this.Angle = complete * 360 / 100;
                this.percentageTextBlock.Text = complete.ToString() + "%";
                this.RenderArc();
            }
        }

        /// <summary>
        /// Angle 0 points to the top, and angles grow clockwise because WPF's y axis points down;
        /// the result is relative to the circle's center.
        /// </summary>
        private Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // convert to radians
            double angleRad = (Math.PI / 180.0) * (angle - 90);
            double x = radius * Math.Cos(angleRad);
            double y = radius * Math.Sin(angleRad);

            return new Point(x, y);
        }

        public void RenderArc()
        {
            // The arc starts at the top center of a box whose sides are 2 * Radius.
            Point startPoint = new Point(Radius, 0);
            Point endPoint = ComputeCartesianCoordinate(Angle, Radius);
            // Shifts the point from the center to box coordinates: Angle 90 gives (78, 0) + (78,
            // 78) = (156, 78).
            endPoint.X += Radius;
            endPoint.Y += Radius;

            // The path size adds StrokeThickness to the diameter.
            this.pathRoot.Width = this.Radius * 2 + this.StrokeThickness;
            this.pathRoot.Height = this.Radius * 2 + this.StrokeThickness;
            this.pathRoot.Margin = new Thickness(this.StrokeThickness, this.StrokeThickness, 0, 0);

            // Above 180 degrees the arc must take the long way around.
            bool largeArc = Angle > 180.0;
            Size outerArcSize = new Size(Radius, Radius);

            this.pathFigure.StartPoint = startPoint;

            // At 0% or 100% the end point equals the start, and WPF draws nothing for such an arc,
            // so the end point is nudged by 0.01.
            if ((startPoint.X == Math.Round(endPoint.X)) && (startPoint.Y == Math.Round(endPoint.Y)))
            {
                endPoint.X -= 0.01;
            }

            this.arcSegment.Point = endPoint;
            this.arcSegment.Size = outerArcSize;
            this.arcSegment.IsLargeArc = largeArc;
        }

        private void tabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Redraws the ring after a tab switch.
            RenderArc();
        }
    }
}
