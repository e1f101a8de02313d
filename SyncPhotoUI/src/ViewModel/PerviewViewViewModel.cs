/*
 * The viewer keeps its own copy of the photo list and an index into it. Every move goes through
 * ShowPhoto, which first turns the requested index into a valid position and then updates the name
 * and the position text. It then tries to read the full image from the device through ReadPhoto.
 * The constructor starts at the chosen photo, and the two commands step back or forward from
 * whatever _index holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using ImobiePodLib;
using SyncPhotoUI.Command;
using SyncPhotoUI.Utilities;
using ToolsHelper.SysLog;

namespace SyncPhotoUI.ViewModel
{
    /// <summary>
    /// The photo viewer: shows one photo of the list read in full from the device, and steps to
    /// the previous or next one, wrapping at both ends.
    /// </summary>
    public class PerviewViewViewModel : ViewModelBase
    {
        /// <summary>
        /// A copy of the sequence made in the constructor, so IndexOf and indexing work on a stable
        /// list.
        /// </summary>
        private List<PhotosInfoViewModel> _photos = null;
        private IPod _ipod = null;
        private int _index = 0;

        private ImageSource _previewImage = null;
        public ImageSource PreviewImage
        {
            get { return _previewImage; }
            set
            {
                _previewImage = value;
                OnPropertyChanged("PreviewImage");
            }
        }

        private string _photoName = "";
        public string PhotoName
        {
            get { return _photoName; }
            set
            {
                _photoName = value;
                OnPropertyChanged("PhotoName");
            }
        }

        /// <summary>
        /// Position in the list, for example "3 / 10".
        /// </summary>
        private string _indexText = "";
        public string IndexText
        {
            get { return _indexText; }
            set
            {
                _indexText = value;
                OnPropertyChanged("IndexText");
            }
        }

        public ICommand PreviousCommand
        {
            // A new command is built on every get, and it reads _index when it runs, so it always
            // steps from the photo currently shown.
            get { return new RelayCommand(param => ShowPhoto(_index - 1)); }
        }

        public ICommand NextCommand
        {
            get { return new RelayCommand(param => ShowPhoto(_index + 1)); }
        }

        public PerviewViewViewModel(IEnumerable<PhotosInfoViewModel> photos, PhotosInfoViewModel current, IPod ipod)
        {
            _photos = photos.ToList();
            _ipod = ipod;
            // IndexOf gives -1 when current is not in the list, and Math.Max then opens the first
            // photo instead.
            ShowPhoto(Math.Max(0, _photos.IndexOf(current)));
        }

        private void ShowPhoto(int index)
        {
            // With no photos nothing is shown and _index stays 0, which also avoids a modulo by
            // zero below.
            if (_photos.Count == 0)
            {
                return;
            }
            // Adding Count before the modulo makes the wrap work both ways: with 10 photos,
            // stepping back from 0 gives (-1+10)%10 = 9, and stepping on from 9 gives (10+10)%10 =
            // 0.
            _index = (index + _photos.Count) % _photos.Count;
            PhotosInfoViewModel photo = _photos[_index];
            PhotoName = photo.PhotoName;
            IndexText = string.Format("{0} / {1}", _index + 1, _photos.Count);
            // The thumbnail stays when the photo cannot be read from the device.
            ImageSource image = ReadPhoto(photo);
            PreviewImage = image != null ? image : photo.ThumbPhoto;
        }

        private ImageSource ReadPhoto(PhotosInfoViewModel photo)
        {
            ImageSource result = null;
            string path = photo.ExportPhotoPath;
            // Each check guards a later step: the device is needed to open the file, PhotoItem to
            // get the orientation, and the path to open. If any check fails, null is returned.
            if (_ipod != null && photo.PhotoItem != null && !string.IsNullOrEmpty(path) && _ipod.FileSystem.FileExists(path))
            {
                try
                {
                    // ReadIosPhotoImage closes the stream after reading it.
                    Stream stream = _ipod.FileSystem.OpenFile(path, FileAccess.ReadWrite);
                    if (stream != null)
                    {
                        result = ImageHelper.ReadIosPhotoImage(stream, photo.PhotoItem.getOrientationValue(), photo.PhotoItem.RotationOrientation);
                        stream.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while opening or decoding is logged, and the method returns
                    // null, so ShowPhoto falls back to the thumbnail.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return result;
        }
    }
}
