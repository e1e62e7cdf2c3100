#region Using Directives

using System.Xml.Linq;

using SpaceBuilder.Common;

#endregion

namespace SpaceBuilder.Photo
{
	/// <summary>
	/// Allows other assemblies to create extension for any core features.
	/// </summary>
	public interface IPhotoModule
	{
		/// <summary>
		/// Used to initialize extension environment, which is usually post/item event handlers.
		/// </summary>
		/// <param name="em"></param>
		/// <param name="xElement">Current &lt;module /&gt; in web.config</param>
		void Init(PhotoEventManager em, XElement xElement);
	}
}
