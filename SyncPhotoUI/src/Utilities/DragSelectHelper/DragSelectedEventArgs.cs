/*
 * Event data holding a list of selected items, exposed as SlectedItems, which can be set only
 * through the constructor; a null list is rejected with ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Collections;
namespace SyncPhotoUI.Utilities.DragSelectHelper
{
    public class DragSelectedEventArgs : EventArgs
    {
        public DragSelectedEventArgs(IList selectedItems)
        {
            if (selectedItems == null)
            {
                throw new ArgumentNullException("selectedItems");
            }

            this.SlectedItems = selectedItems;
        }

        public IList SlectedItems { get; private set; }
    }
}
