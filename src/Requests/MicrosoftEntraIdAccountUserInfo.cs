using System;

///A container for handling the Microsoft Entra ID Account User Info
namespace Infragistics
{
    /// <summary>
    /// A {@link CloudAccountUserInfo} subclass to hold Microsoft Entra ID user data.
    /// </summary>
    public class MicrosoftEntraIdAccountUserInfo : CloudAccountUserInfo
    {
        /// <summary>
        /// Claim names read from the decoded token payload: oid gives the user id, unique_name the
        /// email, name the display name.
        /// </summary>
        private static readonly String ObjectId = "oid";
        private static readonly String UniqueName = "unique_name";
        private static readonly String Name = "name";

        public MicrosoftEntraIdAccountUserInfo(CPJSONObject json) : base(json)
        {
        }

        public override string GetDisplayName()
        {
            return ResolveStringForKey(Name);
        }

        public override string GetEmail()
        {
            return ResolveStringForKey(UniqueName);
        }

        public override string GetUserId()
        {
            return ResolveStringForKey(ObjectId);
        }
    }
}
