/*
 * Hosts one UIElement as an adorner drawn over another element. The constructor registers the
 * child as both a logical and a visual child, so it receives layout, rendering, input and
 * inherited properties. Layout passes the constraint to the child but reports the adorned
 * element's rendered size, then arranges the child over that whole area.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace SyncPhotoUI.AttachBehavior.ListViewSort
{
    public class UIElementAdorner : Adorner
    {
        private UIElement child;

        public UIElementAdorner(UIElement element, UIElement child)
            : base(element)
        {
            this.child = child;
            this.AddLogicalChild(child);
            this.AddVisualChild(child);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            child.Measure(constraint);
            // The child's desired size is ignored here, so the adorner always covers exactly the
            // adorned element's rendered area.
            return AdornedElement.RenderSize;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return child;
        }

        protected override IEnumerator LogicalChildren
        {
            get { return new ArrayList() { child }.GetEnumerator(); }
        }

        public UIElement Child
        {
            get { return child; }
        }
    }
}
