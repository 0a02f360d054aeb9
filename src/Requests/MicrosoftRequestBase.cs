/*
 * Shared base for Microsoft Graph requests. It builds the request URL from the Graph root, a
 * version segment and either /me/ or /users/{User}/. User is set by SetUserIfNeeded when a cached
 * file belongs to someone other than the signed-in user. Scope checks read the space-separated scp
 * claim from the access token. Error uses these checks to turn 404 and 403 responses into a
 * NeedsOAuthorize error when file scopes are lacking, and subclasses call CheckFileReadAccess for
 * the same purpose. Providers are created with useAzure false and the token's own provider type.
 */
using System;

namespace Infragistics
{
    public abstract class MicrosoftRequestBase : OAuthRequestBase
    {
        private static readonly String BETA = "BETA";

        public const String FilesReadWrite = "Files.ReadWrite";
        public const String FilesRead = "Files.Read";
        public const String AuthorizationRequiredErrorMessage = "Authorization needed";
        public static readonly String GraphURL = "https://graph.microsoft.com/";

        /// <summary>
        /// Null means requests target the signed-in user through /me/. Any other value switches the
        /// URL to that user's path.
        /// </summary>
        private string _user;

        public MicrosoftRequestBase(string contextId, String key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error)
            : base(contextId, key, token, success, error)
        {
        }
        public MicrosoftRequestBase(string contextId, String key, TokenState token, RequestSuccessBlock success, RequestErrorBlock error, SessionRequestProgressUpdateBlock progress, SessionRequestFileDownloadedBlock downloaded)
            : base(contextId, key, token, success, error, progress, downloaded)
        {
        }

        protected override OAuthProvider ResolveProvider(string contextId, TokenState token)
        {
            // Passing token.Provider makes the provider report the token's own type, so a subtype
            // carried by the token is kept.
            return new MicrosoftOAuthProvider(contextId, token.ProviderKeys, false, token.Provider);
        }


        /// <summary>
        /// The base URL for example Drive API
        /// https://graph.microsoft.com/v1.0/me/drive/items
        /// </summary>
        /// <returns></returns>
        public override String ResolveBaseURL()
        {
            // IsBeta is true unless a subclass overrides it, so by default the segment is BETA and
            // Version goes unused. For example, with User null the result is GraphURL + BETA +
            // /me/.
            String version = IsBeta ? BETA : Version;
            String url = GraphURL + version;
            if (User == null)
            {
                // request for /me/ use
                url += "/me/";
            }
            else
            {
                // https://graph.microsoft.com/v1.0/users/{user}/
                url += "/users/" + User + "/";
            }

            return url;
        }

        /// <summary>
        /// The user to base requests off of when not making a Me() request.
        /// 
        /// This commonly comes from cached Drive results when doing shared requests.
        /// </summary>
        public String User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
            }
        }
        /// <summary>
        /// The API version. v1.0 is the current version per documentation.
        /// </summary>
        public String Version
        {
            get
            {
                return "v1.0";
            }
        }

        /// <summary>
        /// Whether this request uses the beta branch.
        /// </summary>
        public virtual bool IsBeta
        {
            get
            {
                return true;
            }
        }

        public override bool HasAdminConsent()
        {
            // Lowercasing first makes the substring test case-insensitive. Both group.read.all and
            // directory.read.all must appear in scp, and a missing scp gives false.
            CPJSONObject claims = TokenState.ConvertPayloadToJSON(TokenState.Token.GetAccessToken());
            String scp = claims.ResolveStringForKey("scp");
            if(scp != null)
            {
                scp = scp.ToLower();
                return NativeStringUtility.Contains(scp, "group.read.all") && NativeStringUtility.Contains(scp, "directory.read.all");
            }
            return false;
        }

        /// <summary>
        /// The userId that owns the file.
        /// 
        /// It sounds like Shared requests have problems if using /me, so for those inputs a downloaded Drive result. This then returns the original owner userId, as opposed to the TokenState userId.
        /// </summary>
        public String OwnerUserId
        {
            get
            {
                // Falls back to the token's user id, which needs TokenState.UserInfo to be set.
                if (User != null) {
            return User;
          } else {
            return TokenState.UserInfo.GetUserId();
          }
            }
        }
        /// <summary>
        /// Each missing link (token state, token, access token, decoded payload, scp claim) returns
        /// valueIfMissingProperty instead of failing, so callers choose whether unknown scopes
        /// count as granted. containsAll picks ArrayUtility.ContainsAll over ContainsAny to compare
        /// validScopes with the token's scopes.
        /// </summary>
        private static bool CheckScope(TokenState tokenState, CPList validScopes, bool valueIfMissingProperty, bool containsAll)
        {
            if (tokenState == null)
            {
                return valueIfMissingProperty;
            }
            if (tokenState.Token == null)
            {
                return valueIfMissingProperty;
            }
            String token = tokenState.Token.GetAccessToken();
            if (token == null)
            {
                return valueIfMissingProperty;
            }
            CPJSONObject json = TokenState.ConvertPayloadToJSON(token);
            if (json == null)
            {
                return valueIfMissingProperty;
            }
            String scopes = json.ResolveStringForKey("scp");
            if (scopes == null)
            {
                return valueIfMissingProperty;
            }

            // scp holds scopes separated by single spaces, so "Files.Read User.Read" splits into
            // two entries.
            String[] scopeList = NativeStringUtility.Split(scopes, " ");
            if (!containsAll)
            {
                return ArrayUtility.ContainsAny(validScopes, ArrayUtility.ToList(scopeList));
            }
            else
            {
                return ArrayUtility.ContainsAll(validScopes, ArrayUtility.ToList(scopeList));
            }
        }


        protected CloudError CheckFileAccessForScopes(CPList scopes, bool containsAll)
        {
            // Passes true for missing data, so a token without a readable scp claim yields no
            // error here.
            if (CheckScope(this.TokenState, scopes, true, containsAll))
            {
                return null;
            }
            return ResolveNeedsOAuthorizeCloudError();
        }

        protected CloudError CheckFileReadAccess()
        {
            CPList validScopes = new CPList();
            validScopes.Add(FilesRead);
            validScopes.Add(FilesReadWrite);
            // false selects ContainsAny rather than ContainsAll over the two file scopes.
            return CheckFileAccessForScopes(validScopes, false);
        }

        protected CloudError ResolveNeedsOAuthorizeCloudError()
        {
            // Always code 403 with type NeedsOAuthorize, whichever status triggered it; in Error
            // it can replace a 404.
            return new CloudError(AuthorizationRequiredErrorMessage, null) { ErrorCode = 403, ErrorType = CloudErrorType.NeedsOAuthorize };
        }

        /// <summary>
        /// Set the internal user to the one based off the passed in string, if it's not the current TokenState user.
        /// </summary>
        /// <param name="file"></param>
        public void SetUserIfNeeded(String file)
        {
            // Returns early when the string carries no owner id or the token has no user info,
            // leaving User unchanged. User is set only when the owner differs from the token's
            // user.
            String fileOwnerUserId = MicrosoftFile.ExtractOwnerUserId(file);
            if (CPStringUtility.IsNullOrEmpty(fileOwnerUserId))
            {
                // Not a cached MicrosoftFile string being provided
                return;
            }
            if (TokenState.UserInfo == null)
            {
                return;
            }
            if (fileOwnerUserId != TokenState.UserInfo.GetUserId())
            {
                // Owning user is different from token user
                User = fileOwnerUserId;
            }
        }

        private static OAuthProvider CreateOAuthProvider(string contextId, TokenState token)
        {
            return new MicrosoftOAuthProvider(contextId, token.ProviderKeys, false, token.Provider);
        }

        public static HttpRequestBuilder CreateBuilder(string contextId, TokenState tokenState)
        {
            // Uses the BETA segment directly, whatever IsBeta returns, and adds no /me/ or /users/
            // path.
            return HttpRequestBuilder.Create(CreateOAuthProvider(contextId, tokenState), tokenState).SetURL(GraphURL + BETA);
        }

        public override void Error(CloudError error)
        {
            // A 404 is rechecked with the ContainsAny scope test and a 403 with ContainsAll. If
            // the test fails, the NeedsOAuthorize error replaces the original. Otherwise,
            // including every other status code, the original error is forwarded.
            if (error.ErrorCode == 404)
            {
                CloudError needsPermission = CheckFileReadAccess();
                if (needsPermission != null)
                {
                    base.Error(needsPermission);
                    return;
                }
            }
            else if (error.ErrorCode == 403)
            {
                CPList validScopes = new CPList();
                validScopes.Add(FilesRead);
                validScopes.Add(FilesReadWrite);
                CloudError needsPermission = CheckFileAccessForScopes(validScopes, true);
                if (needsPermission != null)
                {
                    base.Error(needsPermission);
                    return;
                }
            }
            base.Error(error);
        }
    }
}
