/*
 * Serves files from the web application's folder for ClickOnce downloads. The request path is
 * mapped to a physical file, the whole file is read into memory and written to the response with
 * caching turned off. A missing file ends the request with a 404.
 */
using System;
using System.IO;
using System.Web;

namespace CustomHttpHandlers
{
    public class ClickOnceApplicationHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            // Expiring the response at once and marking it no-cache makes clients fetch a file
            // such as the manifest again on every request instead of reusing an earlier copy.
            context.Response.Cache.SetExpires(DateTime.Now);
            context.Response.Cache.SetValidUntilExpires(true);
            context.Response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);

            string file = context.Server.MapPath(context.Request.Path).ToLower();
            if (File.Exists(file))
            {
                // Set the mime type
                if (file.EndsWith(".application")) context.Response.ContentType = "application/x-ms-application";
                // Write the file directly to the HTTP content output stream.
                byte[] buffer;
                FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(fileStream);
                // The length is converted to Int32 for ReadBytes, so a file larger than
                // Int32.MaxValue bytes makes Convert.ToInt32 throw.
                buffer = reader.ReadBytes(Convert.ToInt32(fileStream.Length));
                reader.Close();
                fileStream.Close();
                context.Response.BinaryWrite(buffer);
            }
            else
            {
                throw new HttpException(404, "File not found");
            }
        }
    }

}
