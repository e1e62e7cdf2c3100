/*
 * Extends the shared attachment settings with a per-upload photo count, read and written as an
 * attribute of the attachmentSettings XML element.
 */
#region Using Directives

using System;
using System.Xml.Serialization;

using SpaceBuilder.Common;

#endregion

namespace SpaceBuilder.Photo
{
	[Serializable, XmlRoot("attachmentSettings")]
	public class PhotoAttachmentSettings : AttachmentSettings
	{
		/// <summary>
		/// Stays 5 when the XML omits the attribute, because XmlSerializer leaves unmatched members
		/// at their initial value.
		/// </summary>
		private int maxPhotoCountATime = 5;
		[XmlAttribute("maxPhotoCountATime")]
		public int MaxPhotoCountATime
		{
			get { return maxPhotoCountATime; }
			set { maxPhotoCountATime = value; }
		}
	}
}
