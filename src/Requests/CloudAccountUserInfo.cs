/*
 * Typed views over account and file JSON. CloudAccountUserInfo and MicrosoftFile share the
 * dictionary of the JSON they are given. SalesForceAccountUserInfo maps each getter to a key,
 * while SharePointUser copies three fields at construction. MicrosoftFile stores its owner in the
 * item so that ExtractOwnerUserId can read it back from the text.
 */
namespace Infragistics
{
    public class CloudAccountUserInfo : CPJSONObject
    {
        public CloudAccountUserInfo(CPJSONObject json)
            : base(json)
        {
        }

        /// <summary>
        /// The base class knows no field names, so every getter returns null until a subclass
        /// overrides it.
        /// </summary>
        public virtual string GetDisplayName()
        {
            return null;
        }

        public virtual string GetFirstName()
        {
            return null;
        }

        public virtual string GetUserId()
        {
            return null;
        }

        public virtual string GetEmail()
        {
            return null;
        }
    }

    public class SalesForceAccountUserInfo : CloudAccountUserInfo
    {
        public SalesForceAccountUserInfo(CPJSONObject json)
            : base(json)
        {
        }

        public override string GetDisplayName()
        {
            return ResolveStringForKey("name");
        }

        public override string GetFirstName()
        {
            return ResolveStringForKey("given_name");
        }

        public override string GetUserId()
        {
            return ResolveStringForKey("user_id");
        }

        public override string GetEmail()
        {
            return ResolveStringForKey("email");
        }
    }

    public class SharePointUser
    {
        public SharePointUser(CPJSONObject json)
        {
            // A missing key leaves the property null.
            LoginName = json.ResolveStringForKey("LoginName");
            Email = json.ResolveStringForKey("Email");
            Title = json.ResolveStringForKey("Title");
        }

        public string LoginName { get; }

        public string Email { get; }

        public string Title { get; }
    }

    // A Graph drive item; its string form (ConvertToString) carries the owner's user id.
    public class MicrosoftFile : CPJSONObject
    {
        public MicrosoftFile(CPJSONObject item, string ownerUserId, string additionalIdentifier)
            : base(item)
        {
            // Because the dictionary is shared, these keys are also written into item itself, and
            // a null argument is stored as a null value rather than skipped.
            SetValueForKey("ownerUserId", ownerUserId);
            SetValueForKey("additionalIdentifier", additionalIdentifier);
        }

        public bool IsFolder
        {
            get
            {
                // The presence of a folder key marks a folder, whatever its value, even null.
                return ContainsKey("folder");
            }
        }

        public static string ExtractOwnerUserId(string file)
        {
            CPJSONObject json = CPJSONObject.CreateFromString(file);
            // Text that is not a JSON object gives null, as does a missing key.
            return json == null ? null : json.ResolveStringForKey("ownerUserId");
        }
    }
}
