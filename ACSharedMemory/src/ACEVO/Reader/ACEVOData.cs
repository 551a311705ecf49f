/*
 * Groups three shared-memory pages into one snapshot type and exposes them by name.
 * ACEVOSharedMemoryGroupReader holds one reader per named map. TryOpenDebounced has to succeed
 * before ReadAll copies the three pages into a fresh ACEVORawData. GetValues then lists the pages
 * along with per-flag entries for the current and global flags.
 */
using System;
using System.Collections.Generic;

using ACSharedMemory.ACEVO.MMFModels;

using GameReaderCommon;

namespace ACSharedMemory.ACEVO.Reader {
    #region rawdata

    [Serializable]
    public class ACEVORawData : IExposable {
        /// <summary>
        /// Each getter takes the instance as an object and yields null when it is not an
        /// ACEVORawData, so the list can be built once and applied to any snapshot.
        /// </summary>
        public IEnumerable<ExposableObject> GetValues() {

            yield return new ExposableObject("Graphics", o => (o as ACEVORawData)?.Graphics);

            yield return new ExposableObject("Physics", o => (o as ACEVORawData)?.Physics);

            yield return new ExposableObject("StaticInfo", o => (o as ACEVORawData)?.StaticInfo);

            foreach (ExposableObject expObjFlagDetails in ExposableObject.EnumerateEnum<ACEVO_FLAG_TYPE>(
                "Graphics.FlagsDetails", o => {
                var data = o as ACEVORawData;
                // The selector returns the graphics flag cast to the ACC AC_FLAGS type, and
                // EnumerateEnum builds entries over the ACEVO_FLAG_TYPE values under the
                // Graphics.FlagsDetails name.
                return (ACC.MMFModels.AC_FLAGS)(o is ACEVORawData ? data.Graphics.flag : (ACEVO_FLAG_TYPE?)null);
            })) {
                yield return expObjFlagDetails;
            }
            foreach (ExposableObject expObjGlobalFlagDetails in ExposableObject.EnumerateEnum<ACEVO_FLAG_TYPE>(
                "Graphics.GlobalFlagsDetails", o => {
                    var data = o as ACEVORawData;
                    return (ACC.MMFModels.AC_FLAGS)(o is ACEVORawData ? data.Graphics.global_flag : (ACEVO_FLAG_TYPE?)null);
                })) {
                yield return expObjGlobalFlagDetails;
            }
        }

        public SPageFileGraphicEvo Graphics;

        public SPageFilePhysics Physics;

        public SPageFileStaticEvo StaticInfo;
    }

    #endregion rawdata

    #region MmfClasses

    public class ACEVOSharedMemoryGroupReader : IDisposable {

        #region properties

        public SharedMemoryReader<SPageFilePhysics> Physics {
            get;
        }

        public SharedMemoryReader<SPageFileGraphicEvo> Graphics {
            get;
        }

        public SharedMemoryReader<SPageFileStaticEvo> StaticInfo {
            get;
        }

        #endregion properties

        #region constructor

        public ACEVOSharedMemoryGroupReader() {

            Physics = new SharedMemoryReader<SPageFilePhysics>("Local\\acevo_pmf_physics", false);
            Graphics = new SharedMemoryReader<SPageFileGraphicEvo>("Local\\acevo_pmf_graphics", false);
            StaticInfo = new SharedMemoryReader<SPageFileStaticEvo>("Local\\acevo_pmf_static", false);
        }

        #endregion constructor

        #region methods

        /// <summary>
        /// Opens in the order physics, graphics, static and stops at the first failure, so after a
        /// false result earlier readers may already be open while later ones were not tried.
        /// </summary>
        public bool TryOpenDebounced() {
            if (!Physics.TryOpenDebounced()) {
                return false;
            }

            if (!Graphics.TryOpenDebounced()) {
                return false;
            }

            if (!StaticInfo.TryOpenDebounced()) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the three pages one after another, so they come from three separate reads rather
        /// than one combined copy.
        /// </summary>
        public ACEVORawData ReadAll() {
            return new ACEVORawData {
                Physics = Physics.ReadFast(),
                Graphics = Graphics.ReadFast(),
                StaticInfo = StaticInfo.ReadFast(),
            };
        }

        /// <summary>
        /// Disposes each reader in the same order they were created.
        /// </summary>
        public void Dispose() {
            Physics.Dispose();
            Graphics.Dispose();
            StaticInfo.Dispose();
        }

        #endregion methods
    }

    #endregion MmfClasses
}
