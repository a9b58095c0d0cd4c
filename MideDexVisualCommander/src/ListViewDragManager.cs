/*
 * Adds drag-to-reorder to a ListView and reports each completed move through OnDragDrop with the
 * source and target row indexes. A left press records which row is under the mouse. Moving past
 * the system drag distance with that row selected starts a blocking DoDragDrop, during which the
 * DragEnter, DragOver and DragLeave handlers decide whether a drop is allowed and Drop records the
 * target row. When DoDragDrop returns, the event fires only for a move onto a different row, and
 * both indexes are reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MideDex.VisualCommander
{
    class ListViewDragManager
    {
        private ListView listView;
        /// <summary>
        /// Row pressed at mouse down, or -1; the drop handlers refuse drops while it is -1.
        /// </summary>
        private int clickedIndex;
        /// <summary>
        /// Set by OnDrop during DoDragDrop and read after it returns; -1 means there was no valid
        /// drop.
        /// </summary>
        private int targetIndex;
        private Point lastMouseDown;
        private double cxdrag;
        private double cydrag;

        public event DragDropHandler OnDragDrop;

        public ListViewDragManager(ListView listView_)
        {
            listView = listView_;
            // Falls back to 4 if the system reports a distance that is not positive.
            cxdrag = SystemParameters.MinimumHorizontalDragDistance > 0 ? SystemParameters.MinimumHorizontalDragDistance : 4;
            cydrag = SystemParameters.MinimumVerticalDragDistance > 0 ? SystemParameters.MinimumVerticalDragDistance : 4;
            listView.AllowDrop = true;
            listView.MouseMove += OnMouseMove;
            listView.DragEnter += OnCheckDropTarget;
            listView.DragLeave += OnCheckDropTarget;
            listView.DragOver += OnCheckDropTarget;
            listView.Drop += OnDrop;
            listView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            clickedIndex = -1;
            targetIndex = -1;
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            clickedIndex = -1;
            targetIndex = -1;
            int count = listView.Items.Count;
            // Finds the pressed row by asking each generated container whether the mouse is over
            // it.
            for (int i = 0; i < count; i++)
            {
                var item = GetListViewItem(i);
                if (item != null && item.IsMouseOver)
                {
                    clickedIndex = i;
                    lastMouseDown = e.GetPosition(listView);
                    return;
                }
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && clickedIndex >= 0)
            {
                // Only the selected row can be dragged, because the data handed to DoDragDrop is
                // listView.SelectedItem.
                if (listView.SelectedIndex == clickedIndex)
                {
                    Point currentPosition = e.GetPosition(listView);
                    // The drag starts once the mouse moves more than the threshold on either axis.
                    // Example: with a threshold of 4 and a press at (10,10), moving to (13,10)
                    // does nothing, and moving to (15,10) starts the drag.
                    if ((Math.Abs(currentPosition.X - lastMouseDown.X) > cxdrag) ||
                        (Math.Abs(currentPosition.Y - lastMouseDown.Y) > cydrag))
                    {
                        targetIndex = -1;
                        // Blocks until the drop completes or is cancelled; OnDrop runs during this
                        // call and may set targetIndex.
                        var result = DragDrop.DoDragDrop(listView, listView.SelectedItem, DragDropEffects.Move);
                        // Dropping a row onto itself fires nothing.
                        if (result == DragDropEffects.Move && targetIndex >= 0 && clickedIndex != targetIndex)
                        {
                            OnDragDrop?.Invoke(clickedIndex, targetIndex);
                        }
                        clickedIndex = -1;
                        targetIndex = -1;
                    }
                }
            }
        }

        private void OnCheckDropTarget(object sender, DragEventArgs e)
        {
            // Move is allowed only when a press was recorded and the pointer is over some row;
            // otherwise the effect is None.
            e.Effects = clickedIndex >= 0 && FindListViewItem(e.OriginalSource as UIElement) != null ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            bool success = false;
            // OriginalSource is usually an element inside a row, so FindListViewItem walks up the
            // visual tree to the enclosing ListViewItem.
            ListViewItem item = FindListViewItem(e.OriginalSource as UIElement);
            if (clickedIndex >= 0 && item != null)
            {
                int count = listView.Items.Count;
                for (int i = 0; i < count; i++)
                {
                    if (GetListViewItem(i) == item)
                    {
                        targetIndex = i;
                        success = true;
                        break;
                    }
                }
            }
            e.Effects = success ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private ListViewItem GetListViewItem(int index)
        {
            // Returns null until the generator reports its containers as generated, so callers
            // then behave as if no row matched.
            if (listView.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        private ListViewItem FindListViewItem(UIElement element)
        {
            while (element != null)
            {
                ListViewItem item = element as ListViewItem;
                if (item != null)
                {
                    return item;
                }
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }
            return null;
        }
    }
}
