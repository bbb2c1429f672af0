/*
 * Compresses ASP.NET page responses on the fly. Init hooks PreRequestHandlerExecute. For each
 * request served by a Page that carries no HTTP_X_MICROSOFTAJAX value, the handler picks gzip or
 * deflate from Accept-Encoding, wraps Response.Filter in the matching compressing stream and sets
 * Content-Encoding to agree.
 */
using System;
using System.Text;
using System.Web;
using System.IO.Compression;
using System.IO;
using System.Web.UI;

namespace Tiger.Common
{
    public class HttpCompressModule : IHttpModule
    {
        #region IHttpModule 成员

        void System.Web.IHttpModule.Dispose()
        {
        }

        void System.Web.IHttpModule.Init(HttpApplication context)
        {
            // The filter has to be in place before the page writes output.
            context.PreRequestHandlerExecute += new EventHandler(context_PreRequestHandlerExecute);
        }

        #endregion

        private void context_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            if (app.Context.CurrentHandler is System.Web.UI.Page && app.Request["HTTP_X_MICROSOFTAJAX"] == null)
            {
                HttpContext context = System.Web.HttpContext.Current;
                HttpRequest request = context.Request;

                //获取浏览器是否支持压缩
                string acceptEncoding = app.Request.Headers["Accept-Encoding"];
                if (string.IsNullOrEmpty(acceptEncoding))
                {
                    // A request with no Accept-Encoding is still compressed when
                    // SystemFunction.IsLocalMachine is true, by assuming gzip. Otherwise it is
                    // sent as is.
                    if (SystemFunction.IsLocalMachine)
                    {
                        acceptEncoding = "gzip";
                    }
                }
                if (string.IsNullOrEmpty(acceptEncoding))
                {
                    return;
                }

                //获取响应的流
                Stream responseStream = app.Response.Filter;

                //设置响应的压缩格式
                acceptEncoding = acceptEncoding.ToLower();
                // Gzip is tested first, so a header such as "deflate, gzip" gets gzip, and a bare
                // "*" also gets gzip. A list that names neither encoding leaves the filter and
                // headers untouched.
                if (acceptEncoding.Contains("gzip") || acceptEncoding.Contains("x-gzip")|| acceptEncoding.Contains("*"))
                {
                    // The previous filter becomes the inner stream, so the compressed bytes still
                    // pass through it on their way out.
                    app.Response.Filter = new GZipStream(responseStream, CompressionMode.Compress);
                    app.Response.AppendHeader("Content-Encoding", "gzip");
                }
                else if (acceptEncoding.Contains("deflate"))
                {
                    app.Response.Filter = new DeflateStream(responseStream, CompressionMode.Compress);
                    app.Response.AppendHeader("Content-Encoding", "deflate");
                }
            }
        }

     
    }
}
