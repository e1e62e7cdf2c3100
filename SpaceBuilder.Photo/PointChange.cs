#region Using Directives


#endregion

namespace SpaceBuilder.Photo
{
	/// <summary>
	/// Define event handler (delegate), will be used to raise event(s).
	/// </summary>
	public delegate void PointChangeOfPhotoThreadHandler(PhotoThread photoThread, Common.GlobalEventArgs e, Common.UserPointDirection userPointDirection);

	/// <summary>
	/// Define event handler (delegate), will be used to raise event(s).
	/// </summary>
	public delegate void PointChangeOfPhotoCommentHandler(PhotoComment photoComment, Common.GlobalEventArgs e, Common.UserPointDirection userPointDirection);
}
