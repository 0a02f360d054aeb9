/*
 * Variant of the LinkedIn provider that reports the LinkedInOrganic provider type and asks for
 * organization admin scope in place of the ad scopes. Its user-data request reuses the parent's
 * /me builder, passing it an instance of this class.
 */
namespace Infragistics
{
    /// <summary>
    /// Organic specific LinkedIn OAuth provider. Uses different, privileged scopes for permission to view company info.
    /// </summary>
    public class LinkedInOrganicOAuthProvider : LinkedInOAuthProvider
    {
        public LinkedInOrganicOAuthProvider(string contextId, OAuthKeys keys)
            : base(contextId, keys)
        {
        }

        public LinkedInOrganicOAuthProvider(OAuthKeys keys)
            : base(keys)
        {
        }

        public override CloudProviderType CloudProvider
        {
            get
            {
                return CloudProviderType.LinkedInOrganic;
            }
        }

        public override void AddAdditionalAccessCodeParams(CPDictionary json)
        {
            // Replaces the parent's scope list rather than adding to it, so r_ads and
            // r_ads_reporting are not requested.
            json["scope"] = "r_basicprofile,r_organization_social,r_organization_admin";
        }

        /// <summary>
        /// Hides the parent's static method with new, so the class named at the call site decides
        /// which one runs. The provider is built with null keys.
        /// </summary>
        public new static IRequest RetrieveUserDataRequest(string contextId, TokenState tokenState, RequestSuccessBlock accountSuccess, RequestErrorBlock error)
        {
            return LinkedInOAuthProvider.RetrieveUserDataRequest(contextId, new LinkedInOrganicOAuthProvider(contextId, null), tokenState, accountSuccess, error);
        }
    }
}
