/*
 * Holds the per-layer Avizo state, which is a single processed flag, and keeps it serializable by
 * both DataContract and binary serialization, raising PropertyChanged whenever the flag is set.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Maps.Avizo.Common.Interfaces;
using Maps.Plugins.Interfaces;

namespace Maps.AvizoBridge.Plugin.Manager
{
    /// <summary>
    /// This class is responsible for storing the properties that make a layer a Avizo/Amira layer.
    /// </summary>
    [DataContract(IsReference = true)]
    [System.Serializable]
    public class AvizoLayerParameters : IAcquisitionParameters
    {
        #region Members
        /// <summary>
        /// The only persisted state; it defaults to false, so AvizoLayerIconProvider returns no
        /// status icon for a new instance.
        /// </summary>
        [DataMember]
        private bool hasBeenProcessed = false;
        #endregion

        #region Properties
        public bool HasBeenProcessed
        {
            get { return hasBeenProcessed; }
            set
            {
                hasBeenProcessed = value;
                // Raised on every assignment, even one that repeats the current value.
                OnPropertyChanged(nameof(HasBeenProcessed));
            }
        }
        #endregion

        #region IAcquisitionParameters

        public void Clear()
        {
        }

        public void CopyFrom(IAcquisitionParameters iAcquisitionParameters)
        {
        }

        public void CopyFrom(IAcquisitionParameters iAcquisitionParameters, AcquisitionParameterCopyOptions options)
        {
        }

        public void ResetAcquisition()
        {
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Excluded from binary serialization so that subscribers are not written out with the
        /// layer data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #endregion
    }
}
