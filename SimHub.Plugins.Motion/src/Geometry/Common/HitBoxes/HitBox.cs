/*
 * Builds an oriented collision box for an actuator. The box's size comes from width, height and
 * length settings in millimetres. A flag chooses whether it reaches forward or backward from the
 * actuator's origin. GetWorldSpaceOBB places that local box into world space with a transform
 * matrix. Every setting raises PropertyChanged, but only when its value really changes.
 */
using SimHub.Plugins.Motion.Core.Maths;

using System.ComponentModel;
using System.Windows.Media.Media3D;

namespace SimHub.Plugins.Motion.Geometry.Common.HitBoxes
{
    public class HitBox : INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// The direction is fixed when the object is built; the size settings keep their field
        /// defaults until something sets them.
        /// </summary>
        public HitBox(bool toRear)
        {
            ToRear = toRear;
        }
        #endregion

        #region Fields
        private bool _ToRear;
        private bool _IsEnabled;
        /// <summary>
        /// Default box is 400 mm wide, 300 mm high and 600 mm long.
        /// </summary>
        private int _WidthMm = 400;
        private int _HeightMm = 300;
        private int _LenghtMm = 600;
        #endregion

        public HitBoxView GetHitBoxView(Model3DGroup view)
        {
            return new HitBoxView(view, this);
        }



        #region Properties
        #region Config Properties

        /// <summary>
        /// Left out of JSON, so this flag comes only from the constructor or from code that sets it
        /// later.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool ToRear { get => _ToRear; set { if (_ToRear == value) return; _ToRear = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ToRear))); } }
        public int WidthMm { get => _WidthMm; set { if (_WidthMm == value) return; _WidthMm = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(WidthMm))); } }

        public int HeightMm { get => _HeightMm; set { if (_HeightMm == value) return; _HeightMm = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(HeightMm))); } }

        public int LenghtMm { get => _LenghtMm; set { if (_LenghtMm == value) return; _LenghtMm = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(LenghtMm))); } }
        public bool IsEnabled { get => _IsEnabled; set { if (_IsEnabled == value) return; _IsEnabled = value; RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsEnabled))); } }
        #endregion
        #endregion


        #region Methodes



        /// <summary>
        /// Builds a local box centred on X whose top face is at Z=0 and that runs along Y. It runs
        /// forward (0 to +length) or rear (-length to 0). With the defaults, forward gives min
        /// (-200,0,-300) and max (200,600,0), so the centre is (0,300,-150) and the half extents
        /// are (200,300,150).
        /// </summary>
        public OBB GetWorldSpaceOBB(DMatrix4x4 matrix, double corZOffsetMm)
        {
            var hitBox = this;
            // Dividing by 2f keeps the half for odd widths, so 401 gives 200.5 instead of 200.
            double halfWidth = hitBox.WidthMm / 2f;
            double height = hitBox.HeightMm;
            double length = hitBox.LenghtMm;
            DVector3 boxMin, boxMax;

            // Rear box
            if (hitBox.ToRear)
            {
                boxMin = new DVector3(-halfWidth, -length, -height);
                boxMax = new DVector3(halfWidth, 0, 0);
            }
            // Forward box
            else
            {
                boxMin = new DVector3(-halfWidth, 0, -height);
                boxMax = new DVector3(halfWidth, length, 0);
            }


            DVector3 localCenter = (boxMin + boxMax) * 0.5f;
            DVector3 halfExtents = (boxMax - boxMin) * 0.5f;

            DVector3 worldCenter = DVector3.Transform(localCenter, matrix);
            // The centre-of-rotation offset is added after the transform, so it always moves
            // straight up world Z and is never rotated by the matrix.
            worldCenter += new DVector3(0, 0, corZOffsetMm);

            // Rotation axes
            DVector3 ax = DVector3.Normalize(DVector3.TransformNormal(DVector3.UnitX, matrix));
            // TransformNormal ignores translation, and normalizing strips any scale. This way the
            // axes carry only rotation, while the half extents stay in plain local millimetres.
            DVector3 ay = DVector3.Normalize(DVector3.TransformNormal(DVector3.UnitY, matrix));
            DVector3 az = DVector3.Normalize(DVector3.TransformNormal(DVector3.UnitZ, matrix));

            var r = new OBB();
            r.Center = worldCenter;
            r.Axis = new DVector3[] { ax, ay, az };
            r.HalfExtents = halfExtents;

            return r;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        [global::System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        [System.Diagnostics.DebuggerNonUserCode]
        protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
