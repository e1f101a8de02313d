/*
 * Backs the album-selection dialog. The constructor turns the given albums into
 * AddToAlbumViewModel rows and checks the first one, and the button command copies the first
 * checked row into SelectAlbumVm and closes the dialog. Callers read SelectAlbumVm after the
 * dialog closes; it stays null if the window closes without the command choosing a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImobiePodLib.Parsers.Photo;
using System.Windows.Input;
using System.Collections.ObjectModel;
using SyncPhotoUI.Command;
using ImobiePodLib;
using SyncPhotoUI.View.Dialog;

namespace SyncPhotoUI.ViewModel.Dialog
{
    public class SelectAlbumViewModel : ViewModelBase
    {
        public ICommand ButtonCommand
        {
            get
            {
                // Each read builds a new RelayCommand bound to ButtonCommandMethod.
                return new RelayCommand(param => this.ButtonCommandMethod());
            }
            set
            {
                this._buttonCommand = value;
            }
        }

        public ObservableCollection<AddToAlbumViewModel> AlbumCollection
        {
            get
            {
                return this._albumCollection;
            }
            set
            {
                this._albumCollection = value;
                this.OnPropertyChanged("AlbumCollection");
            }
        }

        public SelectAlbumViewModel(IPod ipod, List<PhotoAlbum> AlbumList, SelectAlbumView AlbumSelectView)
        {
            this._ipod = ipod;
            this._albumList = AlbumList;
            this._albumSelectView = AlbumSelectView;

            if (this.AlbumCollection == null)
            {
                this.AlbumCollection = new ObservableCollection<AddToAlbumViewModel>();
            }

            if (this._albumList != null && this._albumList.Count > 0)
            {
                int i = 0;
                foreach (PhotoAlbum tmpalbum in this._albumList)
                {
                    AddToAlbumViewModel tmpAddToAlbumModel = new AddToAlbumViewModel();
                    tmpAddToAlbumModel.AlbumName = tmpalbum.Title;
                    tmpAddToAlbumModel.PhotoAlbum = tmpalbum;
                    // Only the first album starts checked, giving a default choice; row order
                    // follows AlbumList. A null or empty list leaves the collection empty.
                    if (i == 0)
                    {
                        tmpAddToAlbumModel.IsCheck = true;
                    }
                    this.AlbumCollection.Add(tmpAddToAlbumModel);
                    i++;
                }
            }
        }

        private List<PhotoAlbum> _albumList = null;

        private IPod _ipod = null;

        // 选择相簿的窗口
        private SelectAlbumView _albumSelectView = null;

        // 要选择的相簿的ViewModel对象
        public AddToAlbumViewModel SelectAlbumVm = null;

        private ICommand _buttonCommand;

        private ObservableCollection<AddToAlbumViewModel> _albumCollection = new ObservableCollection<AddToAlbumViewModel>();
        private void ButtonCommandMethod()
        {
            if (this.AlbumCollection != null && this.AlbumCollection.Count > 0)
            {
                // With several rows checked, the first in collection order wins. With none
                // checked, nothing is selected and the dialog stays open.
                IEnumerable<AddToAlbumViewModel> tmpList = this.AlbumCollection.Where(a => a.IsCheck == true);
                if (tmpList != null && tmpList.Count() > 0)
                {
                    this.SelectAlbumVm = tmpList.First();
                    // Closing is skipped when no view was passed in, but SelectAlbumVm is still
                    // set.
                    if (null !=  this._albumSelectView)
                    {
                        this._albumSelectView.Close();
                    }
                }
            }
        }
    }
}
