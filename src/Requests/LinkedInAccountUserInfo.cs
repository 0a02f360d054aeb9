/// <summary>
/// LinkedIn account info for the /me endpoint.
/// </summary>
namespace Infragistics
{
    /// <summary>
    /// Note that LinkedIn does not provide an email here.
    /// </summary>
    public class LinkedInAccountUserInfo : CloudAccountUserInfo
    {
        public LinkedInAccountUserInfo(CPJSONObject json) : base(json)
        {
        }

        public override string GetDisplayName()
        {
            // The space is always inserted, even when one of the two names is missing.
            return ResolveStringForKey("localizedFirstName") + " "
              + ResolveStringForKey("localizedLastName");
        }

        public override string GetUserId()
        {
            return ResolveStringForKey("id");
        }
    }
}
