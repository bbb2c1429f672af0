/*
 * Three named modes numbered 1 to 3; default zero matches none.
 */
using System.Web;
using System.Web.Caching;

namespace Tiger.Common
{
    public enum CacheMode
    {
        Absolute = 1,
        Sliding = 2,
        None = 3
    }
}
