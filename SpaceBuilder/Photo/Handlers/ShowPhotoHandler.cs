/*
 * Serves a photo thread's image at a requested size over HTTP. A request first passes an
 * anti-leech referrer check. It then needs a non-negative threadID naming an existing thread,
 * permission from UserCanView and a resized file from PhotoAttachmentManager; any failed step
 * gives a 404. When IsCacheOK accepts the file's UTC modification time, a 304 is sent. Otherwise
 * the image goes out with TransmitFile for local non-UNC paths, or copied chunk by chunk from a
 * stream. Output caching varies by threadID and imageType, and the response is ended.
 */
using System;
using System.Web;
using SpaceBuilder.Common;
using SpaceBuilder.Common.Handlers;
using SpaceBuilder.Photo;
using SpaceBuilder.Utils;
using SpaceBuilder.Web;

namespace SpaceBuilder.Photo.Handlers
{
	/// <summary>
	/// Handler to show an photo instead of PhotoBody
	/// </summary>
	public class ShowPhotoHandler : DownloadFileHandlerBase
	{
		/// <summary>
        /// Process request
		/// </summary>
        /// <param name="context">Context</param>
		public override void ProcessRequest(HttpContext context)
		{
            // When anti-leech is on and the referrer is not allowed, the client is redirected to a
            // placeholder image. Passing true to Redirect ends the response.
            if (SPBConfig.Instance().EnableAntiLeech && !Globals.IsAllowableReferrer(context.Request))
            {
                context.Response.Redirect(Globals.GetFullUrlInResourceSite("~/Themes/Shared/Styles/Images/anti-Leech.gif"), true);
            }
            else
            {
                // A missing threadID falls back to -1, which is answered with a 404.
                int threadID = context.Request.QueryString.GetInt("threadID", -1);
                if (threadID < 0)
                {
                    WebUtils.Return404(context);
                }
                else
                {
                    PhotoThread photo = PhotoThreads.GetThread(threadID, null, false);
                    if (photo == null)
                    {
                        WebUtils.Return404(context);
                    }
                    else
                    {
                        PhotoImageType imageType = PhotoImageType.Icon;

                        // Defaults to Icon when no imageType is given.
                        imageType = (PhotoImageType)context.Request.QueryString.GetInt("imageType", (int)PhotoImageType.Icon);


                        User user = Globals.GetCurrentUser();

                        // Permission is checked before any file is touched, so a denied request
                        // gets the same 404 as a missing photo.
                        if (!UserCanView(photo, imageType))
                        {
                            WebUtils.Return404(context);
                        }
                        else
                        {

                            IFile imageFile = PhotoAttachmentManager.Instance().GetResizedPhoto(photo.Attachment, imageType);
                            if (imageFile == null)
                            {
                                WebUtils.Return404(context);
                            }
                            else
                            {
                                // Converted to UTC before it goes to IsCacheOK and
                                // SetResponsesDetails.
                                DateTime dt = imageFile.LastModified.ToUniversalTime();

                                if (IsCacheOK(context, dt))
                                {
                                    WebUtils.Return304(context); // not modified
                                }
                                else
                                {
                                    SetResponsesDetails(context, photo.ContentType, photo.FileName, dt);

                                    FileSystemFile fileSystemFile = imageFile as FileSystemFile;
                                    // A local path that does not start with a backslash, so not a
                                    // UNC share path, is sent by TransmitFile. Every other file is
                                    // copied through its read stream.
                                    if (fileSystemFile != null
                                        && !fileSystemFile.FullLocalPath.StartsWith("\\"))
                                    {
                                        context.Response.TransmitFile(fileSystemFile.FullLocalPath);

                                    }
                                    else
                                    {
                                        // Content-Length is set by hand on the streaming path, and
                                        // buffering is turned off so each chunk reaches the client
                                        // as it is written.
                                        context.Response.AddHeader("Content-Length", imageFile.ContentLength.ToString("0"));
                                        context.Response.Buffer = false;
                                        context.Response.BufferOutput = false;

                                        System.IO.Stream instream = null;
                                        try
                                        {
                                            instream = imageFile.OpenReadStream();
                                            if (instream == null)
                                            {
                                                // A null stream is answered with a 404, and
                                                // returning here skips the cache and End steps
                                                // below.
                                                WebUtils.Return404(context);
                                                return;
                                            }

                                            // The buffer is the smaller of the file length and
                                            // BufferLength. A file shorter than BufferLength is
                                            // read in one pass with an exactly sized buffer.
                                            int bufferLengthToRead = imageFile.ContentLength <= BufferLength ? imageFile.ContentLength : BufferLength;
                                            byte[] buffer = new byte[bufferLengthToRead];
                                            int lengthOnce;
                                            while ((lengthOnce = instream.Read(buffer, 0, bufferLengthToRead)) > 0)
                                            {
                                                // Stops copying once the client disconnects instead
                                                // of reading the rest of the file.
                                                if (!context.Response.IsClientConnected)
                                                {
                                                    //Breaks the download if the client disconnects
                                                    break;
                                                }

                                                //Write the data out
                                                context.Response.OutputStream.Write(buffer, 0, lengthOnce);


                                                //Flush it, and ready to output next data chunk
                                                context.Response.OutputStream.Flush();
                                            }
                                            context.Response.OutputStream.Flush();
                                            context.Response.Flush();
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any error while streaming redirects to the error
                                            // page with the exception text; the finally block
                                            // still closes the stream.
                                            context.Response.Redirect(SiteUrls.Instance().Error(ex.ToString()), true);
                                            return;
                                        }
                                        finally
                                        {
                                            if (instream != null)
                                                instream.Close();
                                        }

                                    }
                                    // Varying by both parameters keeps cached responses for
                                    // different threads or sizes apart.
                                    context.Response.Cache.VaryByParams["threadID"] = true;
                                    context.Response.Cache.VaryByParams["imageType"] = true;

                                    // End stops all further processing of the request once the
                                    // image has been sent.
                                    context.Response.End();
                                }
                            }
                        }
                    }
                }
            }
		}

        /// <summary>
        /// UserCanView
        /// </summary>
        /// <param name="photo">PhotoThread</param>
        /// <param name="imageType"><see cref="PhotoImageType"/></param>
        /// <returns>Is can view?</returns>
        public static bool UserCanView(PhotoThread photo, PhotoImageType imageType)
        {
            // Public photos are viewable at every image type.
            if (photo.PrivacyStatus == PrivacyStatuses.Public)
                return true;

            // Any status whose integer value is positive lets every image type ordered before
            // Original through. Requests for Original and larger fall through to the owner and
            // status checks below.
            if ((int)photo.PrivacyStatus > 0 && imageType < PhotoImageType.Original)
                return true;

            User user = Globals.GetCurrentUser();
            // The owner and content administrators can view any size whatever the privacy status.
            if (user != null && (user.UserID == photo.OwnerUserID || user.IsContentAdministrator))
                return true;

            switch (photo.PrivacyStatus)
            {
                // Access depends on whether the cookie authorizes the photo's user category. The
                // cookie is built even when user is null.
                case PrivacyStatuses.NeedPassword:
                    {
                        UserCookie userCookie = new UserCookie(user, HttpContext.Current);
                        return PhotoUserCookie.AuthorizePhotoCatetoryID(userCookie, photo.UserCategoryID);
                    }

                case PrivacyStatuses.OnlyFriend:
                    {
                        // Requires a signed-in user who is a friend of the owner.
                        return (user != null && Friends.IsFriend(user.UserID, photo.OwnerUserID));
                    }
            }

            // Every other privacy status is denied.
            return false;
        }

        
    }
}
