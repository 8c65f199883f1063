using System.Collections.Generic;
using SelteRia.Authentication;
using SelteRia.Business;
using SelteRia.DBData.Primary.Model;
using Microsoft.Extensions.Logging;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.DynamicQuery;
using SelteRia.Model;
using Microsoft.EntityFrameworkCore;
using SelteRia.Authentication;
using SelteRia.Business;
using ZenvaFen.Security;

namespace SelteRia.Authentication
{
    /// <summary>
    /// What is the user allowed to do in relation to this specific set of data
    /// </summary>
    public class Access
    {
        /// <summary>
        /// Plain holder with no checks. OrganisationAccess is null until a caller assigns it.
        /// </summary>
        public Security.AccessLevel AccessLevel { get; set; }
        public Security.AccessScope AccessScope { get; set; }
        public IEnumerable<OrganisationUnit> OrganisationAccess { get; set; }

    }
}
