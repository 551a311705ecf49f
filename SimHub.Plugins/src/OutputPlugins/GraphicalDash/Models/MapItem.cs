/*
 * Models a track map dashboard item marked obsolete, whose UpdateData override ignores incoming
 * game data. It holds a cursor colour, an image path, several position and angle values and a
 * render size, each as a property that notifies only when its value actually changes. Setting
 * ImageSourcePath notifies ImageDatacir, whose getter reads the file from disk on each access,
 * stores the image's pixel size in RenderImageWidth and RenderImageHeight, and returns a frozen
 * cached bitmap.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TaltaZa.Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Models {
    [Obsolete]
    public class MapItem : DrawableItem {
        [Category("Map")]
        public System.Windows.Media.Color CursorColor {
            get { return _cursorColor; }
            set {
                // Color.Equals compares channel values, so assigning an equal colour raises no
                // notification.
                if (System.Windows.Media.Color.Equals(_cursorColor, value))
                    return;
                _cursorColor = value;
                OnPropertyChanged(nameof(CursorColor));
            }
        }

        public override string ComponentTypeName => "Track Map";

        /// <summary>
        /// Empty override: game data updates never move the position or angle values here.
        /// </summary>
        public override void UpdateData(GameData odata, Action<IBindable> postAction) {
        }
        
        
        [Browsable(false)]
        [JsonIgnore]
        public string ImageSourcePath {
            get { return _imageSourcePath; }
            set {
                // Ordinal comparison, so paths that differ only in letter case count as different
                // and trigger an image reload.
                if (string.Equals(_imageSourcePath, value, StringComparison.Ordinal))
                    return;
                _imageSourcePath = value;
                // ImageDatacir is notified before the path so that bound views re-read the new
                // file.
                OnPropertyChanged(nameof(ImageDatacir));
                OnPropertyChanged(nameof(ImageSourcePath));
            }
        }

        /// <summary>
        /// ttX, ttY, ttX2, ttY2 and rotationAngle are runtime-only values, left out of JSON and
        /// hidden from the property grid.
        /// </summary>
        [Browsable(false)]
        [JsonIgnore]
        public double ttX {
            get { return _ttX; }
            set {
                if (_ttX == value) {
                    return;
                }

                _ttX = value;
                OnPropertyChanged(nameof(ttX));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public double ttY {
            get { return _ttY; }
            set {
                if (_ttY == value) {
                    return;
                }

                _ttY = value;
                OnPropertyChanged(nameof(ttY));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public double ttX2 {
            get { return _ttX2; }
            set {
                if (_ttX2 == value) {
                    return;
                }

                _ttX2 = value;
                OnPropertyChanged(nameof(ttX2));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public double ttY2 {
            get { return _ttY2; }
            set {
                if (_ttY2 == value) {
                    return;
                }

                _ttY2 = value;
                OnPropertyChanged(nameof(ttY2));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public double rotationAngle {
            get { return _rotationAngle; }
            set {
                if (_rotationAngle == value) {
                    return;
                }

                _rotationAngle = value;
                OnPropertyChanged(nameof(rotationAngle));
            }
        }

        [Browsable(false)]
        [JsonIgnore]
        public ImageSource ImageDatacir {
            get {
                // A null path yields a null image; otherwise the file is read synchronously on
                // every get, and any exception File.ReadAllBytes throws, such as for a missing
                // file, reaches the caller.
                if (ImageSourcePath != null) {
                    BitmapSource bs = Images.ByteToImage(File.ReadAllBytes(ImageSourcePath));
                    // Width is in device-independent units, so scaling by DpiX/96 recovers pixels:
                    // a 200-pixel image at 192 dpi has Width 100, and (100 / 96) * 192 gives 200.
                    RenderImageWidth = (bs.Width / 96.0) * bs.DpiX;
                    RenderImageHeight = (bs.Height / 96.0) * bs.DpiY;
                    // OnLoad caching copies the pixels immediately, and freezing makes the bitmap
                    // immutable so other threads can use it.
                    CachedBitmap result = new CachedBitmap(bs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    result.Freeze();
                    return result;
                }
                return null;
            }
        }
        [WebIgnore]
        [Browsable(false)]
        public double RenderImageWidth {
            get { return _renderImageWidth; }
            set {
                if (_renderImageWidth == value) {
                    return;
                }

                _renderImageWidth = value;
                OnPropertyChanged(nameof(RenderImageWidth));
            }
        }

        [WebIgnore]
        [Browsable(false)]
        public double RenderImageHeight {
            get { return _renderImageHeight; }
            set {
                if (_renderImageHeight == value) {
                    return;
                }

                _renderImageHeight = value;
                OnPropertyChanged(nameof(RenderImageHeight));
            }
        }

        string _imageSourcePath;
        double _ttX;
        double _ttY;
        double _ttX2;
        double _ttY2;
        double _rotationAngle;
        double _renderImageWidth;
        double _renderImageHeight;
        /// <summary>
        /// The cursor colour defaults to red.
        /// </summary>
        System.Windows.Media.Color _cursorColor = System.Windows.Media.Colors.Red;
    }
}
