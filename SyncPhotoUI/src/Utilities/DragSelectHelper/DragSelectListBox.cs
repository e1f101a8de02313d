/*
 * Turns a press on a list box into a rubber-band selection. The press handler decides whether to
 * start, then shows a translucent rectangle in an adorner and captures the mouse. Each mouse move
 * resizes the rectangle and resyncs the selection of the realized item containers. Release, losing
 * capture, or a move with the button already up all lead to EndDragSelect. _process, _startPoint,
 * _selectRect and _adorner are shared across these handlers and are only valid while the state is
 * Selecting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SyncPhotoUI.AttachBehavior.ListViewSort;

namespace SyncPhotoUI.Utilities.DragSelectHelper
{
    /// <summary>
    /// ListBox with rubber-band selection. A left press on empty space (or anywhere while
    /// IsCtrlDragSelect is set or Ctrl is held) starts a selection box; every item the box touches
    /// is selected.
    /// DragProcessEvent reports when a drag-select starts and ends.
    /// </summary>
    public class DragSelectListBox : ListBox
    {
        public delegate void DragProcessHandler(DragProcess process);
        public event DragProcessHandler DragProcessEvent;

        private bool _isCtrlDragSelect = false;
        /// <summary>
        /// While set, a press on an item also starts a drag-select and the box adds to the
        /// current selection instead of replacing it.
        /// </summary>
        public bool IsCtrlDragSelect
        {
            get { return _isCtrlDragSelect; }
            set { _isCtrlDragSelect = value; }
        }

        /// <summary>IsCtrlDragSelect or Ctrl, as at the press that started the selection box.</summary>
        private bool _addToSelection = false;
        private DragProcess _process = DragProcess.None;
        private Point _startPoint;
        private Rectangle _selectRect = null;
        private UIElementAdorner _adorner = null;

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            DependencyObject source = e.OriginalSource as DependencyObject;
            // Double-clicks and presses inside a scroll bar are left to the ListBox and its
            // ScrollViewer.
            if (source == null || e.ClickCount > 1 || IsScrollBarPart(source))
            {
                return;
            }
            // ContainerFromElement walks up from the pressed element to the ListBoxItem holding
            // it, if there is one.
            bool onItem = ItemsControl.ContainerFromElement(this, source) is ListBoxItem;
            _addToSelection = _isCtrlDragSelect || (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            // A plain press on an item returns unhandled, so the normal ListBox click selection
            // applies.
            if (onItem && !_addToSelection)
            {
                return;
            }
            _startPoint = e.GetPosition(this);
            if (!_addToSelection)
            {
                // Without add mode, the box replaces the current selection, so the selection is
                // cleared before the first move.
                UnselectAll();
            }
            _selectRect = new Rectangle()
            {
                Stroke = new SolidColorBrush(Color.FromRgb(0x3C, 0x8C, 0xE6)),
                Fill = new SolidColorBrush(Color.FromArgb(0x40, 0x3C, 0x8C, 0xE6)),
                StrokeThickness = 1,
                IsHitTestVisible = false
            };
            Canvas canvas = new Canvas() { IsHitTestVisible = false };
            canvas.Children.Add(_selectRect);
            // With no adorner layer above the control, the box is not drawn, but selection still
            // follows the mouse.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
            {
                _adorner = new UIElementAdorner(this, canvas);
                layer.Add(_adorner);
            }
            // The rectangle starts at zero size at the press point.
            UpdateSelectRect(_startPoint);
            // Capture keeps mouse moves and the release coming here when the pointer leaves the
            // control.
            CaptureMouse();
            SetProcess(DragProcess.Selecting);
            // Handling the press keeps the ListBox from also selecting the item under it.
            e.Handled = true;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_process != DragProcess.Selecting)
            {
                return;
            }
            // A move with the button up means the release was missed, so the drag is ended here.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDragSelect();
                return;
            }
            // Rect(Point, Point) normalises any drag direction. For example, start (100,80) and
            // current (40,120) give X 40, Y 80, Width 60, Height 40.
            Rect area = UpdateSelectRect(e.GetPosition(this));
            for (int i = 0; i < Items.Count; i++)
            {
                ListBoxItem container = ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                // Containers that are not generated or not visible are skipped, so their items
                // keep their selection state.
                if (container == null || !container.IsVisible)
                {
                    continue;
                }
                // The item bounds are mapped into list box coordinates, the same space as area.
                Rect bounds = container.TransformToAncestor(this).TransformBounds(new Rect(container.RenderSize));
                bool hit = bounds.IntersectsWith(area);
                if (hit && !container.IsSelected)
                {
                    SelectedItems.Add(Items[i]);
                }
                else if (!hit && container.IsSelected && !_addToSelection)
                {
                    SelectedItems.Remove(Items[i]);
                }
            }
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (_process == DragProcess.Selecting)
            {
                EndDragSelect();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Losing capture ends the drag, for example when another window takes the mouse.
        /// </summary>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (_process == DragProcess.Selecting)
            {
                EndDragSelect();
            }
        }

        private Rect UpdateSelectRect(Point current)
        {
            Rect area = new Rect(_startPoint, current);
            if (_selectRect != null)
            {
                Canvas.SetLeft(_selectRect, area.X);
                Canvas.SetTop(_selectRect, area.Y);
                _selectRect.Width = area.Width;
                _selectRect.Height = area.Height;
            }
            return area;
        }

        private void EndDragSelect()
        {
            // The state goes back to None first, so the LostMouseCapture raised by
            // ReleaseMouseCapture does not end the drag a second time.
            SetProcess(DragProcess.None);
            if (_adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null)
                {
                    layer.Remove(_adorner);
                }
                _adorner = null;
            }
            _selectRect = null;
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The state is stored before the event is raised, so handlers read the new value.
        /// </summary>
        private void SetProcess(DragProcess process)
        {
            _process = process;
            if (DragProcessEvent != null)
            {
                DragProcessEvent(process);
            }
        }

        private static bool IsScrollBarPart(DependencyObject source)
        {
            while (source != null)
            {
                if (source is ScrollBar)
                {
                    return true;
                }
                // Non-Visual sources, such as text content elements, are walked through their
                // logical parent.
                source = (source is Visual) ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }
            return false;
        }
    }
}
