/*
 * Maps each Authentication value to a display string read through Global.rmLookup, filled once by
 * the static constructor before the class is first used.
 */
using System.Collections.Generic;

namespace NORLEVEL
{
    public class Authentication_Schemes
    {
        public static Dictionary<Authentication, string> authenticationScheme_Dictionary = new Dictionary<Authentication, string>();
        /// <summary>
        /// GSSUSER's label is this value, with " *" appended after the looked-up text.
        /// </summary>
        public static string activeDirectoryString = Global.rmLookup.GetString("ActiveDirectory") + " *";
        static Authentication_Schemes()
        {
            authenticationScheme_Dictionary.Add(Authentication.NOTUSED, Global.rmLookup.GetString("NotUsed"));
            authenticationScheme_Dictionary.Add(Authentication.DIGEST, Global.rmLookup.GetString("Digest"));
            authenticationScheme_Dictionary.Add(Authentication.GSSUSER, activeDirectoryString);
        }
    }
}
