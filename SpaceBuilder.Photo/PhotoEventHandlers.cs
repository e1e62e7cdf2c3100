#region Using Directives


#endregion

namespace SpaceBuilder.Photo
{
	#region PhotoSection delegates/events

	/// <summary>
	/// Define event handler (delegate), will be used to raise event(s).
	/// </summary>
	public delegate void PhotoSectionEventHandler(PhotoSection photoSection, Common.GlobalEventArgs e);

	#endregion

	#region PhotoImage delegates/events

	/// <summary>
	/// Define event handler (delegate), will be used to raise event(s).
	/// </summary>
	public delegate void PhotoThreadEventHandler(PhotoThread photo, Common.GlobalEventArgs e);

	#endregion

	#region PhotoComment delegates/events

	/// <summary>
	/// Define event handler (delegate), will be used to raise event(s).
	/// </summary>
	public delegate void PhotoPostEventHandler(PhotoComment photoComment, Common.GlobalEventArgs e);

	#endregion

	#region TagUserInPhoto delegates/events

	/// <summary>
	/// Define event handler (delegate), will be used to raise event(s).
	/// </summary>
	public delegate void TagUserInPhotoEventHandler(TagUserInPhoto tagUserInPhoto, Common.GlobalEventArgs e);

	#endregion
}
