/*
 * Keeps a separate top-level window lying exactly over an element of another window, so the
 * WebBrowser it hosts appears to be part of that window. The constructor makes the element's
 * window the owner and re-runs placement whenever the owner moves. Placement converts the
 * element's position from device-independent units to screen pixels. Closing the overlay also
 * closes its owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Interop;
using System.Diagnostics;
using ToolsHelper.SysLog;
namespace SyncPhotoUI.Controls.WebBrowseControl
{
  public partial  class WebBrowserOverlay: Window
    {
        FrameworkElement _placementTarget;
        /// <summary>
        /// When the owner is already visible, Show followed by Hide creates this window's handle
        /// without displaying it. Otherwise the overlay waits for the owner to become visible, and
        /// that handler stays attached, so it fires again on every later show.
        /// </summary>
        public WebBrowserOverlay(FrameworkElement placementTarget, double ElementLeft, double ElementTop)
        {
            InitializeComponent();
            this.Top   = ElementTop;
            this._placementTarget = placementTarget;
            Window owner = Window.GetWindow(placementTarget);
            Debug.Assert(owner != null);
            owner.LocationChanged += (sender, e) => OnSizeLocationChanged();
            if (owner.IsVisible)
            {
                this.Owner = owner;
                Show();
                Hide();
            }
            else
              owner.IsVisibleChanged += (sender, e) =>
              {
                  if (owner.IsVisible)
                  {
                      this.Owner = owner;
                      Show();
                  }
              };
        }
        public WebBrowser WebBrowser
        {
            get { return _wb; }
        }
        /// <summary>
        /// BeginInvoke defers closing the owner until this window's closing has finished. A
        /// cancelled close leaves both windows open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Owner?.Close();
            }), new object[0]);
        }
        /// <summary>
        /// At 150% scaling, an element at (100, 40) with a size of 200x100 DIPs becomes (150, 60)
        /// and 300x150 pixels. ClientToScreen then offsets the point to screen coordinates.
        /// Failures are logged, and the overlay is left where it was.
        /// </summary>
        public void OnSizeLocationChanged()
        {
            try
            {
                Point loc = _placementTarget.TranslatePoint(new Point(), Owner);
                Point dim = new Point(_placementTarget.ActualWidth, _placementTarget.ActualHeight);
                HwndSource parentWindowSrc = (HwndSource)PresentationSource.FromVisual(Owner);
                CompositionTarget parentTarget = parentWindowSrc.CompositionTarget;

                loc = parentTarget.TransformToDevice.Transform(loc);
                dim = parentTarget.TransformToDevice.Transform(dim);

                Win32.POINT Ploc = new Win32.POINT(loc);
                Win32.ClientToScreen(parentWindowSrc.Handle, ref Ploc);

                Win32.POINT Pdim = new Win32.POINT(dim);
                Win32.MoveWindow(
                  ((HwndSource)PresentationSource.FromVisual(this)).Handle,
                    Ploc.X, Ploc.Y, Pdim.X, Pdim.Y,
                  true);
                this.Show();
            }
            catch (Exception ex)
            {
                LogMessager.Write($"StackTrace:{ex.StackTrace}---Message:{ex.Message}", LogMessager.LogMessageType.Error);
            }

        }
    }
}
