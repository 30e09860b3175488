/*
 * Holds slide-show settings as plain properties that XmlSerializer can read and write under a
 * crystalSlideShowOptions root. Each property maps to an element named by its XmlElement
 * attribute, so renaming a property leaves saved XML readable, while changing an attribute string
 * does not. The field initializers are the defaults, and they stay in place for any element
 * missing from a file being read.
 */
using System.Xml.Serialization;
using System.Windows.Forms.Design;

namespace Alletor.Crystal.Controls
{
    /// <summary>
    /// Slide Show Options
    /// </summary>
    [XmlRoot("crystalSlideShowOptions")]
    public class CrystalSlideShowOptions
    {
        private float _imageIntervalTime = 2.0f;
        /// <summary>
        /// Starting slide show interval.
        /// </summary>
        [XmlElement("ImageIntervalTime")]
        public float ImageIntervalTime
        {
            get
            {
                return _imageIntervalTime;
            }
            set
            {
                // Setters take any value with no range check, so a zero or negative interval is
                // stored as given.
                _imageIntervalTime = value;
            }
        }

        private int _intervalImageHold = 3000;
        /// <summary>
        /// Time to hold each image
        /// </summary>
        [XmlElement("IntervalImageHold")]
        public int IntervalImageHold
        {
            get
            {
                return _intervalImageHold;
            }
            set { _intervalImageHold = value; }
        }

        /// <summary>
        /// XmlSerializer writes an enum value as its member name, so renaming a SlideShowEffect
        /// member breaks reading files that hold the old name.
        /// </summary>
        private SlideShowEffect _slideEffect = SlideShowEffect.Cycle;
        /// <summary>
        /// Slide Show effect.
        /// </summary>
        [XmlElement("SlideEffect")]
        public Alletor.Crystal.Controls.SlideShowEffect SlideEffect
        {
            get
            {
                return _slideEffect;
            }
            set
            {
                _slideEffect = value;
            }
        }

        private bool _repeatMode = false;
        /// <summary>
        /// Continuously repeat through image set
        /// </summary>
        [XmlElement("RepeatMode")]
        public bool RepeatMode
        {
            get
            {
                return _repeatMode;
            }
            set
            {
                _repeatMode = value;
            }
        }

        private bool _shuffleMode = false;
        /// <summary>
        /// Shuffle the images when loading.
        /// </summary>
        [XmlElement("ShuffleMode")]
        public bool ShuffleMode
        {
            get
            {
                return _shuffleMode;
            }
            set
            {
                _shuffleMode = value;
            }
        }

    }
}
