/*
 * Serializable holder that pairs an image type string with a raw byte array, stored by reference
 * without copying. The default constructor leaves the type empty and the data null. ImageStream
 * wraps the stored array in a new read-only MemoryStream on every read, so it throws
 * ArgumentNullException while the data is null.
 */
using System;
using System.IO;

namespace Tiger.Common
{
	[Serializable]
	public class GenericImage
	{
        #region Private Members
        private string _imageType;
        private byte[] _imageData;
		#endregion

		#region Constructors
		public GenericImage()
		{
            _imageType = string.Empty;
            _imageData = null;
		}

        public GenericImage(string imageType, byte[] imageData)
		{
            SetImage(imageType, imageData);
		}
		#endregion

		#region Public Methods
        public void SetImage(string imageType, byte[] imageData)
        {
            _imageType = imageType;
            _imageData = imageData;
        }
		#endregion

		#region Public Properties
		public string ImageType
		{
			get
			{
                return _imageType;
			}
		}

		public Stream ImageStream
		{
			get
			{
                    return new MemoryStream(_imageData, false);
			}
		}
		#endregion

	}

}
