/*
 * IMenuSource returning one root entry, path "/" and labelled "Injection Config Error", both as
 * the whole menu and for any file.
 */
using System.Collections.Generic;

namespace ZenvaFen.Dependency
{
    public class DefaultMenuSource : IMenuSource
    {
        #region List
        public async Task<IEnumerable<IMenuItem>> List()
        {
            return new IMenuItem[]
            {
                new DefaultMenuItem()
                {
                    // Children is an empty array rather than null, so the entry reads as a leaf.
                    OrderNo = 1
                    , Path = "/"
                    , Name = "Injection Config Error"
                    , UiClasses = "infoStage_Colour"
                    , IconVal = "1"
                    , Children = Array.Empty<IMenuItem>()
                }
            };
        }
        #endregion

        #region Get
        public async Task<IMenuItem> Get(long fileId)
        {
            // A new object each call, matching the List entry; fileId is not read.
            return new DefaultMenuItem()
            {
                OrderNo = 1
                , Path = "/"
                , Name = "Injection Config Error"
                , UiClasses = "infoStage_Colour"
                , IconVal = "1"
                , Children = Array.Empty<IMenuItem>()
            };
        }
        #endregion
    }
}
