/*
 * Returns the Angular module names the app adds in, as a new array on every call.
 */
namespace ZenvaFen.Dependency
{
    public class DefaultNgApp : INgApp
    {
        public string[] GetAppAddIns()
        {
            return
                [
                    //Angular Library
                    "ngRoute", "ngCookies", "infinite-scroll", "ngMaterial", "ngMessages", "bw.paging", "ngQuill", "chart.js", 
                ];
        }
    }
}
