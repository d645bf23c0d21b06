using System;
using System.Windows;
using System.Windows.Controls;

namespace HelloDoor
{
    /// <summary>
    /// Wraps children into lines like a WrapPanel, but can left, centre or right align each line.
    /// </summary>
    public class AlignableWrapPanel : Panel
    {
        // Horizontal Alignment for content
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(AlignableWrapPanel), new FrameworkPropertyMetadata(HorizontalAlignment.Left, FrameworkPropertyMetadataOptions.AffectsArrange));

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); }
            set { SetValue(HorizontalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// Measure and arrange must break lines by the same rule, or children land outside their
        /// measured size.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();
            Size lineSize = new Size();

            foreach (UIElement child in InternalChildren)
            {
                child.Measure(constraint);
                Size childSize = child.DesiredSize;

                // A line breaks only when the next child would overflow; a child exactly filling
                // the width stays on the line.
                if (lineSize.Width + childSize.Width > constraint.Width) //need to switch to another line 
                {
                    size.Width = Math.Max(lineSize.Width, size.Width);
                    size.Height += lineSize.Height;
                    lineSize = childSize;

                    // An over-wide child takes a whole line alone and the next child starts fresh,
                    // e.g. widths 50, 300, 50 at width 200 give three lines.
                    if (childSize.Width > constraint.Width) //if it still does not fit, it means the child is wider than available, get it on its own line
                    {
                        size.Width = Math.Max(childSize.Width, size.Width);
                        size.Height += childSize.Height;
                        lineSize = new Size();
                    }
                }
                else //continue to accumulate a line 
                {
                    lineSize.Width += childSize.Width;
                    lineSize.Height = Math.Max(childSize.Height, lineSize.Height);
                }
            }

            //calculate the desired size of the panel
            size.Width = Math.Max(lineSize.Width, size.Width);
            size.Height += lineSize.Height;
            return size;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            int firstInLine = 0;
            Size lineSize = new Size();
            double accumulatedHeight = 0;
            UIElementCollection children = InternalChildren;

            for (int i = 0; i < children.Count; i++)
            {
                Size childSize = children[i].DesiredSize;

                // Here the line ends before child i, which starts the next one.
                if (lineSize.Width + childSize.Width > arrangeBounds.Width) //need to switch to another line 
                {
                    ArrangeLine(accumulatedHeight, lineSize, arrangeBounds.Width, firstInLine, i);

                    accumulatedHeight += lineSize.Height;
                    lineSize = childSize;
                    firstInLine = i;

                    if (childSize.Width > arrangeBounds.Width) //if it still does not fit, it means the child is wider than available, get it on its own line
                    {
                        // The over-wide child is arranged alone, so firstInLine points past it and
                        // the next child starts a fresh line, as in MeasureOverride.
                        ArrangeLine(accumulatedHeight, childSize, arrangeBounds.Width, i, i + 1);

                        accumulatedHeight += childSize.Height;
                        lineSize = new Size();
                        firstInLine = i + 1;
                    }
                }
                else //continue to accumulate a line 
                {
                    lineSize.Width += childSize.Width;
                    lineSize.Height = Math.Max(childSize.Height, lineSize.Height);
                }
            }

            // Arranges the last open line; when the final child was over-wide, firstInLine equals
            // Count and nothing is left.
            if (firstInLine < children.Count)
                ArrangeLine(accumulatedHeight, lineSize, arrangeBounds.Width, firstInLine, children.Count);
            return arrangeBounds;
        }

        private void ArrangeLine(double y, Size lineSize, double boundsWidth, int start, int end)
        {
            double x = 0;

            // Determine horizontal alignment
            if (HorizontalContentAlignment == HorizontalAlignment.Center)
                x = (boundsWidth - lineSize.Width) / 2;
            else if (HorizontalContentAlignment == HorizontalAlignment.Right)
                x = boundsWidth - lineSize.Width;

            UIElementCollection children = InternalChildren;

            for (int i = start; i < end; i++)
            {
                UIElement child = children[i];
                // Every child gets the full line height, so shorter ones stretch or align within
                // it.
                child.Arrange(new Rect(x, y, child.DesiredSize.Width, lineSize.Height));
                x += child.DesiredSize.Width;
            }
        }
    }
}
