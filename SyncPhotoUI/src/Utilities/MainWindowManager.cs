/*
 * Keeps shared main-window state in one lazily created object: the MainWindow, its view model, the
 * currently shown SliderToView, a panel height and a leave flag. All of these are plain get/set
 * properties that raise no change notification. Callers that go through CreateInstence all read
 * and write the same fields.
 */
using SyncPhotoUI.Animation;
using SyncPhotoUI.View;
using SyncPhotoUI.View.Windows;
using SyncPhotoUI.ViewModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace SyncPhotoUI.Utilities
{
    public class MainWindowManager
    {
        private double _panelHeigth = 0;
        public double PanelHeigth
        {
            set
            {
                _panelHeigth = value;
            }
            get
            {
                return _panelHeigth;
            }
        }

        private MainWindow _mainWindowObject;
        public MainWindow MainWindowObject
        {
            set
            {
                _mainWindowObject = value;
            }
            get
            {
                return _mainWindowObject;
            }
        }
        private SliderToView _currShowView;
        public SliderToView CurrShowView
        {
            set
            {
                _currShowView = value;
            }
            get
            {
                return _currShowView;
            }
        }
        private MainWindowViewModel _mainWindowVm;
        public MainWindowViewModel MainWindowVm
        {
            set
            {
                _mainWindowVm = value;
            }
            get
            {
                return _mainWindowVm;
            }
        }

        /// <summary>
        /// Reads the view model from the window's DataContext with an as-cast. The result is null
        /// when no window is set, when the DataContext is empty or when it holds another type, and
        /// any exception is swallowed and also yields null.
        /// </summary>
        private MainWindowViewModel GetMainWindowViewModel()
        {
            MainWindowViewModel mainWin = null;
            try
            {
                if (MainWindowObject != null && MainWindowObject.DataContext != null)
                {
                    mainWin = MainWindowObject.DataContext as MainWindowViewModel;
                }
            }
            catch
            {
            }
            return mainWin;
        }

        bool _isLeave = false;
        public bool IsLeave
        {
            set
            {
                _isLeave = value;
            }
            get
            {
                return _isLeave;
            }
        }


        /// <summary>
        /// The first call creates the instance and stores it in _instence; every later call returns
        /// that same object.
        /// </summary>
        public static MainWindowManager CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new MainWindowManager();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// Null until the first CreateInstence call fills it.
        /// </summary>
        private static MainWindowManager _instence = null;

    }
}
